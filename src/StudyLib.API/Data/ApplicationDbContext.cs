/*
 * Maps the app's entities and the Identity tables onto one SQLite database. OnConfiguring reads
 * the connection string from a static property, so contexts created with new by repositories and
 * those injected into controllers use the same database.
 */
using System.Linq;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using StudyLib.API.Models;
using StudyLib.Models;

namespace StudyLib.API.Data
{
    public class ApplicationDbContext : IdentityDbContext<ApplicationUser>
    {
        /// <summary>
        /// Shared by every instance and read in OnConfiguring, so it must be set before the first
        /// context is created.
        /// </summary>
        public static string ConnectionString { get; set; }

        public DbSet<Group> Groups { get; set; }
        public DbSet<GroupCandidate> GroupCandidates { get; set; }
        public DbSet<Subject> Subject { get; set; }
        public DbSet<Test> MinorExams { get; set; }
        public DbSet<Comment> Comments { get; set; }
        public DbSet<SubjectDeleteRequest> SubjectDeleteRequests { get; set; }

        public IQueryable<GroupMaster> GroupMasters
        {
            get
            {
                // Left join that gives one row per Сокурсник membership and subject of its group.
                // For example, a user in group 5 with subjects 10 and 11 gives (5,10) and (5,11).
                // A group with no subjects still gives one row, with SubjectId null.
                return from c in GroupCandidates
                       where c.Status == GroupCandidateStatus.Сокурсник
                       join s in Subject on c.GroupId equals s.StudyGroupId into subjects
                       from s in subjects.DefaultIfEmpty()
                       select new GroupMaster
                       {
                           StudyGroupId = c.GroupId,
                           SubjectId = s.Id,
                           ApplicationUserId = c.ApplicationUserId
                       };
            }
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(ConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);
            builder.Entity<Comment>()
                .HasOne(c => c.ParentComment)
                .WithMany(c => c.Comments)
                .OnDelete(DeleteBehavior.SetNull);
        }
    }
}
