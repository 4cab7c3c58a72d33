/*
 * Reads and writes comments through a fresh context per call, disposed before returning. Every
 * returned comment is therefore detached and carries only the related data that the method
 * included.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using StudyLib.API.Data;
using StudyLib.API.Models;

namespace StudyLib.API
{
    public static class CommentsRepository
    {
        public static async Task<List<Comment>> GetComments()
        {
            using (var context = new ApplicationDbContext())
            {
                // The fullest load: parent, subject with its author, votes and direct replies.
                return await context.Comments
                    .Include(c => c.ParentComment)
                    .Include(c => c.Note).ThenInclude(n => n.Author)
                    .Include(c => c.Likes)
                    .Include(c => c.Comments)
                    .ToListAsync();
            }
        }

        public static async Task<Comment> GetComment(long id)
        {
            using (var context = new ApplicationDbContext())
            {
                return await context.Comments
                    .Include(c => c.Likes)
                    .Include(c => c.Comments)
                    .FirstOrDefaultAsync(c => c.Id == id);
            }
        }

        public static async Task<Comment> Get(long id)
        {
            using (var context = new ApplicationDbContext())
            {
                // Looks up by key only, with no related rows. Returns null when absent.
                return await context.Comments.FindAsync(id);
            }
        }

        public static async Task<long> Add(Comment comment)
        {
            using (var context = new ApplicationDbContext())
            {
                // Local server time replaces any date the client sent.
                comment.Date = DateTime.Now;
                context.Comments.Add(comment);
                try
                {
                    await context.SaveChangesAsync();
                }
                catch (DbUpdateException)
                {
                    // A failed insert, such as one with a NoteId that has no subject, yields -1
                    // instead of an exception.
                    return -1;
                }
                return comment.Id;
            }
        }

        public static async Task<bool> Update(Comment comment)
        {
            using (var context = new ApplicationDbContext())
            {
                if (!await context.Comments.AnyAsync(c => c.Id == comment.Id))
                {
                    return false;
                }

                // Update walks the whole graph. Likes with Id 0 are inserted and those with ids
                // are updated, so a PUT carrying two new likes adds two rows.
                context.Comments.Update(comment);
                await context.SaveChangesAsync();
                return true;
            }
        }

        public static async Task Delete(Comment comment)
        {
            using (var context = new ApplicationDbContext())
            {
                // Remove attaches the detached comment. Replies remain with ParentCommentId set to
                // null, and likes, whose CommentId is required, are deleted with it.
                context.Comments.Remove(comment);
                await context.SaveChangesAsync();
            }
        }
    }
}
