/*
 * Serves the subject endpoints of a study group for signed-in callers, reading and writing through
 * the shared _context. Reads need no further check. Adding and deleting first ask GroupMasters
 * whether the caller's NameIdentifier claim is linked to the group or subject, and answer 403
 * otherwise. Updates, including the unlock flag, go through UpdateSubject.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using StudyLib.API.Data;
using StudyLib.Models;

namespace StudyLib.API.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public partial class SubjectsController : ControllerBase
    {
        // GET: api/Subjects/list-by-group-id/5
        [HttpGet("list-by-group-id/{groupId}")]
        public async Task<ActionResult<IEnumerable<Subject>>> GetSubjects(long groupId)
        {
            // Keeps only subjects that have no tests, or whose latest test by ApplicationDate
            // falls strictly after today's date. A subject whose last test is today or yesterday
            // drops out, while one with a test next week stays. Results are sorted by name, with
            // the group and semester loaded.
            return await _context.Subject
                .Where(a => (a.StudyGroupId == groupId))
                    .Include(c => c.Tests)
                    .Where(c => (c.Tests.Count == 0 || c.Tests.OrderBy(t => t.ApplicationDate).Last().ApplicationDate > System.DateTime.Now.Date))
                .OrderBy(c => c.SubjectName)
                .Include(a => a.StudyGroup)
                    .Include(c => c.Semester)
                .ToListAsync();
        }

        // GET: api/Subjects/get-by-id/5/{userId}
        [HttpGet("get-by-id/{id}/{userId}")]
        public async Task<ActionResult<Subject>> GetSubject(long id, string userId)
        {
            // The filtered ThenInclude loads only the given user's candidates into
            // StudyGroup.Candidates. An unknown id yields a null value, not NotFound.
            return await _context.Subject
                .Where(a => a.Id == id)
                .Include(a => a.StudyGroup)
                .ThenInclude(b => b.Candidates.Where(c => c.ApplicationUser.Id == userId))
                .FirstOrDefaultAsync();
        }

        // PUT: api/Subjects/update/5
        [HttpPut("update/{id}")]
        public async Task<IActionResult> PutSubject(long id, Subject subject)
        {
            return Ok(await UpdateSubject(id, subject));
        }

        // POST: api/Subjects/add
        [HttpPost("add")]
        public async Task<ActionResult<Subject>> PostSubject(Subject subject)
        {
            // Membership is checked against the group named in the posted body before anything is
            // saved.
            if (await _context.GroupMasters.Where(a => a.StudyGroupId == subject.StudyGroupId)
                .Where(a => a.ApplicationUserId == User.FindFirstValue(ClaimTypes.NameIdentifier)).AnyAsync())
            {
                _context.Subject.Add(subject);
                await _context.SaveChangesAsync();

                return Ok(subject);
            }
            return StatusCode(StatusCodes.Status403Forbidden);
        }

        // DELETE: api/Subjects/delete/5
        [HttpDelete("delete/{id}")]
        public async Task<ActionResult<Subject>> DeleteSubject(long id)
        {
            // Here the master link is matched by subject id rather than group id. The check runs
            // before the lookup, so a caller without a link gets 403 even for a missing subject.
            if (await _context.GroupMasters.Where(a => a.SubjectId == id)
                .Where(a => a.ApplicationUserId == User.FindFirstValue(ClaimTypes.NameIdentifier)).AnyAsync())
            {
                var subject = await _context.Subject.FindAsync(id);
                if (subject == null)
                {
                    return NotFound();
                }

                _context.Subject.Remove(subject);
                await _context.SaveChangesAsync();

                return subject;
            }
            return StatusCode(StatusCodes.Status403Forbidden);
        }

        [HttpGet("unlock/{id}")]
        public async Task<ActionResult<Subject>> UnlockSubject(long id)
        {
            var subject = await _context.Subject.FindAsync(id);
            if (subject == null)
            {
                return NotFound();
            }

            // Sets the flag on the tracked entity, then hands it to UpdateSubject, the same path
            // PUT uses.
            subject.Unlock = true;
            return await UpdateSubject(id, subject);
        }
    }
}
