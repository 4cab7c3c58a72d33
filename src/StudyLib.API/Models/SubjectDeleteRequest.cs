/*
 * Asks to delete one subject (Note) from a group. Approval deletes the subject itself.
 */
using StudyLib.Models;

namespace StudyLib.API.Models
{
    public class SubjectDeleteRequest
    {
        public long Id { get; set; }
        public long NoteId { get; set; }
        public Subject Note { get; set; }
        public long GroupId { get; set; }
        public Group Group { get; set; }
    }
}
