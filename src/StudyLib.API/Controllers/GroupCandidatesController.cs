/*
 * Handles join requests for groups: a user files a request, and existing members accept or decline
 * it. Data access goes through static GroupsRepository methods. After each change the code pushes
 * notifications through static GroupHub methods. Accept and decline also rebroadcast every group's
 * pending-request count. Every action requires an authenticated caller.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using Microsoft.EntityFrameworkCore;
using StudyLib.API.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Cors;
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;

namespace StudyLib.API.Controllers
{
    [Route("api/groupCandidates")]
    [ApiController]
    [Authorize]
    public class GroupCandidatesController : ControllerBase
    {

        [HttpGet("list/{groupId}")]
        public async Task<ActionResult<IEnumerable<User>>> GetGroupCandidates(long groupId)
        {
            // isTeamApplicant is computed per applicant with a separate repository call, so a list
            // of n applicants makes n further calls.
            var applicantsList = await GroupsRepository.GetApplicantByGroupId(groupId);
            return Ok(
                applicantsList
                .Select(a => new
                {
                    id = a.Id,
                    firstName = a.FirstName,
                    lastName = a.LastName,
                    email = a.Email,
                    isTeamApplicant = GroupsRepository.IsGroupCandidate(groupId, a.Id)
                })
            );
        }


        [HttpPost("join-request")]
        public async Task<IActionResult> GroupCandidate(GroupCandidateSaveModel groupCandidateSaveModel)
        {

            // The first claim whose type contains "nameidentifier" must equal the UserId in the
            // body, so callers can only file a request for themselves. First throws if no such
            // claim exists.
            if (this.User.Claims.Where(u => u.Type.Contains("nameidentifier")).Select(u => u.Value).First()
                != groupCandidateSaveModel.UserId)
            {
                return BadRequest("Неправильний запит!");
            }

            await GroupsRepository.GroupCandidateAsync(groupCandidateSaveModel.GroupId, groupCandidateSaveModel.UserId);
            // The group is notified, keyed by its id as a string, only after the request is
            // stored.
            GroupHub.NotifyGroup(GroupHubNotifyTypes.PendingRequest, groupCandidateSaveModel.GroupId.ToString());

            return Ok();


        }






        [HttpGet("accept/{groupId}/{userId}")]
        public async Task<IActionResult> AcceptGroupCandidate(long groupId, string userId)
        {
            var members = (await GroupsRepository.GetGroupById(groupId)).Users;
            // A group with no members lets any authenticated caller accept. Otherwise the caller's
            // NameIdentifier claim must match one member's Id, or the result is 403.
            if (members.Any() && !members.Any(u => u.Id == User.FindFirstValue(ClaimTypes.NameIdentifier))) return Forbid();
            await GroupsRepository.AcceptGroupCandidate(groupId, userId);

            GroupHub.NotifyAdmin(GroupHubNotifyTypes.ApprovedRequest, userId);

            var allGroups = await GroupsRepository.GetGroups();

            // Pending counts are recomputed for all groups by counting candidates whose Status is
            // GroupCandidateStatus.Пропуск, and the whole set is broadcast.
            GroupHub.SentPendingRequests(allGroups.Select(g =>
                new
                {
                    Id = g.Id,
                    PendingCount = g.Candidates.Where(c => c.Status == GroupCandidateStatus.Пропуск).Count(),
                }));

            return Ok();
        }


        [HttpDelete("decline/{groupId}/{userId}")]
        public async Task<IActionResult> DeclineGroupCandidate(long groupId, string userId)
        {
            var members = (await GroupsRepository.GetGroupById(groupId)).Users;
            // This is the same membership check as in accept: a group with no members is open to
            // any caller, and otherwise only members pass.
            if (members.Any() && !members.Any(u => u.Id == User.FindFirstValue(ClaimTypes.NameIdentifier))) return Forbid();
            await GroupsRepository.DeclineGroupCandidate(groupId, userId);
            // The outcome notification is sent with the applicant's userId, not the group id that
            // join requests use.
            GroupHub.NotifyAdmin(GroupHubNotifyTypes.DeniedRequest, userId);

            var allGroups = await GroupsRepository.GetGroups();

            GroupHub.SentPendingRequests(allGroups.Select(g =>
                new
                {
                    Id = g.Id,
                    PendingCount = g.Candidates.Where(c => c.Status == GroupCandidateStatus.Пропуск).Count(),
                }));

            return Ok();
        }
    }
}
