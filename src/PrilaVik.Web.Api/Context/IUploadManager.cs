/*
 * Declares the upload-side contract: two AddOrUpdate overloads that save division or slider models
 * and hand back a list of file strings, readers for the stored entities, and a multipart upload
 * handler.
 */
namespace PrilaVik.Web.Api.Context
{
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;
    using PrilaVik.Web.Api.Data;
    using PrilaVik.Web.Api.Models;
    using PrilaVik.Web.Api.Services;

    public interface IUploadManager
    {
        void AddOrUpdate(ICollection<Models.Division> Divisions, out IList<string> files);
        void AddOrUpdate(ICollection<Models.Slider> Sliders, out IList<string> files);
        IEnumerable<Data.Division> GetDivisions();
        IEnumerable<Data.Slider> GetSliders();
        /// <summary>
        /// Takes the pending multipart read task, not its finished provider.
        /// </summary>
        HttpResponseMessage UploadFile(Task<CustomMultipartFormDataStreamProvider> t);
    }
}
