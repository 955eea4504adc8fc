/*
 * Carries a division's id, name and file name as settable properties.
 */
namespace PrilaVik.Web.Api.Models
{
    public class Division
    {
        public int DivisionId { get; set; }

        public string DivisionName { get; set; }

        public string FileName { get; set; }
    }
}
