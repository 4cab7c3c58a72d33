/*
 * Returns the signed-in caller's profile, looked up through the user manager by the NameIdentifier
 * claim, together with a token generated from the named provider and purpose.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using StudyLib.API.Data;
using StudyLib.API.Models;

namespace StudyLib.API.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public partial class UserProfilesController : ControllerBase
    {
        [HttpGet]
        [Authorize]
        public async Task<User> GetUserProfile()
        {
            string currentUserId = User.FindFirstValue(ClaimTypes.NameIdentifier);
            var user = await _userManager.FindByIdAsync(currentUserId);
            // Each call generates a token, as login does, rather than returning a stored one.
            return new User(user)
            {
                JwtToken = await _userManager.GenerateUserTokenAsync(user,
                "StudyLibTokenProvider", 
                "StandardLoginToken")
            };
        }
    }
}
