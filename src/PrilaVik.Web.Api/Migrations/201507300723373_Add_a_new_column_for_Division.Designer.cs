namespace PrilaVik.Web.Api.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddanewcolumnforDivision : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddanewcolumnforDivision));
        
        string IMigrationMetadata.Id
        {
            get { return "201507300723373_Add a new column for Division"; }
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
