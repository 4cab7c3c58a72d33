/*
 * Holds the injected database context of the test controller, and a helper that replaces a stored
 * Test row with one sent by a client.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using StudyLib.API.Data;
using StudyLib.Models;

namespace StudyLib.API.Controllers
{
    public partial class TestController : ControllerBase
    {
        private readonly ApplicationDbContext _context;

        public TestController(ApplicationDbContext context)
        {
            _context = context;
        }

        private async Task<Test> UpdateMinorExam(long id, Test minorExam)
        {
            // The route id overrides the body's id. Modified status then writes every column, and
            // saving throws when no row has that id.
            minorExam.Id = id;
            _context.Entry(minorExam).State = EntityState.Modified;
            await _context.SaveChangesAsync();
            return minorExam;
        }
    }
}
