namespace PrilaVik.Web.Api.Context
{
    using System;
    using System.Collections.Generic;
    using PrilaVik.Web.Api.Data;
    using PrilaVik.Web.Api.Models;

    /// <summary>
    /// Reads return Data.User entities, while AddUser and UpdateUser take Models.User. Callers pass
    /// the model shape in and get the stored entity back. DeleteUser identifies the user by a
    /// string id.
    /// </summary>
    public interface IUserManager
    {
        /// <summary>
        /// Validates the user.
        /// </summary>
        /// <param name="loginUser">The login user.</param>
        /// <returns>if validates, returns true, else returns false.</returns>
        Boolean ValidateUser(LoginUser loginUser);

        /// <summary>
        /// Gets the user.
        /// </summary>
        /// <param name="loginUser">The login user.</param>
        /// <returns>a user</returns>
        Data.User GetUser(LoginUser loginUser);

        /// <summary>
        /// Gets all user.
        /// </summary>
        /// <returns>all user</returns>
        IEnumerable<Data.User> GetAllUser();

        /// <summary>
        /// Adds a new user.
        /// </summary>
        /// <param name="user">The user.</param>
        void AddUser(Models.User user);

        /// <summary>
        /// Delete's the specific user.
        /// </summary>
        /// <param name="id">The identifier.</param>
        void DeleteUser(String id);

        /// <summary>
        /// Updates the user.
        /// </summary>
        /// <param name="user">The user.</param>
        void UpdateUser(Models.User user);
    }
}
