/*
 * Slider row holding a file path, with a required Identifier that the index keeps unique and a
 * concurrency row version. Unlike Division, it has no audit fields.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace PrilaVik.Web.Api.Data
{

    public class Slider
    {
        public int SliderId { get; set; }

        [Required]
        [Index("SliderIdentifier", IsUnique = true)]
        public int Identifier { get; set; }
        public string FilePath { get; set; }
        [Timestamp]
        public byte[] RowVersion { get; set; }
    }
}
