/*
 * Walks one user through the account endpoints. Registration returns the user with a JWT, a weak
 * password fails with 500, and a wrong password is refused with a message. The profile needs a
 * token, and the profile reached with that token has the registered id.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace StudyLib.API.Tests
{
    [Collection("api")]
    public class AccountsTests
    {
        private readonly ApiFactory _factory;

        public AccountsTests(ApiFactory factory)
        {
            _factory = factory;
        }

        [Fact]
        public async Task RegisterLogInAndReadOwnProfile()
        {
            var client = _factory.CreateClient();
            var registered = await client.PostAsJsonAsync("api/Users/register",
                new { emailAddress = "ivan@study.ua", firstName = "Іван", lastName = "Франко", password = "Passw0rd!" });
            var user = await registered.Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal("Франко", user.GetProperty("lastName").GetString());

            // The body has no names and a three-character password, and registration answers with
            // a server error rather than 400.
            var weak = await client.PostAsJsonAsync("api/Users/register", new { emailAddress = "weak@study.ua", password = "abc" });
            Assert.Equal(HttpStatusCode.InternalServerError, weak.StatusCode);
            var wrong = await client.PostAsJsonAsync("api/Users/login", new { userName = "ivan@study.ua", password = "Wr0ng!pass" });
            Assert.Contains("Username or Password is incorrect.", await wrong.Content.ReadAsStringAsync());
            // Without an Authorization header, the bearer scheme answers 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/UserProfiles")).StatusCode);

            // The token from registration is enough to authenticate, with no login call first.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", user.GetProperty("jwtToken").GetString());
            var profile = await client.GetFromJsonAsync<JsonElement>("api/UserProfiles");
            Assert.Equal(user.GetProperty("id").GetString(), profile.GetProperty("id").GetString());
        }
    }
}
