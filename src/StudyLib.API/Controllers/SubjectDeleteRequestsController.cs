/*
 * Manages requests to delete a note from a group: listing them per group, filing one, approving
 * and cancelling. Each change is delegated to a static SubjectDeleteRequestsRepository method. The
 * change is then announced through GroupHub.NotifyGroup, either to the group by its id or to the
 * note's author by user id. Any exception during a change is returned as a 400 carrying the
 * exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using StudyLib.API.Models;

namespace StudyLib.API.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class SubjectDeleteRequestsController : ControllerBase
    {
        [HttpGet("list-by-group-id/{groupId}")]
        public async Task<ActionResult<IEnumerable<SubjectDeleteRequest>>> GetSubjectDeleteRequest(long groupId)
        {
            var requestsList = await SubjectDeleteRequestsRepository.GetByGroupId(groupId);

            // Each item embeds the full Note and Group and exposes the note's author as User. Note
            // and Note.Author must therefore be populated on every request the repository returns.
            return Ok(
                requestsList
                .Select(r => new
                {
                    Id = r.Id,
                    NoteId = r.NoteId,
                    Note = r.Note,
                    GroupId = r.GroupId,
                    Group = r.Group,
                    User = r.Note.Author,
                })
            );
        }

        [HttpPost("approve")]
        public async Task<ActionResult<SubjectDeleteRequest>> ApproveSubjectDeleteRequest(SubjectDeleteRequest deletionRequest)
        {
            try
            {
                await SubjectDeleteRequestsRepository.ApproveSubjectDeleteRequest(deletionRequest);

                // The author id is read from the posted body, so the client must send Note.Author.
                // If it is missing, the exception becomes a 400 even though the approval call
                // already ran.
                GroupHub.NotifyGroup(GroupHubNotifyTypes.RequestApprovedUserNotify, deletionRequest.Note.Author.Id);
            }
            catch (Exception e)
            {
                return BadRequest("Не вдалося видалити запит.\n" +
                    e.Message);
            }

            return Ok();
        }

        // POST: api/SubjectDeleteRequests/add
        [HttpPost("add")]
        public async Task<ActionResult<SubjectDeleteRequest>> AddSubjectDeleteRequest(SubjectDeleteRequest deletionRequest)
        {
            try
            {
                // The body must carry Group, which is dereferenced for the notification. The group
                // is notified only after AddRequest completes.
                await SubjectDeleteRequestsRepository.AddRequest(deletionRequest);

                GroupHub.NotifyGroup(GroupHubNotifyTypes.PendingRequest, deletionRequest.Group.Id.ToString());
            }
            catch (Exception e)
            {
                return BadRequest("Неможливо подати запит на видалення.\n" + e.Message);
            }

            return Ok();
        }

        [HttpDelete("cancel/{id}")]
        public async Task<IActionResult> CancelSubjectDeleteRequest(long id)
        {
            try
            {
                // If Get yields null, the dereferences below throw, and the catch turns that into
                // 400 rather than 404.
                var request = await SubjectDeleteRequestsRepository.Get(id);
                await SubjectDeleteRequestsRepository.CancelRequest(request);

                // Both the group, keyed by its id as a string, and the note's author, keyed by
                // user id, are notified after the request is cancelled.
                GroupHub.NotifyGroup(GroupHubNotifyTypes.PendingRequest, request.Group.Id.ToString());
                GroupHub.NotifyGroup(GroupHubNotifyTypes.RequestCanceledUserNotify, request.Note.Author.Id);

            }
            catch (Exception e)
            {
                return BadRequest("Не вдалося видалити запит.\n" +
                    e.Message);
            }

            return NoContent();
        }

    }
}
