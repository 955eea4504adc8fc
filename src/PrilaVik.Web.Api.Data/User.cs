/*
 * An account with username, learner id, Password and Salt strings, and its roles; Role holds the
 * matching Users collection, so the link is many-to-many.
 */
using System.Collections.Generic;


namespace PrilaVik.Web.Api.Data
{

    public class User
    {
        public int UserId { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Salt { get; set; }

        public string LearnerId { get; set; }

        public virtual ICollection<Role> Roles { get; set; } = new List<Role>();
    }
}
