/*
 * Adds created and last-modified audit columns to Divisions. Down removes them in reverse order.
 */
namespace PrilaVik.Web.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Testauditing : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Divisions", "createdBy", c => c.String());
            // Non-nullable, so rows that already exist receive the column's default date.
            AddColumn("dbo.Divisions", "createdAt", c => c.DateTime(nullable: false));
            AddColumn("dbo.Divisions", "lastModifiedBy", c => c.String());
            AddColumn("dbo.Divisions", "lastModifiedAt", c => c.DateTime(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Divisions", "lastModifiedAt");
            DropColumn("dbo.Divisions", "lastModifiedBy");
            DropColumn("dbo.Divisions", "createdAt");
            DropColumn("dbo.Divisions", "createdBy");
        }
    }
}
