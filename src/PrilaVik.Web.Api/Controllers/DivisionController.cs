/*
 * Serves division records as JSON and accepts multipart uploads of division images. Get turns each
 * record from the upload manager into a model whose image file name is prefixed with the web path
 * of the upload folder. PostFormData saves the request's parts under the mapped upload folder,
 * creating the folder if needed, and hands the finished read task to the upload manager, which
 * builds the response. The folderName field feeds both the disk path and the URL path, so stored
 * files and returned links point to the same folder.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using PrilaVik.Web.Api.Context;
using PrilaVik.Web.Api.Data;
using PrilaVik.Web.Api.Services;
using Newtonsoft.Json;
using Division = PrilaVik.Web.Api.Models.Division;

namespace PrilaVik.Web.Api.Controllers
{
    public class DivisionController : ApiController
    {
        private IUploadManager _uploadManager;
        private JsonSerializerSettings _jsonSerializerSettings;
        private string folderName = "Uploads";

        public DivisionController(IUploadManager uploadManager)
        {
            _uploadManager = uploadManager;
            _jsonSerializerSettings = new JsonSerializerSettings();
            // Null-valued properties are left out of the JSON, so a division whose appendPath
            // result is null has no FileName key at all.
            _jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
        }

        [HttpGet]
        public HttpResponseMessage Get()
        {
            var divisions = _uploadManager.GetDivisions().Select(x => new Division() { DivisionId = x.Identifier, DivisionName = x.DivisionName, FileName = appendPath(x.ImgPath)});
            var jsonString = JsonConvert.SerializeObject(divisions, _jsonSerializerSettings);
            var response = Request.CreateResponse(HttpStatusCode.OK);
            response.Content = new StringContent(jsonString, Encoding.UTF8, "application/json");
            return response;
        }

        [HttpPost]
        public Task<HttpResponseMessage> PostFormData(HttpRequestMessage request)
        {
            // A body that is not multipart gets a 415 before any folder is touched or any file is
            // written.
            if (!request.Content.IsMimeMultipartContent())
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }
            string rootDirectory = HttpContext.Current.Server.MapPath("~/" + folderName);

            if (!Directory.Exists(rootDirectory))
            {
                Directory.CreateDirectory(rootDirectory);
            }
            var provider = new CustomMultipartFormDataStreamProvider(rootDirectory);
            return request.Content.ReadAsMultipartAsync(provider)
                .ContinueWith<HttpResponseMessage>(t =>
                {
                    // The continuation runs whether the read succeeded or faulted, and t is passed
                    // on as it is, so the upload manager decides the response in both cases.
                    return _uploadManager.UploadFile(t);
                });
        }

        string appendPath(string fileName)
        {
            string webApiPath = "/WebApi";
            if (fileName == null)
                return null;
            // Example: "a.png" becomes "/WebApi/Uploads/a.png"; the "/" check keeps a root path
            // from producing "//Uploads".
            return (webApiPath == "/" ? "" : webApiPath) + "/" + folderName + "/" + fileName;
        }
    }
}
