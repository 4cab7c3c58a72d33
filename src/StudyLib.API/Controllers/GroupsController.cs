/*
 * Serves the group list, single-group lookups and per-user group lists, and lets signed-in callers
 * create, update, leave and delete groups. Reads are mapped into GroupViewModel or anonymous
 * shapes. CreateDate becomes day/month/year text, and member and pending counts are derived from
 * each group's Candidates by status. After a successful update, create or leave, the code reloads
 * every group and pushes the full list through GroupHub.SentGroups. The class itself has no
 * Authorize attribute, so only actions marked individually require a signed-in caller.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using StudyLib.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity.UI.Services;
using System.ComponentModel;
using StudyLib.API.Models.Identity;

namespace StudyLib.API.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GroupsController : ControllerBase
    {
        // GET: api/Groups/list
        [HttpGet("list")]
        public async Task<ActionResult<IEnumerable<GroupViewModel>>> GetGroups()
        {
            var groups = await GroupsRepository.GetGroups();
            // Newest groups come first. TeamMembersCount counts candidates with Status Сокурсник
            // and PendingCount counts those with Пропуск, so three Сокурсник and one Пропуск
            // candidate give 3 and 1. In "dd/MM/yyyy" the slash is the current culture's date
            // separator, so the text depends on the server culture.
            return Ok(
                groups.OrderByDescending(g => g.CreateDate)
                .Select(g => new GroupViewModel
                {
                    Id = g.Id,
                    FullName = g.FullName,
                    ShortName = g.ShortName,
                    Description = g.Description,
                    CreateDate = g.CreateDate.ToString("dd/MM/yyyy"),
                    TeamMembersCount = g.Candidates.Where(c => c.Status == GroupCandidateStatus.Сокурсник).Count(),
                    PendingCount = g.Candidates.Where(c => c.Status == GroupCandidateStatus.Пропуск).Count(),
                }));
        }

        // GET: api/Groups/current-user-groups/{userId}
        [HttpGet("current-user-groups/{userId}")]
        public async Task<ActionResult<IEnumerable<Group>>> GetCurrentUserGroups(string userId)
        {
            // Only the four identifying fields are returned, without date or counts.
            var groups = await GroupsRepository.GetCurrentUserGroups(userId);
            return Ok(
                groups
                .Select(g => new
                {
                    Id = g.Id,
                    FullName = g.FullName,
                    ShortName = g.ShortName,
                    Description = g.Description,
                }));
        }

        // GET: api/Groups/get-by-id/5
        [HttpGet("get-by-id/{id}")]
        public async Task<ActionResult<GroupViewModel>> GetGroup(long id)
        {
            var group = await GroupsRepository.GetGroupById(id);

            if (group == null)
            {
                return NotFound();
            }

            // Unlike the list, this view includes Users and leaves both counts at their defaults.
            return Ok(new GroupViewModel
            {
                Id = group.Id,
                FullName = group.FullName,
                ShortName = group.ShortName,
                Description = group.Description,
                CreateDate = group.CreateDate.ToString("dd/MM/yyyy"),
                Users = group.Users
            });
        }

        // PUT: api/Groups/update/5
        [HttpPut("update/{id}")]
        [Authorize]
        public async Task<IActionResult> PutGroup(long id, Group group)
        {
            // A false result gives 400, and the broadcast below runs only after a successful
            // update.
            var result = await GroupsRepository.UpdateGroup(id, group);

            if (result == false) return BadRequest();

            var allGroups = await GroupsRepository.GetGroups();

            // This projection repeats the one in GetGroups but is sent unsorted as anonymous
            // objects. Changes to GroupViewModel or its mapping therefore do not reach it.
            GroupHub.SentGroups(allGroups.Select(g =>
                new
                {
                    Id = g.Id,
                    FullName = g.FullName,
                    ShortName = g.ShortName,
                    Description = g.Description,
                    CreateDate = g.CreateDate.ToString("dd/MM/yyyy"),
                    TeamMembersCount = g.Candidates.Where(c => c.Status == GroupCandidateStatus.Сокурсник).Count(),
                    PendingCount = g.Candidates.Where(c => c.Status == GroupCandidateStatus.Пропуск).Count(),
                }));


            return NoContent();
        }

        [HttpGet("leave/{id}/{userId}")]
        [Authorize]
        public async Task<IActionResult> LeaveGroup(long id, string userId)
        {
            // Callers may only remove themselves: the NameIdentifier claim must equal userId,
            // otherwise a fixed 400 message is returned.
            if (User.FindFirstValue(ClaimTypes.NameIdentifier) != userId)
            {
                return BadRequest("Неправильний запит!");
            }

            // Any exception from leaving, reloading or broadcasting becomes a 400 whose text
            // appends the exception's message after a newline.
            try
            {
                await GroupsRepository.LeaveGroup(id, userId);
                var allGroups = await GroupsRepository.GetGroups();

                GroupHub.SentGroups(allGroups.Select(g =>
                    new
                    {
                        Id = g.Id,
                        FullName = g.FullName,
                        ShortName = g.ShortName,
                        Description = g.Description,
                        CreateDate = g.CreateDate.ToString("dd/MM/yyyy"),
                        TeamMembersCount = g.Candidates.Where(c => c.Status == GroupCandidateStatus.Сокурсник).Count(),
                        PendingCount = g.Candidates.Where(c => c.Status == GroupCandidateStatus.Пропуск).Count(),
                    }));

                return Ok();
            }
            catch (Exception e)
            {
                return BadRequest("Не вдалося вийти з групи.\n" +
                    e.Message);
            }
        }


        // POST: api/Groups/add
        [HttpPost("add")]
        [Authorize]
        public async Task<ActionResult<Group>> PostGroup(Group group)
        {

            // A false result gives 400. Success broadcasts the refreshed list and returns 200 with
            // no body.
            var result = await GroupsRepository.CreateGroup(group);
            if (result == false) return BadRequest();

            var allGroups = await GroupsRepository.GetGroups();

            GroupHub.SentGroups(allGroups.Select(g =>
                new
                {
                    Id = g.Id,
                    FullName = g.FullName,
                    ShortName = g.ShortName,
                    Description = g.Description,
                    CreateDate = g.CreateDate.ToString("dd/MM/yyyy"),
                    TeamMembersCount = g.Candidates.Where(c => c.Status == GroupCandidateStatus.Сокурсник).Count(),
                    PendingCount = g.Candidates.Where(c => c.Status == GroupCandidateStatus.Пропуск).Count(),
                }));

            return Ok();
        }

        // DELETE: api/Groups/delete/5
        [HttpDelete("delete/{id}")]
        [Authorize]
        public async Task<ActionResult<Group>> DeleteGroup(long id)
        {
            // There is no existence check or broadcast here. The result is 204 unless DeleteGroup
            // throws.
            await GroupsRepository.DeleteGroup(id);

            return NoContent();
        }
    }
}
