/*
 * Gives the user-profiles controller the Identity user manager from dependency injection, which
 * its other members use to work with users.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using StudyLib.API.Data;

namespace StudyLib.API.Controllers
{
    public partial class UserProfilesController : ControllerBase
    {
        private readonly UserManager<ApplicationUser> _userManager;

        public UserProfilesController(UserManager<ApplicationUser> userManager)
        {
            _userManager = userManager;
        }
    }
}
