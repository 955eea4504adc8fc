/*
 * Division row with inherited audit fields, a required Identifier and a name and image path.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace PrilaVik.Web.Api.Data
{

    public class Division : AuditedEntity
    {
        public int DivisionId { get; set; }

        [Required]
        [Index("DivisionIdentifier", IsUnique = true)]
        public int Identifier { get; set; }
        public string DivisionName { get; set; }

        public string ImgPath { get; set; }

        /// <summary>
        /// Acts as the concurrency token for updates.
        /// </summary>
        [Timestamp]
        public byte[] RowVersion { get; set; }
    }
}
