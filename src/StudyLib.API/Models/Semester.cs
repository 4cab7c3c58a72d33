/*
 * Holds only a key. Subject references it through an optional navigation.
 */
namespace StudyLib.Models
{
    public class Semester
    {
        public long Id { get; set; }
    }
}
