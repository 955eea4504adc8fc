/*
 * Holds a slider's numeric id and its file path as settable properties.
 */
namespace PrilaVik.Web.Api.Models
{
    public class Slider
    {
        public int SliderId { get; set; }

        public string FilePath { get; set; }
    }
}
