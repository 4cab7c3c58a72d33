/*
 * Row shape of ApplicationDbContext.GroupMasters. SubjectId is null for groups without subjects.
 */
namespace StudyLib.Models
{
    public class GroupMaster
    {
        public long StudyGroupId { get; set; }
        public long? SubjectId { get; set; }
        public string ApplicationUserId { get; set; }
    }
}
