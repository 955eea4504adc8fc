/*
 * Saves uploaded multipart files under the given root and adds an extension only when it matches
 * the part's content type.
 */
namespace PrilaVik.Web.Api.Services
{
    using System;
    using System.Net.Http;
    using System.Net.Http.Headers;

    public class CustomMultipartFormDataStreamProvider : MultipartFormDataStreamProvider
    {
        public CustomMultipartFormDataStreamProvider(string rootPath)
            : base(rootPath)
        {
        }

        public override string GetLocalFileName(HttpContentHeaders headers)
        {
            string fileTmpName = base.GetLocalFileName(headers);
            string contentType = headers.ContentType.MediaType;
            // Takes the text after the last '/', so "image/png" gives "png". A type with no '/'
            // yields the whole string, because -1 + 1 is 0.
            string extension = contentType.Substring(contentType.LastIndexOf('/') + 1);

            // The extension is kept only if it is non-empty, valid in a file name, and maps back
            // to the same content type. Otherwise the bare temporary name is returned.
            if (extension.Length == 0
                || extension.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0
                || !string.Equals(MimeMappingStealer.GetMimeMapping("file." + extension), contentType, StringComparison.OrdinalIgnoreCase))
            {
                return fileTmpName;
            }

            return fileTmpName + '.' + extension;
        }
    }
}
