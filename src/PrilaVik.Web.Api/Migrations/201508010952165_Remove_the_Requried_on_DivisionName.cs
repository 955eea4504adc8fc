namespace PrilaVik.Web.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemovetheRequriedonDivisionName : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.Divisions", "DivisionName", c => c.String());
        }
        
        public override void Down()
        {
            // Restoring NOT NULL fails while any row holds a null DivisionName.
            AlterColumn("dbo.Divisions", "DivisionName", c => c.String(nullable: false));
        }
    }
}
