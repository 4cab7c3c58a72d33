/*
 * Exposes HTTP endpoints to list, read, create, update and delete comments. Each action awaits a
 * static CommentsRepository call and turns its result into a status code. The list endpoint
 * flattens each comment into an anonymous shape with computed counts. The other endpoints return
 * or accept the Comment model directly. The class-level Authorize attribute makes every action
 * require an authenticated caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using StudyLib.API.Models;

namespace StudyLib.API.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class CommentsController : ControllerBase
    {
        // GET: api/Comments
        [HttpGet]
        public async Task<ActionResult<IEnumerable<Comment>>> GetComments()
        {
            var comments = await CommentsRepository.GetComments();
            // Likes are split by their Value flag: entries with true count as likes and entries
            // with false count as dislikes, so values true, true, false give likes 2 and dislikes
            // 1. parentId and parent carry the same value, which is null for a top-level comment.
            // cntresponses counts the comment's direct replies.
            return Ok(
                comments
                .Select(c => new 
                { 
                    id = c.Id, 
                    parentId = (c.ParentComment == null) ? (long?)null : c.ParentComment.Id,
                    parent = (c.ParentComment == null) ? (long?)null : c.ParentComment.Id,
                    text = c.Content,
                    date = c.Date,
                    noteId = c.Note.Id,
                    likes = c.Likes.Count(l => l.Value == true),
                    dislikes = c.Likes.Count(l => l.Value == false),
                    cntresponses = c.Comments.Count(),
                    user = new
                    {
                        id = c.Note.Author.Id,
                        firstName = c.Note.Author.FirstName,
                        lastName = c.Note.Author.LastName
                    }
                })
            );
        }

        // GET: api/Comments/5
        [HttpGet("{id}")]
        public async Task<ActionResult<Comment>> GetComment(long id)
        {
            var comment = await CommentsRepository.GetComment(id);

            // A null result from the repository is the only not-found signal here.
            if (comment == null)
            {
                return NotFound();
            }

            return comment;
        }

        // PUT: api/Comments/5
        // To protect from overposting attacks, enable the specific properties you want to bind to, for
        // more details, see https://go.microsoft.com/fwlink/?linkid=2123754.
        [HttpPut("{id}")]
        public async Task<IActionResult> PutComment(long id, Comment comment)
        {
            // The route id must match the body's Id. A mismatch returns 400 before the repository
            // is touched.
            if (id != comment.Id)
            {
                return BadRequest();
            }

            var result = await CommentsRepository.Update(comment);
            // Update reporting false is mapped to 404.
            if (!result)
                return NotFound();

            return NoContent();
        }

        // POST: api/Comments
        // To protect from overposting attacks, enable the specific properties you want to bind to, for
        // more details, see https://go.microsoft.com/fwlink/?linkid=2123754.
        [HttpPost]
        public async Task<ActionResult<Comment>> PostComment(Comment comment)
        {
            var commentId = await CommentsRepository.Add(comment);
            // Add returns -1 to signal failure. Any other value is taken as the new key.
            if (commentId == -1)
                return BadRequest();
            else
            {
                // The generated key is copied onto the posted object so that the 201 response's
                // Location points at GetComment with that id.
                comment.Id = commentId;
                return CreatedAtAction("GetComment", new { id = comment.Id }, comment);
            }
        }

        // DELETE: api/Comments/5
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteComment(long id)
        {
            // Lookup goes through Get rather than GetComment. A missing comment gives 404 without
            // calling Delete.
            var comment = await CommentsRepository.Get(id);
            if (comment == null)
            {
                return NotFound();
            }

            await CommentsRepository.Delete(comment);

            return NoContent();
        }

    }
}
