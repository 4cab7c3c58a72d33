/*
 * Registration body. The tests show that a weak password makes registration answer 500.
 */
namespace StudyLib.API.Models
{
    public class UserViewModel
    {
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Password { get; set; }
    }
}
