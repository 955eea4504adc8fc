/*
 * Lets a request through to the inner handlers only if it carries a valid Bearer JWT. A missing
 * header, any other scheme, a failed signature check or an ArgumentException ends in a 401, and
 * the inner handlers are never called. On success, the name and role claims become a
 * GenericPrincipal set on the thread and on HttpContext before the request is delegated. Tokens
 * are verified with AuthKey.secretKey and read with the name and role keys that LoginController
 * writes.
 */
using JWT;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Script.Serialization;
using PrilaVik.Web.Api.Context;
using PrilaVik.Web.Api.Data;
using PrilaVik.Web.Common.Security;

namespace PrilaVik.Web.Api.MessageHandlers
{
    public class TokenAuthenticationMessageHandler : DelegatingHandler
    {
        public const string TokenScheme = "Bearer";
        private readonly DataContext _dbContext;

        public TokenAuthenticationMessageHandler(DataContext dbContext)
        {
            _dbContext = dbContext;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            AuthenticationHeaderValue authValue = request.Headers.Authorization;
            
            // Exit early if there is no authentication header
            if (authValue == null)
            {
                return CreateUnauthorizedResponse();
            }
            // Exit early if it isn't JWT token
            if (authValue.Scheme != TokenScheme)
            {
                return CreateUnauthorizedResponse();
            }

            string token = authValue.Parameter;

            try
            {
                // With verify set, a bad signature throws SignatureVerificationException, which is
                // caught below.
                var jsonString = JsonWebToken.Decode(token, AuthKey.secretKey, verify: true);

                var jsonSerializer = new JavaScriptSerializer();
                var payload = jsonSerializer.DeserializeObject(jsonString)
                                  as IDictionary<string, object>;

                string username = payload["name"] as string;
                // If role is absent or not an array, the cast yields null and ConvertAll throws
                // ArgumentNullException; that is an ArgumentException, so the result is a 401.
                string[] roles = Array.ConvertAll(payload["role"] as object[],
                                                  x => x.ToString());

                SetPrincipal(username, roles);

                // Delegate to the next handler
                return base.SendAsync(request, cancellationToken);
            }
            catch (SignatureVerificationException ex)
            {
                return CreateUnauthorizedResponse();
            }
            catch (ArgumentException ex)
            {
                return CreateUnauthorizedResponse();
            }
        }

        private void SetPrincipal(string username, string[] roles)
        {
            var identity = new GenericIdentity(username, TokenScheme);
            var principal = new GenericPrincipal(identity, roles);

            // Authorize attributes such as the one on UsersController check roles against this
            // principal; HttpContext is set as well whenever a context exists.
            Thread.CurrentPrincipal = principal;
            if (HttpContext.Current != null)
            {
                HttpContext.Current.User = principal;
            }
        }

        private Task<HttpResponseMessage> CreateUnauthorizedResponse()
        {
            var response = new HttpResponseMessage(HttpStatusCode.Unauthorized);
            var taskCompletionSource = new TaskCompletionSource<HttpResponseMessage>();
            // Returns a task that has already completed, so the short-circuit does no asynchronous
            // work.
            taskCompletionSource.SetResult(response);
            return taskCompletionSource.Task;
        }
    }
}
