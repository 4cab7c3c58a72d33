/*
 * Flattened group for responses. CreateDate is text, and the counts and Users are set by whoever
 * builds the object rather than derived here.
 */
using System.Collections.Generic;
using StudyLib.API.Data;

namespace StudyLib.API.Models
{
    public class GroupViewModel
    {
        public long Id { get; set; }
        public string FullName { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public string CreateDate { get; set; }
        public int TeamMembersCount { get; set; }
        public int PendingCount { get; set; }
        public IEnumerable<ApplicationUser> Users { get; set; }
    }
}
