/*
 * Identity user with first and last name stored as extra columns.
 */
using Microsoft.AspNetCore.Identity;

namespace StudyLib.API.Data
{
    public class ApplicationUser : IdentityUser
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
