/*
 * Login request body. The tests send the email as UserName.
 */
namespace StudyLib.API.Models
{
    public class Login
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
