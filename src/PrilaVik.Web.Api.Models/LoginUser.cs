/*
 * Holds a learner id and password pair, with no checks on either value.
 */
namespace PrilaVik.Web.Api.Models
{
    public class LoginUser
    {
        public string Password { get; set; }

        public string LearnerId { get; set; }
    }
}
