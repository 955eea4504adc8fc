/*
 * Base record fields for who created and last changed a row and when; both timestamps are
 * required, the user names are optional.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace PrilaVik.Web.Api.Data
{
    public class AuditedEntity
    {
        public string createdBy { get; set; }

        [Required]
        public DateTime createdAt { get; set; }

        public string lastModifiedBy { get; set; }

        [Required]
        public DateTime lastModifiedAt { get; set; }
    }
}
