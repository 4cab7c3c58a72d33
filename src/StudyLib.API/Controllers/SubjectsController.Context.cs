/*
 * Holds the request-scoped database context that dependency injection gives the subjects
 * controller, and a helper that overwrites a stored subject with one sent by a client.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using StudyLib.API.Data;
using StudyLib.Models;

namespace StudyLib.API.Controllers
{
    public partial class SubjectsController : ControllerBase
    {
        private readonly ApplicationDbContext _context;

        public SubjectsController(ApplicationDbContext context)
        {
            _context = context;
        }

        private async Task<Subject> UpdateSubject(long id, Subject subject)
        {
            subject.Id = id;
            // The route id wins over any id in the body. Marking the detached object Modified
            // makes SaveChangesAsync write every column, and it throws a concurrency exception
            // when no row has that id.
            _context.Entry(subject).State = EntityState.Modified;
            await _context.SaveChangesAsync();
            return subject;
        }
    }
}
