/*
 * Serves a file from the application's Uploads folder by name. The requested name is reduced to a
 * bare file name, the MIME type comes from MimeMappingStealer, and a missing folder or file gives
 * 404. The content is streamed through PushStreamContent in chunks of at most 64 KB, and the
 * output stream is closed when writing ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using PrilaVik.Web.Api.Services;

namespace PrilaVik.Web.Api.Controllers
{
    public class FileController : ApiController
    {
        [HttpGet]
        public HttpResponseMessage Get(string name)
        {
            string path = HttpContext.Current.Server.MapPath("~/Uploads");
            if (path == null)
                return Request.CreateResponse(HttpStatusCode.NotFound);

            // Path.GetFileName drops any directory part, so "x/y.png" becomes "y.png" and only
            // files directly in Uploads can be reached.
            string filename = path + @"\" + Path.GetFileName(name);
            var mimeType = MimeMappingStealer.GetMimeMapping(filename);
            
            // let Api respond with error page
            if (!File.Exists(filename))
                return Request.CreateResponse(HttpStatusCode.NotFound);

            var response = Request.CreateResponse(HttpStatusCode.OK);
            response.Content = new PushStreamContent(
                (outputStream, content, context) => 
                {
                    try
                    {
                        var buffer = new byte[65536];
                        using (var fileStream = File.OpenRead(filename))
                        {
                            // The loop is bounded by the length measured when the file is opened.
                            var length = (int)fileStream.Length;
                            var bytesRead = 1;
                            // The loop also stops if Read returns 0 before the count runs out. For
                            // example, a 150000-byte file is sent as 65536, 65536 and 18928 bytes.
                            while (length > 0 && bytesRead > 0)
                            {
                                bytesRead = fileStream.Read(buffer, 0, Math.Min(length, buffer.Length));
                                outputStream.Write(buffer, 0, bytesRead);
                                length -= bytesRead;
                            }
                        }
                    }
                    finally
                    {
                        // Closing the output stream ends the pushed response. Putting it in
                        // finally ensures the response still ends if reading throws.
                        outputStream.Close();
                    }
                }, 
                mimeType
                );
            return response;
        }
    }
}
