/*
 * Creates, updates, deletes, lists and checks user accounts through the injected DataContext,
 * matching users by LearnerId. Passwords are stored as a hash made with a fresh salt from
 * IPasswordHash, and the salt is kept beside the hash so a login can be checked against it. Role
 * names from the model are parsed case-insensitively into the Role enum, and names that do not
 * parse are skipped. GetRole maps each parsed value to a stored role row, or adds a new row to the
 * context. That new row is then inserted by the same SaveChanges call that saves the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrilaVik.Web.Api.Models;
using PrilaVik.Web.Common.Security;

namespace PrilaVik.Web.Api.Context
{
    public class UserManager : IUserManager
    {
        private DataContext _dbContext;
        private IPasswordHash _passwordHasher;
        public UserManager(DataContext dbContext, IPasswordHash passwordHasher)
        {
            _dbContext = dbContext;
            _passwordHasher = passwordHasher;
        }
        #region Public Method

        public void AddUser(Models.User user)
        {
            // A new salt is made for every user, so two users with the same password get different
            // hashes.
            string salt = _passwordHasher.CreateSalt(32);
            Data.User u = new Data.User()
            {
                Username = user.Username,
                Password = _passwordHasher.Hash(user.Password, salt),
                LearnerId = user.LearnerId,
                Salt = salt
            };
            Role role;
            Data.Role associatedRole;
            // Enum.TryParse with ignoreCase true treats "x" and "X" alike and also accepts numeric
            // strings, while names that match no member are dropped without an error.
            foreach (string _role in user.Roles)
            {
                if (Enum.TryParse(_role, true, out role))
                {
                    associatedRole = GetRole(role);
                    u.Roles.Add(associatedRole);
                }
            }
            _dbContext.Users.Add(u);
            _dbContext.SaveChanges();
        }

        public void UpdateUser(Models.User user)
        {
            // First throws InvalidOperationException when no user has this LearnerId.
            Data.User _userobj = _dbContext.Users.Where(x => x.LearnerId == user.LearnerId).First();
            _userobj.Username = user.Username;
            // check if password changed then recompute new password
            if (user.Password != null)
            {
                string salt = _passwordHasher.CreateSalt(32);
                _userobj.Password = _passwordHasher.Hash(user.Password, salt);
                _userobj.Salt = salt;
            }

            // remove all roles
            _userobj.Roles.Clear();
            Role role;
            Data.Role associatedRole;
            // The roles were cleared just above, so the request's list replaces the user's roles
            // rather than adding to them.
            foreach (string _role in user.Roles)
            {
                if (Enum.TryParse(_role, true, out role))
                {
                    associatedRole = GetRole(role);
                    _userobj.Roles.Add(associatedRole);
                }
            }
            this._dbContext.SaveChanges();
        }

        public void DeleteUser(string learnerId)
        {
            _dbContext.Users.Remove(_dbContext.Users.Where(x => x.LearnerId == learnerId).FirstOrDefault());
            _dbContext.SaveChanges();
        }

        public IEnumerable<Data.User> GetAllUser()
        {
            // ToList runs the query immediately and returns the rows in memory.
            return _dbContext.Users.AsEnumerable().ToList();
        }

        public bool ValidateUser(LoginUser loginUser)
        {
            Data.User user = _dbContext.Users.Where(x => x.LearnerId == loginUser.LearnerId).FirstOrDefault();
            // Rehashes the supplied password with the stored salt and compares the result to the
            // stored hash. An unknown LearnerId and a wrong password both return false.
            if ((user == null) || (user.Password != _passwordHasher.Hash(loginUser.Password, user.Salt)))
                return false;
            return true;
        }

        public Data.User GetUser(LoginUser loginUser)
        {
            // Throws InvalidOperationException when the LearnerId is unknown, so it suits calls
            // made after ValidateUser has returned true.
            return _dbContext.Users.Where(x => x.LearnerId == loginUser.LearnerId).First();
        }

        /// <summary>
        /// either add new role entity or get pulled from persistance storage
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        private Data.Role GetRole(Role role)
        {
            // Roles are matched by the enum member's name, as produced by role.ToString().
            Data.Role existedRole = _dbContext.Roles.FirstOrDefault(x => x.RoleName == role.ToString());
            if (existedRole == null)
            {
                Data.Role newRole = new Data.Role() { RoleName = role.ToString() };
                // Add returns the now-tracked entity. It gets no database row until the caller's
                // SaveChanges runs.
                existedRole = _dbContext.Roles.Add(newRole);
            }

            return existedRole;
        }
        #endregion
    }
}
