/*
 * Manages groups and membership rows, each call on its own short-lived context.
 * GroupCandidateAsync adds a Пропуск row, which AcceptGroupCandidate turns into Сокурсник or
 * DeclineGroupCandidate deletes, and LeaveGroup removes a Сокурсник row. Queries return detached
 * groups whose loaded navigations differ by method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using StudyLib.API.Data;
using StudyLib.API.Models;

namespace StudyLib.API
{
    public static class GroupsRepository
    {
        public static async Task<List<Group>> GetGroups()
        {
            using (var context = new ApplicationDbContext())
            {
                // Candidates are loaded without their users, so Group.Users yields null entries
                // for these groups.
                return await context.Groups.Include(g => g.Candidates).ToListAsync();
            }
        }

        public static async Task<List<Group>> GetCurrentUserGroups(string userId)
        {
            using (var context = new ApplicationDbContext())
            {
                // Returns only groups where the user holds a Сокурсник row. Candidates is not
                // loaded, so Users is null on the results.
                return await context.Groups
                    .Where(g => g.Candidates.Any(c => c.ApplicationUserId == userId && c.Status == GroupCandidateStatus.Сокурсник))
                    .ToListAsync();
            }
        }

        public static async Task<Group> GetGroupById(long id)
        {
            using (var context = new ApplicationDbContext())
            {
                // Candidates and their users are loaded, so Users works. Returns null when no
                // group has that id.
                return await context.Groups
                    .Include(g => g.Candidates)
                    .ThenInclude(c => c.ApplicationUser)
                    .FirstOrDefaultAsync(g => g.Id == id);
            }
        }

        public static async Task<bool> CreateGroup(Group group)
        {
            using (var context = new ApplicationDbContext())
            {
                // Local server time replaces the client's CreateDate.
                group.CreateDate = DateTime.Now;
                context.Groups.Add(group);
                // True once at least one row is written. Failures throw rather than return false.
                return await context.SaveChangesAsync() > 0;
            }
        }

        public static async Task<bool> UpdateGroup(long id, Group group)
        {
            using (var context = new ApplicationDbContext())
            {
                var stored = await context.Groups.FindAsync(id);
                if (stored == null)
                {
                    return false;
                }

                // Only the three text fields are copied onto the tracked row. CreateDate and
                // candidates keep their stored values, and SaveChangesAsync writes only the
                // changed columns.
                stored.FullName = group.FullName;
                stored.ShortName = group.ShortName;
                stored.Description = group.Description;
                await context.SaveChangesAsync();
                return true;
            }
        }

        public static async Task<bool> DeleteGroup(long id)
        {
            using (var context = new ApplicationDbContext())
            {
                var group = await context.Groups.FindAsync(id);
                if (group == null)
                {
                    return false;
                }

                // Dependents with required keys to the group, such as candidate rows, are deleted
                // with it under EF's default cascade for required relationships.
                context.Groups.Remove(group);
                await context.SaveChangesAsync();
                return true;
            }
        }

        public static async Task<bool> LeaveGroup(long id, string userId)
        {
            using (var context = new ApplicationDbContext())
            {
                // FirstAsync throws InvalidOperationException when the user is not a Сокурсник of
                // this group, so the method either returns true or throws.
                var membership = await context.GroupCandidates
                    .FirstAsync(c => c.GroupId == id && c.ApplicationUserId == userId && c.Status == GroupCandidateStatus.Сокурсник);
                context.GroupCandidates.Remove(membership);
                await context.SaveChangesAsync();
                return true;
            }
        }

        public static async Task<List<ApplicationUser>> GetApplicantByGroupId(long groupId)
        {
            using (var context = new ApplicationDbContext())
            {
                // Status is not filtered, so users with Сокурсник rows and users with Пропуск rows
                // are both returned. A user with two rows appears twice.
                return await context.GroupCandidates
                    .Where(c => c.GroupId == groupId)
                    .Select(c => c.ApplicationUser)
                    .ToListAsync();
            }
        }

        public static bool IsGroupCandidate(long groupId, string userId)
        {
            using (var context = new ApplicationDbContext())
            {
                // Synchronous check for a Пропуск row for this pair.
                return context.GroupCandidates
                    .Any(c => c.GroupId == groupId && c.ApplicationUserId == userId && c.Status == GroupCandidateStatus.Пропуск);
            }
        }

        public static async Task GroupCandidateAsync(long groupId, string userId)
        {
            using (var context = new ApplicationDbContext())
            {
                // There is no duplicate check, so a second call adds another Пропуск row for the
                // same pair.
                context.GroupCandidates.Add(new GroupCandidate
                {
                    GroupId = groupId,
                    ApplicationUserId = userId,
                    Status = GroupCandidateStatus.Пропуск
                });
                await context.SaveChangesAsync();
            }
        }

        public static async Task AcceptGroupCandidate(long groupId, string userId)
        {
            using (var context = new ApplicationDbContext())
            {
                // Matches any row for the pair whatever its status, and throws when there is none.
                // With several rows, only the first one changes.
                var candidate = await context.GroupCandidates
                    .FirstAsync(c => c.GroupId == groupId && c.ApplicationUserId == userId);
                candidate.Status = GroupCandidateStatus.Сокурсник;
                await context.SaveChangesAsync();
            }
        }

        public static async Task DeclineGroupCandidate(long groupId, string userId)
        {
            using (var context = new ApplicationDbContext())
            {
                // Matches regardless of status, so this deletes a Сокурсник row just as it deletes
                // a Пропуск one.
                var candidate = await context.GroupCandidates
                    .FirstAsync(c => c.GroupId == groupId && c.ApplicationUserId == userId);
                context.GroupCandidates.Remove(candidate);
                await context.SaveChangesAsync();
            }
        }
    }
}
