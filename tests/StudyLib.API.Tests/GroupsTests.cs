/*
 * Integration tests for the group endpoints and the group hub, run in the shared "api" collection
 * against the server that ApiFactory hosts. Each test signs up its own users and creates its own
 * groups through the factory. Counts reads the group listing and turns one group's member and
 * pending totals into a single string, which the membership test compares after each step.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace StudyLib.API.Tests
{
    [Collection("api")]
    public class GroupsTests
    {
        /// <summary>
        /// Supplied by xUnit through the constructor; it hosts the server and gives out signed-up
        /// users with their own clients.
        /// </summary>
        private readonly ApiFactory _factory;

        public GroupsTests(ApiFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Returns "members pending" from the listing, e.g. "1 0" once the only applicant is
        /// accepted; First throws InvalidOperationException if groupId is missing from the listing,
        /// which fails the test.
        /// </summary>
        private async Task<string> Counts(HttpClient client, long groupId)
        {
            var groups = await client.GetFromJsonAsync<JsonElement>("api/Groups/list");
            var group = groups.EnumerateArray().First(g => g.GetProperty("id").GetInt64() == groupId);
            return $"{group.GetProperty("teamMembersCount")} {group.GetProperty("pendingCount")}";
        }

        [Fact]
        public async Task AddListGetUpdateAndDeleteGroups()
        {
            var client = (await _factory.SignUp()).Client;
            var first = await _factory.CreateGroup(client);
            var second = await _factory.CreateGroup(client);
            // Only shortName is sent; the read that follows checks that the new value was stored.
            await client.PutAsJsonAsync($"api/Groups/update/{first}", new { shortName = "ПМ" });
            var group = await client.GetFromJsonAsync<JsonElement>($"api/Groups/get-by-id/{first}");
            Assert.Equal("ПМ", group.GetProperty("shortName").GetString());
            // An id with no group behind it is expected to give 400 rather than 404.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync("api/Groups/update/999999", new { })).StatusCode);
            // A client from CreateClient carries no signed-up user, so the delete must be refused
            // with 401 before the owner deletes the same group.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _factory.CreateClient().DeleteAsync($"api/Groups/delete/{second}")).StatusCode);
            await client.DeleteAsync($"api/Groups/delete/{second}");
            // Once deleted, get-by-id must answer 404.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/Groups/get-by-id/{second}")).StatusCode);
        }

        [Fact]
        public async Task JoinAcceptDeclineAndLeave()
        {
            var member = await _factory.SignUp();
            var other = await _factory.SignUp();
            var client = member.Client;
            var groupId = await _factory.CreateGroup(client);

            // Join leaves the creator as a pending applicant, so the group has no members and one
            // pending request.
            await _factory.Join(groupId, member);
            Assert.Equal("0 1", await Counts(client, groupId));
            // A user may not file a join request naming someone else; the server answers with its
            // bad-request text instead of adding a candidate.
            var forOther = await client.PostAsJsonAsync("api/groupCandidates/join-request", new { groupId, userId = other.Id });
            Assert.Equal("Неправильний запит!", await forOther.Content.ReadAsStringAsync());
            var applicants = await client.GetFromJsonAsync<JsonElement>($"api/groupCandidates/list/{groupId}");
            // A pending candidate carries the applicant flag, and accepting them clears it.
            Assert.True(applicants[0].GetProperty("isTeamApplicant").GetBoolean());

            await client.GetAsync($"api/groupCandidates/accept/{groupId}/{member.Id}");
            Assert.Equal("1 0", await Counts(client, groupId));
            applicants = await client.GetFromJsonAsync<JsonElement>($"api/groupCandidates/list/{groupId}");
            Assert.False(applicants[0].GetProperty("isTeamApplicant").GetBoolean());
            // Once accepted, the group appears in the member's own group list.
            var mine = await client.GetFromJsonAsync<JsonElement>($"api/Groups/current-user-groups/{member.Id}");
            Assert.Equal(groupId, mine[0].GetProperty("id").GetInt64());

            // AddMember is expected to leave the second user pending, giving one member and one
            // pending.
            await _factory.AddMember(groupId, other);
            Assert.Equal("1 1", await Counts(client, groupId));
            await client.GetAsync($"api/groupCandidates/accept/{groupId}/{other.Id}");
            // Only users themselves may leave: the member asking to remove the other user gets
            // 400, so the other user then leaves with their own client.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"api/Groups/leave/{groupId}/{other.Id}")).StatusCode);
            await other.Client.GetAsync($"api/Groups/leave/{groupId}/{other.Id}");
            await _factory.Join(groupId, other);
            // Declining the rejoin request removes it, so the counts go back to one member and
            // nothing pending.
            await client.DeleteAsync($"api/groupCandidates/decline/{groupId}/{other.Id}");
            Assert.Equal("1 0", await Counts(client, groupId));
            // Leaving a group the user no longer belongs to yields the server's error text instead
            // of success.
            var notMember = await other.Client.GetAsync($"api/Groups/leave/{groupId}/{other.Id}");
            Assert.StartsWith("Не вдалося вийти з групи.", await notMember.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task HubNotifiesJoinRequestsAndGroupChanges()
        {
            var user = await _factory.SignUp();
            var other = await _factory.SignUp();
            // The connection starts before the group is created, so the SentGroups broadcast is
            // not missed.
            var hub = new HubMessages(_factory);
            await hub.Connection.StartAsync();
            var groupId = await _factory.CreateGroup(user.Client);
            // Matching on the id followed by a comma keeps group 12 from matching a list that only
            // holds group 123.
            Assert.True(await hub.Received("SentGroups", $"\"id\":{groupId},"));

            // Adding the creator as a member is expected to raise a pending-request group notice,
            // an approved-request admin notice for that user, and a refreshed pending list.
            await _factory.AddMember(groupId, user);
            Assert.True(await hub.Received($"NotifyGroup PendingRequest {groupId}"));
            Assert.True(await hub.Received($"NotifyAdmin ApprovedRequest {user.Id}"));
            Assert.True(await hub.Received("SentPendingRequests", $"\"id\":{groupId},"));
            await _factory.Join(groupId, other);
            await user.Client.DeleteAsync($"api/groupCandidates/decline/{groupId}/{other.Id}");
            // Declining yields a DeniedRequest notice naming the declined user.
            Assert.True(await hub.Received($"NotifyAdmin DeniedRequest {other.Id}"));

            await user.Client.GetAsync($"api/Groups/leave/{groupId}/{user.Id}");
            // Received removed the earlier SentGroups match, so this check needs a new broadcast
            // caused by the leave.
            Assert.True(await hub.Received("SentGroups", $"\"id\":{groupId},"));
            await hub.Connection.StopAsync();
        }
    }
}
