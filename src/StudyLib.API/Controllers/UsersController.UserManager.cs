/*
 * Supplies the users controller with the Identity user manager, injected per request, for its work
 * with stored users.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using StudyLib.API.Data;

namespace StudyLib.API.Controllers
{
    public partial class UsersController : ControllerBase
    {
        private readonly UserManager<ApplicationUser> _userManager;

        public UsersController(UserManager<ApplicationUser> userManager)
        {
            _userManager = userManager;
        }
    }
}
