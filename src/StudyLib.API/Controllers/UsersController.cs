/*
 * Handles account registration and password login without requiring authentication. Registration
 * creates the Identity user, then reuses UserLogin with the same credentials, so both endpoints
 * answer with a User carrying a generated token.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using StudyLib.API.Data;
using StudyLib.API.Models;

namespace StudyLib.API.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public partial class UsersController : ControllerBase
    {
        [HttpPost("register")]
        public async Task<ActionResult<User>> UserRegister(UserViewModel user) {
            // The email address doubles as the user name, which is what UserLogin later looks up.
            ApplicationUser applicationUser = new ApplicationUser { 
                Email = user.EmailAddress,
                UserName = user.EmailAddress, 
                FirstName = user.FirstName,
                LastName = user.LastName,
            };
            var result = await _userManager.CreateAsync(applicationUser, user.Password);
            if (result.Succeeded) {
                // Stores an empty authentication token under the same provider and name used for
                // token generation, before logging in.
                await _userManager.SetAuthenticationTokenAsync(
                    applicationUser,
                    "StudyLibTokenProvider", 
                    "StandardLoginToken", 
                    ""
                );
                return await UserLogin(new Login { UserName = applicationUser.UserName, Password = user.Password });
            }
            // Identity's validation errors, such as a duplicate name or a weak password, are
            // returned in the body with status 500.
            return StatusCode(StatusCodes.Status500InternalServerError, result.Errors);
        }


        [HttpPost("login")]
        public async Task<ActionResult<User>> UserLogin(Login loginObject) {
            var user = await _userManager.FindByNameAsync(loginObject.UserName);
            if (user != null && await _userManager.CheckPasswordAsync(user, loginObject.Password)) {
                return Ok(new User (user) {
                    JwtToken = await _userManager.GenerateUserTokenAsync(user,
                        "StudyLibTokenProvider", 
                        "StandardLoginToken")
        });
            }
            else {
                // An unknown user and a wrong password give the same message and status.
                return BadRequest(new { message = "Username or Password is incorrect."});
            }
        }
    }
}
