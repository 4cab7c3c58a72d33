/*
 * Integration tests for the subject and test endpoints, checking that only group members may
 * change them. MemberOfNewGroup provides a user already in a fresh group, while an outsider who
 * has only signed up, or only filed a join request, is expected to get 403 on writes.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace StudyLib.API.Tests
{
    [Collection("api")]
    public class SubjectsTests
    {
        private readonly ApiFactory _factory;

        public SubjectsTests(ApiFactory factory)
        {
            _factory = factory;
        }

        [Fact]
        public async Task MembersManageSubjectsOthersAreForbidden()
        {
            var (member, groupId) = await _factory.MemberOfNewGroup();
            var outsider = await _factory.SignUp();
            // The outsider's request stays pending, so they are still not a member for the checks
            // below.
            await _factory.Join(groupId, outsider);

            var forbidden = await outsider.Client.PostAsJsonAsync("api/Subjects/add", new { subjectName = "Фізика", studyGroupId = groupId });
            Assert.Equal(HttpStatusCode.Forbidden, forbidden.StatusCode);
            var id = await _factory.CreateSubject(member, groupId, "Фізика");
            var otherId = await _factory.CreateSubject(member, groupId, "Алгебра");
            var pastId = await _factory.CreateSubject(member, groupId, "Історія");
            // Together with the next two posts, this leaves one subject with only a past test, one
            // with a future and a past test, and one with none.
            await member.Client.PostAsJsonAsync("api/Test", new { subjectId = pastId, applicationDate = DateTime.Today.AddDays(-1) });
            await member.Client.PostAsJsonAsync("api/Test", new { subjectId = id, applicationDate = DateTime.Today.AddDays(30) });
            await member.Client.PostAsJsonAsync("api/Test", new { subjectId = id, applicationDate = DateTime.Today.AddDays(-5) });
            var listed = await member.Client.GetFromJsonAsync<JsonElement>($"api/Subjects/list-by-group-id/{groupId}");
            // The expected listing drops the subject whose only test is in the past, and it is not
            // in creation order, since Фізика was created first.
            Assert.Equal(new[] { "Алгебра", "Фізика" }, listed.EnumerateArray().Select(s => s.GetProperty("subjectName").GetString()));

            // Single throws unless exactly one candidate comes back, so the outsider's pending
            // request must not appear in this result.
            var found = await member.Client.GetFromJsonAsync<JsonElement>($"api/Subjects/get-by-id/{id}/{member.Id}");
            var candidates = found.GetProperty("studyGroup").GetProperty("candidates");
            Assert.Equal(member.Id, candidates.EnumerateArray().Single().GetProperty("applicationUserId").GetString());

            await member.Client.PutAsJsonAsync($"api/Subjects/update/{otherId}", new { subjectName = "Геометрія", studyGroupId = groupId });
            var unlocked = await member.Client.GetFromJsonAsync<JsonElement>($"api/Subjects/unlock/{otherId}");
            // unlock returns the renamed subject with its unlock flag, compared as one string.
            Assert.Equal("Геометрія True", $"{unlocked.GetProperty("subjectName")} {unlocked.GetProperty("unlock")}");
            Assert.Equal(HttpStatusCode.Forbidden, (await outsider.Client.DeleteAsync($"api/Subjects/delete/{otherId}")).StatusCode);
            await member.Client.DeleteAsync($"api/Subjects/delete/{otherId}");
            // After deletion, unlock on the same id must answer 404.
            Assert.Equal(HttpStatusCode.NotFound, (await member.Client.GetAsync($"api/Subjects/unlock/{otherId}")).StatusCode);
        }

        [Fact]
        public async Task MembersAddTestsThatCanBeChangedAndRemoved()
        {
            var (member, groupId) = await _factory.MemberOfNewGroup();
            var outsider = await _factory.SignUp();
            // Both users post this same object, so only membership differs between the 403 and the
            // success.
            var test = new { subjectId = await _factory.CreateSubject(member, groupId, "Хімія"), applicationDate = "2027-01-15" };

            Assert.Equal(HttpStatusCode.Forbidden, (await outsider.Client.PostAsJsonAsync("api/Test", test)).StatusCode);
            var created = await member.Client.PostAsJsonAsync("api/Test", test);
            // The new id is read from the body and must also end the Location header.
            var id = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt64();
            Assert.EndsWith($"/api/Test/{id}", created.Headers.Location.ToString());
            await member.Client.PutAsJsonAsync($"api/Test/{id}", new { test.subjectId, applicationDate = "2027-02-01" });
            var changed = await member.Client.GetFromJsonAsync<JsonElement>($"api/Test/{id}");
            // A date-only value comes back with a midnight time and no offset.
            Assert.Equal("2027-02-01T00:00:00", changed.GetProperty("applicationDate").GetString());
            Assert.Equal(HttpStatusCode.Forbidden, (await outsider.Client.DeleteAsync($"api/Test/{id}")).StatusCode);
            await member.Client.DeleteAsync($"api/Test/{id}");
            // A deleted test is expected to give 404.
            Assert.Equal(HttpStatusCode.NotFound, (await member.Client.GetAsync($"api/Test/{id}")).StatusCode);
        }
    }
}
