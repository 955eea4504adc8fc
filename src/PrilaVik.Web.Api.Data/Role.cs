/*
 * A role's id and name, plus the users holding it, many-to-many.
 */
using System.Collections.Generic;


namespace PrilaVik.Web.Api.Data
{

    public class Role
    {
        public int RoleId { get; set; }

        public string RoleName { get; set; }

        public virtual ICollection<User> Users { get; set; } = new List<User>();
    }
}
