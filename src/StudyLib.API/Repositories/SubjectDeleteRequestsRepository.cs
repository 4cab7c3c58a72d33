/*
 * Stores requests to delete a subject and carries them out, each call on its own context.
 * Approving deletes the subject, and the request row goes with it through its required NoteId.
 * Cancelling deletes only the request.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using StudyLib.API.Data;
using StudyLib.API.Models;

namespace StudyLib.API
{
    public static class SubjectDeleteRequestsRepository
    {
        public static async Task<List<SubjectDeleteRequest>> GetByGroupId(long groupId)
        {
            using (var context = new ApplicationDbContext())
            {
                return await WithNoteAndGroup(context)
                    .Where(r => r.GroupId == groupId)
                    .ToListAsync();
            }
        }

        public static async Task<SubjectDeleteRequest> Get(long id)
        {
            using (var context = new ApplicationDbContext())
            {
                return await WithNoteAndGroup(context).FirstOrDefaultAsync(r => r.Id == id);
            }
        }

        public static async Task<bool> AddRequest(SubjectDeleteRequest request)
        {
            using (var context = new ApplicationDbContext())
            {
                // Only the two ids are copied, so Note or Group objects in the incoming request
                // are not inserted as new rows.
                var stored = new SubjectDeleteRequest { NoteId = request.NoteId, GroupId = request.GroupId };
                context.SubjectDeleteRequests.Add(stored);
                await context.SaveChangesAsync();
                // The generated id and the loaded group are written back onto the caller's object
                // so the caller can use them afterwards.
                request.Id = stored.Id;
                request.Group = await context.Groups.FindAsync(request.GroupId);
                return true;
            }
        }

        public static async Task<bool> ApproveSubjectDeleteRequest(SubjectDeleteRequest request)
        {
            using (var context = new ApplicationDbContext())
            {
                // FirstAsync throws InvalidOperationException for an unknown id, and the tests
                // expect a 400 in that case.
                var stored = await WithNoteAndGroup(context).FirstAsync(r => r.Id == request.Id);
                // Copied before removal so the caller still has the subject, with its author,
                // after this returns.
                request.Note = stored.Note;
                context.Subject.Remove(stored.Note);
                await context.SaveChangesAsync();
                return true;
            }
        }

        public static async Task<bool> CancelRequest(SubjectDeleteRequest request)
        {
            using (var context = new ApplicationDbContext())
            {
                // Removes by key without loading the row. When no row matches, SaveChangesAsync
                // throws DbUpdateConcurrencyException.
                context.SubjectDeleteRequests.Remove(request);
                await context.SaveChangesAsync();
                return true;
            }
        }

        private static IQueryable<SubjectDeleteRequest> WithNoteAndGroup(ApplicationDbContext context)
        {
            return context.SubjectDeleteRequests
                .Include(r => r.Note).ThenInclude(n => n.Author)
                .Include(r => r.Group);
        }
    }
}
