/*
 * Lists, adds, updates and deletes users through the user manager, and only for callers in the
 * Administrator role. Get projects each user into a model holding LearnerId, Username and role
 * names, with null properties dropped from the JSON. Post, Put and Delete pass their input
 * straight to the manager and return an empty 200, so any failure surfaces only as whatever the
 * manager throws.
 */
using PrilaVik.Web.Api.Context;
using PrilaVik.Web.Api.Data;
using PrilaVik.Web.Common.Security;
using Newtonsoft.Json;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using User = PrilaVik.Web.Api.Models.User;
namespace PrilaVik.Web.Api.Controllers
{
    /// <summary>
    /// The attribute covers every action; roles are checked against the principal the token handler
    /// builds from the token's role claim.
    /// </summary>
    [Authorize(Roles = "Administrator")]
    public class UsersController : ApiController
    {
        private IPasswordHash _passwordHasher;
        private IUserManager _userManager;
        private JsonSerializerSettings _jsonSerializerSettings;
        public UsersController(IPasswordHash passwordHasher, IUserManager userManager)
        {
            _passwordHasher = passwordHasher;
            _userManager = userManager;
            _jsonSerializerSettings = new JsonSerializerSettings();
            _jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
        }

        [HttpGet]
        public HttpResponseMessage Get()
        {
            var users = _userManager.GetAllUser();
            var userList = users.Select(x => new User()
            {
                LearnerId = x.LearnerId,
                Username = x.Username,
                Roles = x.Roles.Select(y => y.RoleName).ToArray()
            });
            var stringContent = new StringContent(JsonConvert.SerializeObject(userList, _jsonSerializerSettings), Encoding.UTF8, "application/json");
            // The response is built directly rather than through content negotiation, so the body
            // is always this JSON string.
            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = stringContent
            };
        }

        [HttpPost]
        public HttpResponseMessage Post(User user)
        {
            _userManager.AddUser(user);
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        [HttpPut]
        public HttpResponseMessage Put(User user)
        {
            _userManager.UpdateUser(user);
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        [HttpDelete]
        public HttpResponseMessage Delete(string id)
        {
            // The id comes in as a string and is passed on unchanged.
            _userManager.DeleteUser(id);
            return new HttpResponseMessage(HttpStatusCode.OK);
        }
    }
}
