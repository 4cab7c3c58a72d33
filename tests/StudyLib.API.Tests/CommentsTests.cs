/*
 * Exercises comments and subject delete requests end to end through the API. Each test starts from
 * a member of a new group who owns its subjects. The first test covers posting, replying, voting,
 * listing and deletion. The second follows two delete requests, one cancelled and one approved,
 * along with their SignalR broadcasts.
 */
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace StudyLib.API.Tests
{
    [Collection("api")]
    public class CommentsTests
    {
        private readonly ApiFactory _factory;

        public CommentsTests(ApiFactory factory)
        {
            _factory = factory;
        }

        [Fact]
        public async Task CommentRepliesAndLikes()
        {
            var (author, groupId) = await _factory.MemberOfNewGroup();
            var client = author.Client;
            var noteId = await _factory.CreateSubject(author, groupId, "Фізика");

            var posted = await client.PostAsJsonAsync("api/Comments", new { content = "Коли залік?", noteId });
            var id = (await posted.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt64();
            await client.PostAsJsonAsync("api/Comments", new { content = "У п'ятницю", noteId, parentCommentId = id });
            // Subject 999999 does not exist, so the insert fails, Add returns -1 and the response
            // is 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/Comments", new { noteId = 999999 })).StatusCode);
            var likes = new[] { new { value = true }, new { value = false } };
            // Both votes are new rows, inserted by the graph update. An unknown id gives 404
            // because Update returns false.
            Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsJsonAsync($"api/Comments/{id}", new { id, noteId, likes })).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsJsonAsync("api/Comments/999999", new { id = 999999 })).StatusCode);

            var comments = await client.GetFromJsonAsync<JsonElement>("api/Comments");
            var comment = comments.EnumerateArray().Single(c => c.GetProperty("id").GetInt64() == id);
            // Traced: one true vote, one false vote and one reply give likes 1, dislikes 1 and
            // cntresponses 1, compared as one string.
            Assert.Equal("1 1 1", $"{comment.GetProperty("likes")} {comment.GetProperty("dislikes")} {comment.GetProperty("cntresponses")}");
            // The reported user matches the subject's author, who here also posted the comment.
            Assert.Equal(author.Id, comment.GetProperty("user").GetProperty("id").GetString());
            Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"api/Comments/{id}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/Comments/{id}")).StatusCode);
        }

        [Fact]
        public async Task RequestToDeleteSubjectIsCancelledOrApproved()
        {
            var (author, groupId) = await _factory.MemberOfNewGroup();
            var client = author.Client;
            var kept = await _factory.CreateSubject(author, groupId, "Фізика");
            var removed = await _factory.CreateSubject(author, groupId, "Хімія");
            // The connection starts before any request, so the broadcasts, which reach only
            // connected clients, are seen.
            var hub = new HubMessages(_factory);
            await hub.Connection.StartAsync();

            await client.PostAsJsonAsync("api/SubjectDeleteRequests/add", new { noteId = kept, groupId });
            // The expected text is the hub method name, the enum name and the group id passed to
            // GroupHub.NotifyGroup.
            Assert.True(await hub.Received($"NotifyGroup PendingRequest {groupId}"));
            await client.PostAsJsonAsync("api/SubjectDeleteRequests/add", new { noteId = removed, groupId });
            var requests = await client.GetFromJsonAsync<JsonElement>($"api/SubjectDeleteRequests/list-by-group-id/{groupId}");
            Assert.Equal(author.Id, requests[0].GetProperty("user").GetProperty("id").GetString());

            // Cancelling the first request and approving the second must leave only kept, as
            // checked at the end.
            await client.DeleteAsync($"api/SubjectDeleteRequests/cancel/{requests[0].GetProperty("id")}");
            var unknown = await client.DeleteAsync("api/SubjectDeleteRequests/cancel/999999");
            // Removing an unknown request fails in SaveChangesAsync, and the reply starts with the
            // expected error text.
            Assert.StartsWith("Не вдалося видалити запит.", await unknown.Content.ReadAsStringAsync());
            await client.PostAsJsonAsync("api/SubjectDeleteRequests/approve", new { id = requests[1].GetProperty("id").GetInt64() });
            // The author id comes from the subject that the approval copied onto the request.
            Assert.True(await hub.Received($"NotifyGroup RequestApprovedUserNotify {author.Id}"));
            // An unknown id makes the approval's FirstAsync throw, and the response is 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/SubjectDeleteRequests/approve", new { id = 999999 })).StatusCode);

            // Both requests are gone: one was cancelled, and the other was deleted with its
            // approved subject.
            Assert.Equal(0, (await client.GetFromJsonAsync<JsonElement>($"api/SubjectDeleteRequests/list-by-group-id/{groupId}")).GetArrayLength());
            var subjects = await client.GetFromJsonAsync<JsonElement>($"api/Subjects/list-by-group-id/{groupId}");
            Assert.Equal(kept, subjects.EnumerateArray().Single().GetProperty("id").GetInt64());
            await hub.Connection.StopAsync();
        }
    }
}
