namespace PrilaVik.Web.Api.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class RemovetheRequriedonDivisionName : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(RemovetheRequriedonDivisionName));
        
        string IMigrationMetadata.Id
        {
            get { return "201508010952165_Remove the Requried on DivisionName"; }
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
