/*
 * Exposes CRUD endpoints for tests stored in the MinorExams set, for signed-in callers. Listing
 * and fetching are open to any of them. Creating and deleting require a GroupMasters row that
 * links the caller's NameIdentifier claim to the test's SubjectId, and answer 403 otherwise. PUT
 * goes through UpdateMinorExam.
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
    public partial class TestController : ControllerBase
    {
        // GET: api/Test
        [HttpGet]
        public async Task<ActionResult<IEnumerable<Test>>> GetMinorExams()
        {
            // Returns every test, with no filter and no related data loaded.
            return await _context.MinorExams.ToListAsync();
        }

        // GET: api/Test/5
        [HttpGet("{id}")]
        public async Task<ActionResult<Test>> GetMinorExam(long id)
        {
            var minorExam = await _context.MinorExams.FindAsync(id);

            if (minorExam == null)
            {
                return NotFound();
            }

            return minorExam;
        }

        // PUT: api/Test/5
        [HttpPut("{id}")]
        public async Task<IActionResult> PutMinorExam(long id, Test minorExam)
        {
            return Ok(await UpdateMinorExam(id, minorExam));
        }

        // POST: api/Test
        [HttpPost]
        public async Task<ActionResult<Test>> PostMinorExam(Test minorExam)
        {
            // The subject id comes from the posted body, so permission is tied to the subject the
            // new test will belong to.
            if (await _context.GroupMasters.Where(a => a.SubjectId == minorExam.SubjectId)
                .Where(a => a.ApplicationUserId == User.FindFirstValue(ClaimTypes.NameIdentifier)).AnyAsync())
            {
                _context.MinorExams.Add(minorExam);
                await _context.SaveChangesAsync();

                // Answers 201 with a Location header built from the GetMinorExam route and the id
                // assigned on save.
                return CreatedAtAction("GetMinorExam", new { id = minorExam.Id }, minorExam);
            }
            return StatusCode(StatusCodes.Status403Forbidden);
        }

        // DELETE: api/Test/5
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteMinorExam(long id)
        {
            // The test is loaded first because its SubjectId is needed for the permission check. A
            // missing id therefore gives 404 before any permission is checked.
            var minorExam = await _context.MinorExams.FindAsync(id);
            if (minorExam == null)
            {
                return NotFound();
            }

            if (!await _context.GroupMasters.Where(a => a.SubjectId == minorExam.SubjectId)
                .Where(a => a.ApplicationUserId == User.FindFirstValue(ClaimTypes.NameIdentifier)).AnyAsync())
            {
                return StatusCode(StatusCodes.Status403Forbidden);
            }

            _context.MinorExams.Remove(minorExam);
            await _context.SaveChangesAsync();

            return NoContent();
        }
    }
}
