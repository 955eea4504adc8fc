/*
 * Holds a user's name, learner id, password and role strings, and renders them as brace-delimited
 * text that leaves out the password. A separate enum names two roles.
 */
namespace PrilaVik.Web.Api.Models
{
    public class User
    {
        public string Username { get; set; }

        public string LearnerId { get; set; }

        public string Password { get; set; }

        public string[] Roles { get; set; }


        public override string ToString()
        {
            System.Text.StringBuilder output = new System.Text.StringBuilder();

            output.Append("{");
            output.Append("username: " + this.Username + ",");
            output.Append("learnerId: " + this.LearnerId + ",");
            output.Append("roles: [");
            // A null Roles array prints an empty list. Otherwise each role gets a trailing comma,
            // so roles A and B print as [A,B,].
            if (this.Roles != null)
            {
                foreach(var role in this.Roles)
                {
                    output.Append(role + ",");
                }
            }
            output.Append("]}");

            return output.ToString();
        }
    }

    public enum Role
    {
        Administrator,
        ModuleOwner
    }
}
