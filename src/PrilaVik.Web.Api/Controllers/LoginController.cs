/*
 * Checks posted credentials and answers with a signed JWT wrapped in JSON. Both outcomes return
 * status 200, and a failure can be told apart only by its errorMessage key in place of
 * accessToken. The token carries the user's name, id and role names and is signed with HS256 using
 * AuthKey.secretKey, the same key the token authentication handler uses to verify incoming tokens.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using PrilaVik.Web.Api.Context;
using PrilaVik.Web.Api.Data;
using PrilaVik.Web.Api.Models;
using PrilaVik.Web.Common.Security;
using JWT;

namespace PrilaVik.Web.Api.Controllers
{
    public class LoginController : ApiController
    {
        private IUserManager _userManager;
        public LoginController(IUserManager userManager)
        {
            _userManager = userManager;
        }

        [HttpPost]
        public HttpResponseMessage Post(LoginUser loginUser)
        {
            // A null body short-circuits here, so ValidateUser is never called with null.
            if(loginUser == null || (!_userManager.ValidateUser(loginUser)))
            {
                var jsonStringObj = "{ \"errorMessage\": \"Username or Password is incorrect\"}";
                var responseObj = Request.CreateResponse(HttpStatusCode.OK);
                responseObj.Content = new StringContent(jsonStringObj, Encoding.UTF8, "application/json");
                return responseObj;
            }

            var user = _userManager.GetUser(loginUser);
            var payload = new Dictionary<string, object>()
                {
                    { "name", user.Username },
                    { "id", user.UserId },
                    { "role", user.Roles.Select(x => x.RoleName).ToArray() }
                };
            var token = JsonWebToken.Encode(payload, AuthKey.secretKey, JwtHashAlgorithm.HS256);
            // A JWT consists of base64url segments joined by dots, so it needs no JSON escaping
            // here; ApiUsageLogger masks any logged body that contains this accessToken key.
            var jsonString = "{ \"accessToken\": \"" + token + "\"}";
            var response = Request.CreateResponse(HttpStatusCode.OK);
            response.Content = new StringContent(jsonString, Encoding.UTF8, "application/json");
            return response;
        }
    }
}
