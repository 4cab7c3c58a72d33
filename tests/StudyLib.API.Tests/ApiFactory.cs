/*
 * One API host shared by every test class in the api collection, backed by its own temporary
 * SQLite file that is deleted on disposal. The helpers build on each other: SignUp returns an
 * authenticated client, CreateGroup and AddMember set up a group with that user as a member, and
 * CreateSubject posts a subject, so tests can start from a member of a fresh group.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace StudyLib.API.Tests
{
    [CollectionDefinition("api")]
    public class ApiFactory : WebApplicationFactory<Program>, ICollectionFixture<ApiFactory>
    {
        /// <summary>
        /// A new GUID name per factory keeps separate runs off the same database file.
        /// </summary>
        private readonly string _database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // Program copies this connection string into ApplicationDbContext's static property,
            // so every context in the host uses the temporary file.
            builder.UseSetting("ConnectionStrings:DefaultConnection", "Data Source=" + _database);
        }

        public async Task<(string Id, HttpClient Client)> SignUp()
        {
            var client = CreateClient();
            // A GUID email keeps repeated sign-ups from colliding. The bearer header set below
            // makes later calls on this client authenticated.
            var response = await client.PostAsJsonAsync("api/Users/register",
                new { emailAddress = Guid.NewGuid() + "@study.ua", firstName = "Олена", password = "Passw0rd!" });
            var user = await response.Content.ReadFromJsonAsync<JsonElement>();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", user.GetProperty("jwtToken").GetString());
            return (user.GetProperty("id").GetString(), client);
        }

        public async Task<long> CreateGroup(HttpClient client)
        {
            await client.PostAsJsonAsync("api/Groups/add", new { fullName = "Комп'ютерні науки", shortName = "КН" });
            var groups = await client.GetFromJsonAsync<JsonElement>("api/Groups/list");
            // Takes the first group in the list response. The POST response is not read.
            return groups[0].GetProperty("id").GetInt64();
        }

        public Task<HttpResponseMessage> Join(long groupId, (string Id, HttpClient Client) user)
        {
            return user.Client.PostAsJsonAsync("api/groupCandidates/join-request", new { groupId, userId = user.Id });
        }

        public async Task AddMember(long groupId, (string Id, HttpClient Client) user)
        {
            await Join(groupId, user);
            // Acceptance goes through a GET endpoint with the group and user ids in the path.
            await user.Client.GetAsync($"api/groupCandidates/accept/{groupId}/{user.Id}");
        }

        public async Task<((string Id, HttpClient Client) User, long GroupId)> MemberOfNewGroup()
        {
            var user = await SignUp();
            var groupId = await CreateGroup(user.Client);
            await AddMember(groupId, user);
            return (user, groupId);
        }

        public async Task<long> CreateSubject((string Id, HttpClient Client) author, long groupId, string name)
        {
            var response = await author.Client.PostAsJsonAsync("api/Subjects/add", new { subjectName = name, studyGroupId = groupId, authorId = author.Id });
            return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt64();
        }

        protected override void Dispose(bool disposing)
        {
            // The host is disposed first, and then its database file is deleted.
            base.Dispose(disposing);
            File.Delete(_database);
        }
    }
}
