/*
 * Sets up Entity Framework migrations for DataContext so schema changes happen only through
 * explicit migration classes. After migrations run, Seed ensures an Administrator role and an
 * admin user exist. Each is created only when a lookup by name finds none, so repeated runs add
 * nothing new.
 */
namespace PrilaVik.Web.Api.Migrations
{
    using System.Configuration;
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using System.Linq;
    using PrilaVik.Web.Api.Data;
    using PrilaVik.Web.Common.Security;

    internal sealed class Configuration : DbMigrationsConfiguration<PrilaVik.Web.Api.DataContext>
    {
        private IPasswordHash hasher = new HashProvider();


        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(PrilaVik.Web.Api.DataContext context)
        {
            var adminRole = context.Roles.Where(x => x.RoleName == "Administrator").FirstOrDefault();
            if (adminRole == null)
            {
                adminRole = new Role { RoleName = "Administrator" };
                context.Roles.AddOrUpdate(adminRole);
                // The role is saved before the user so that the user's role link points to a
                // stored row.
                context.SaveChanges();
            }


            var adminUser = context.Users.Where(x => x.Username == "admin").FirstOrDefault();
            if (adminUser == null)
            {
                var salt = hasher.CreateSalt(32);
                // The password comes from the adminPassword app setting and is hashed with a new
                // salt of length 32. The salt is stored beside the hash so the password can be
                // checked later.
                adminUser = new User { Username = "admin", LearnerId = "1", Password = hasher.Hash(ConfigurationManager.AppSettings["adminPassword"], salt), Salt = salt };
                adminUser.Roles.Add(adminRole);
                context.Users.AddOrUpdate(adminUser);
                context.SaveChanges();
            }
        }
    }
}
