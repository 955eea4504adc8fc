/*
 * Adds a nullable ImgPath string to Divisions and replaces SliderName on Sliders with a FilePath
 * string; Down brings SliderName back as an empty column, because the values Up dropped are lost.
 */
namespace PrilaVik.Web.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DivisionImgPathandSliderFilePath : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Divisions", "ImgPath", c => c.String());
            AddColumn("dbo.Sliders", "FilePath", c => c.String());
            DropColumn("dbo.Sliders", "SliderName");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Sliders", "SliderName", c => c.String());
            DropColumn("dbo.Sliders", "FilePath");
            DropColumn("dbo.Divisions", "ImgPath");
        }
    }
}
