/*
 * Response shape built from an Identity user by copying its id, names and email.
 */
using StudyLib.API.Data;

namespace StudyLib.API.Models
{
    public class User
    {
        public User(ApplicationUser user)
        {
            Id = user.Id;
            FirstName = user.FirstName;
            LastName = user.LastName;
            Email = user.Email;
        }

        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// The constructor does not set this. Callers fill it after issuing a token.
        /// </summary>
        public string JwtToken { get; set; }
    }
}
