/*
 * A subject entry that belongs to a study group and has an author. Comments and delete requests
 * point at it as Note, and Tests lists its dated entries.
 */
using System.Collections.Generic;
using StudyLib.API.Data;
using StudyLib.API.Models;

namespace StudyLib.Models
{
    public class Subject
    {
        public long Id { get; set; }
        public string SubjectName { get; set; }
        public long StudyGroupId { get; set; }
        public Group StudyGroup { get; set; }
        public Semester Semester { get; set; }
        public bool Unlock { get; set; }
        public List<Test> Tests { get; set; }
        public string AuthorId { get; set; }
        public ApplicationUser Author { get; set; }
    }
}
