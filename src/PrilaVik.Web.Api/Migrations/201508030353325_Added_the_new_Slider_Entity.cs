/*
 * Creates the Sliders table with an identity key and a unique Identifier index. Down drops the
 * index before the table that holds it.
 */
namespace PrilaVik.Web.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedthenewSliderEntity : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.Sliders",
                c => new
                    {
                        SliderId = c.Int(nullable: false, identity: true),
                        Identifier = c.Int(nullable: false),
                        SliderName = c.String(),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.SliderId)
                .Index(t => t.Identifier, unique: true, name: "SliderIdentifier");
            
        }
        
        public override void Down()
        {
            DropIndex("dbo.Sliders", "SliderIdentifier");
            DropTable("dbo.Sliders");
        }
    }
}
