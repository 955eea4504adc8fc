/*
 * Lists and saves division and slider records, each of which points at an uploaded image file.
 * UploadFile takes the parsed multipart request and reads a JSON list from the "divisions" form
 * field, or from "sliders" when that field is absent. It pairs each item with the file part whose
 * form name equals the item's id. The matching AddOrUpdate overload then writes the items through
 * the injected DataContext and returns, through its out list, the file names that the new files
 * replace. UploadFile deletes those old files from the Uploads folder only after AddOrUpdate has
 * called SaveChanges.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using PrilaVik.Web.Api.Data;
using PrilaVik.Web.Common.Security;
using PrilaVik.Web.Api.Services;
using System.Data.Entity.Core;

namespace PrilaVik.Web.Api.Context
{
    public class UploadManager : IUploadManager
    {
        /// <summary>
        /// Injected once and used by every method, so all reads and writes of one instance go
        /// through the same change tracker.
        /// </summary>
        private DataContext _dbContext;

        public UploadManager(DataContext dbContext)
        {
            _dbContext = dbContext;
        }
        #region Public Methods

        public IEnumerable<Division> GetDivisions()
        {
            return this._dbContext.Divisions.AsEnumerable();
        }

        public IEnumerable<Slider> GetSliders()
        {
            return this._dbContext.Sliders.AsEnumerable();
        }

        /// <summary>
        /// Save the uploaded divisions or sliders, each with the file named by its id, and delete the files they replace
        /// </summary>
        /// <param name="t">the read multipart content</param>
        /// <returns>200 OK</returns>
        public HttpResponseMessage UploadFile(Task<CustomMultipartFormDataStreamProvider> t)
        {
            // Blocks until the multipart read finishes, and a failed read surfaces here as an
            // AggregateException.
            var provider = t.Result;
            IList<string> files;
            // "divisions" takes precedence, and any request without that field is handled as a
            // slider upload.
            if (provider.FormData["divisions"] != null)
            {
                var divisions = JsonConvert.DeserializeObject<List<Models.Division>>(provider.FormData["divisions"]);
                foreach (Models.Division division in divisions)
                {
                    // Stays null when no file part is named after this id, which AddOrUpdate reads
                    // as "keep the current image".
                    division.FileName = StoredFileName(provider, division.DivisionId);
                }
                AddOrUpdate(divisions, out files);
            }
            else
            {
                var sliders = JsonConvert.DeserializeObject<List<Models.Slider>>(provider.FormData["sliders"]);
                foreach (Models.Slider slider in sliders)
                {
                    slider.FilePath = StoredFileName(provider, slider.SliderId);
                }
                AddOrUpdate(sliders, out files);
            }
            // Nulls are skipped because a record replaced this way may have had no file before.
            foreach (string file in files.Where(x => x != null))
            {
                // This runs only after AddOrUpdate returns, so if SaveChanges throws, the old
                // files are left on disk.
                File.Delete(Path.Combine(HttpRuntime.AppDomainAppPath, "Uploads", file));
            }
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        private static string StoredFileName(CustomMultipartFormDataStreamProvider provider, int id)
        {
            // Content-Disposition names arrive quoted, so they are trimmed first: a part named "7"
            // in quotes matches id 7. If several parts share a name, the first one wins.
            var fileData = provider.FileData.FirstOrDefault(x => x.Headers.ContentDisposition.Name.Trim('"') == id.ToString());
            // Only the file name is kept, without the directory, because the files are later
            // located under the Uploads folder.
            return fileData == null ? null : Path.GetFileName(fileData.LocalFileName);
        }

        /// <summary>
        /// Save Division to Database
        /// </summary>
        /// <param name="Divisions"></param>
        /// <param name="files"></param>
        public void AddOrUpdate(ICollection<Models.Division> Divisions, out IList<string> files)
        {
            files = new List<string>(8);

            foreach (Models.Division _division in Divisions)
            {
                // One database query per item, matched on Identifier against the item's
                // DivisionId.
                Division existedDivision = this._dbContext.Divisions.FirstOrDefault(x => x.Identifier == _division.DivisionId);
                if (existedDivision != null)
                {
                    // A null name in the request leaves the stored name unchanged.
                    existedDivision.DivisionName = _division.DivisionName == null ? existedDivision.DivisionName : _division.DivisionName;
                    // The image changes only when a new file came with the request and it differs
                    // from the stored one. For example, if "a.png" is replaced by "b.png", then
                    // "a.png" is queued for deletion.
                    if (_division.FileName != null && existedDivision.ImgPath != _division.FileName)
                    {
                        files.Add(existedDivision.ImgPath);
                        existedDivision.ImgPath = _division.FileName;
                    }
                }
                else
                {
                    // A new division takes the request's values as they are, so its name and image
                    // may be null.
                    Division d = new Division()
                    {
                        Identifier = _division.DivisionId,
                        DivisionName = _division.DivisionName,
                        ImgPath = _division.FileName
                    };
                    this._dbContext.Divisions.Add(d);
                }
            }
            // All items are saved in a single SaveChanges call after the loop.
            this._dbContext.SaveChanges();
        }

        /// <summary>
        /// Save Slider to Database
        /// </summary>
        /// <param name="Sliders"></param>
        /// <param name="files"></param>
        public void AddOrUpdate(ICollection<Models.Slider> Sliders, out IList<string> files)
        {
            files = new List<string>(3);

            foreach (Models.Slider slider in Sliders)
            {
                Slider existedSlider = this._dbContext.Sliders.FirstOrDefault(x => x.Identifier == slider.SliderId);
                // Sliders have only a file path to change, so an existing slider with no new file,
                // or with the same file, falls through both branches and is left untouched.
                if (existedSlider != null && slider.FilePath != null && existedSlider.FilePath != slider.FilePath)
                {
                    files.Add(existedSlider.FilePath);
                    existedSlider.FilePath = slider.FilePath;
                }
                else if (existedSlider == null)
                {
                    Slider s = new Slider()
                    {
                        Identifier = slider.SliderId,
                        FilePath = slider.FilePath
                    };
                    this._dbContext.Sliders.Add(s);
                }
            }
            this._dbContext.SaveChanges();
        }
        #endregion
    }
}
