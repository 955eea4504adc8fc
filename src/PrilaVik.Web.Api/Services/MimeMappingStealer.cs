/*
 * Exposes System.Web's MimeMapping.GetMimeMapping, which maps a file name's extension to a content
 * type, through reflection.
 */
namespace PrilaVik.Web.Api.Services
{
    using System;
    using System.Web;
    using System.Reflection;

    public static class MimeMappingStealer
    {
        static readonly MethodInfo _getMimeMappingMethod;

        static MimeMappingStealer()
        {
            Assembly assembly = Assembly.GetAssembly(typeof(HttpApplication));
            Type type = assembly.GetType("System.Web.MimeMapping");
            // Looked up once per AppDomain. If the type or method is missing, a null here makes
            // calls fail.
            _getMimeMappingMethod = type.GetMethod("GetMimeMapping", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.Instance);
        }

        public static string GetMimeMapping(string filename)
        {
            // The null target works only because the method is static.
            return (string)_getMimeMappingMethod.Invoke(null, new object[] { filename });
        }
    }
}
