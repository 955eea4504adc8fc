using System.Configuration;

namespace PrilaVik.Web.Common.Security
{
    /// <summary>
    /// The key that signs and verifies access tokens, from the secretKey setting in Web.config.
    /// </summary>
    public static class AuthKey
    {
        /// <summary>
        /// Read once, when the class is first used; a missing setting gives null.
        /// </summary>
        public static readonly string secretKey = ConfigurationManager.AppSettings["secretKey"];
    }
}
