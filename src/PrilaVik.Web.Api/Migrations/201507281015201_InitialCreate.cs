/*
 * Entity Framework migration that builds the first schema: Divisions, Roles, Users and the
 * UserRoles join table that links users to roles many-to-many. Up creates the join table last,
 * because its foreign keys need Users and Roles to exist first. Down undoes the same work in
 * reverse order.
 */
namespace PrilaVik.Web.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class InitialCreate : DbMigration
    {
        public override void Up()
        {
            // DivisionName is limited to 100 characters and made unique by the index named
            // DivisionName; RowVersion is a store-generated rowversion that serves as a
            // concurrency timestamp.
            CreateTable(
                "dbo.Divisions",
                c => new
                    {
                        DivisionId = c.Int(nullable: false, identity: true),
                        DivisionName = c.String(nullable: false, maxLength: 100),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.DivisionId)
                .Index(t => t.DivisionName, unique: true, name: "DivisionName");
            
            CreateTable(
                "dbo.Roles",
                c => new
                    {
                        RoleId = c.Int(nullable: false, identity: true),
                        RoleName = c.String(),
                    })
                .PrimaryKey(t => t.RoleId);
            
            CreateTable(
                "dbo.Users",
                c => new
                    {
                        UserId = c.Int(nullable: false, identity: true),
                        Username = c.String(),
                        Password = c.String(),
                        Salt = c.String(),
                        LearnerId = c.String(),
                    })
                .PrimaryKey(t => t.UserId);
            
            // The composite key (User_UserId, Role_RoleId) allows each pairing only once; cascade
            // delete removes a user's or role's links when that user or role is deleted.
            CreateTable(
                "dbo.UserRoles",
                c => new
                    {
                        User_UserId = c.Int(nullable: false),
                        Role_RoleId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.User_UserId, t.Role_RoleId })
                .ForeignKey("dbo.Users", t => t.User_UserId, cascadeDelete: true)
                .ForeignKey("dbo.Roles", t => t.Role_RoleId, cascadeDelete: true)
                .Index(t => t.User_UserId)
                .Index(t => t.Role_RoleId);
            
        }
        
        public override void Down()
        {
            // Keys and indexes go before the tables that hold them, and UserRoles goes before
            // Users and Roles, which it references.
            DropForeignKey("dbo.UserRoles", "Role_RoleId", "dbo.Roles");
            DropForeignKey("dbo.UserRoles", "User_UserId", "dbo.Users");
            DropIndex("dbo.UserRoles", new[] { "Role_RoleId" });
            DropIndex("dbo.UserRoles", new[] { "User_UserId" });
            DropIndex("dbo.Divisions", "DivisionName");
            DropTable("dbo.UserRoles");
            DropTable("dbo.Users");
            DropTable("dbo.Roles");
            DropTable("dbo.Divisions");
        }
    }
}
