namespace PrilaVik.Web.Common.Security
{
    /// <summary>
    /// The salt from CreateSalt is stored beside the hash, as Seed does, so Hash can be repeated
    /// for the same password.
    /// </summary>
    public interface IPasswordHash
    {
        /// <summary>
        /// Creates a random salt.
        /// </summary>
        /// <param name="size">The salt's size in bytes.</param>
        /// <returns>the salt</returns>
        string CreateSalt(int size);

        /// <summary>
        /// Hashes the password with the salt.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <param name="salt">The salt.</param>
        /// <returns>the hash</returns>
        string Hash(string password, string salt);
    }
}
