namespace PrilaVik.Web.Api.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class DivisionImgPathandSliderFilePath : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(DivisionImgPathandSliderFilePath));
        
        string IMigrationMetadata.Id
        {
            get { return "201508240912534_Division ImgPath and Slider FilePath"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
