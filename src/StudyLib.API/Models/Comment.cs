/*
 * A comment on a subject, referenced as Note. A null ParentCommentId marks a top-level comment,
 * Comments holds its direct replies, and Likes holds votes keyed by CommentId.
 */
using System;
using System.Collections.Generic;
using StudyLib.Models;

namespace StudyLib.API.Models
{
    public class Comment
    {
        public long Id { get; set; }
        public string Content { get; set; }
        public DateTime Date { get; set; }
        public long NoteId { get; set; }
        public Subject Note { get; set; }
        public long? ParentCommentId { get; set; }
        public Comment ParentComment { get; set; }
        public List<Comment> Comments { get; set; }
        public List<Like> Likes { get; set; }
    }
}
