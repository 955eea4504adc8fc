/*
 * Replaces the unique index on DivisionName with a unique integer Identifier column, and makes
 * DivisionName unbounded. Down restores the earlier schema.
 */
namespace PrilaVik.Web.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddanewcolumnforDivision : DbMigration
    {
        public override void Up()
        {
            DropIndex("dbo.Divisions", "DivisionName");
            AddColumn("dbo.Divisions", "Identifier", c => c.Int(nullable: false));
            // The new column first fills every existing row with 0. Copying the distinct
            // DivisionId values here prevents the unique index below from failing on duplicates.
            Sql("UPDATE [dbo].[Divisions] SET [Identifier] = [DivisionId]");
            AlterColumn("dbo.Divisions", "DivisionName", c => c.String(nullable: false));
            CreateIndex("dbo.Divisions", "Identifier", unique: true, name: "DivisionIdentifier");
        }
        
        public override void Down()
        {
            DropIndex("dbo.Divisions", "DivisionIdentifier");
            AlterColumn("dbo.Divisions", "DivisionName", c => c.String(nullable: false, maxLength: 100));
            DropColumn("dbo.Divisions", "Identifier");
            // This recreation fails if any names are now duplicated or longer than 100.
            CreateIndex("dbo.Divisions", "DivisionName", unique: true, name: "DivisionName");
        }
    }
}
