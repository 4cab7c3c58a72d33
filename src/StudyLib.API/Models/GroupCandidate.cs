/*
 * Links one user to one group. AcceptGroupCandidate changes the status from Пропуск to Сокурсник.
 */
using StudyLib.API.Data;

namespace StudyLib.API.Models
{
    public class GroupCandidate
    {
        public long Id { get; set; }
        public long GroupId { get; set; }
        public Group Group { get; set; }
        public string ApplicationUserId { get; set; }
        public ApplicationUser ApplicationUser { get; set; }
        public GroupCandidateStatus Status { get; set; }
    }
}
