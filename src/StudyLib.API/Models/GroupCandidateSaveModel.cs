/*
 * Request body naming the group and user for a join request.
 */
namespace StudyLib.API.Models
{
    public class GroupCandidateSaveModel
    {
        public long GroupId { get; set; }
        public string UserId { get; set; }
    }
}
