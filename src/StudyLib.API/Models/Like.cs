/*
 * One vote on a comment. The tests count true as a like and false as a dislike.
 */
namespace StudyLib.API.Models
{
    public class Like
    {
        public long Id { get; set; }
        public bool Value { get; set; }
        public long CommentId { get; set; }
    }
}
