using System;
using System.Linq;
using System.Web;
using PrilaVik.Web.Api.Data;
using System.Data.Entity;
using PrilaVik.Web.Api.Migrations;

namespace PrilaVik.Web.Api;

public class DataContext : DbContext
{
    /// <summary>
    /// Data Context's constructor.
    /// </summary>
    public DataContext()
        : base("name=PrilaVikDb")
    {
        // Applies any pending migrations to the PrilaVikDb connection the first time the context
        // is used.
        Database.SetInitializer<DataContext>(new MigrateDatabaseToLatestVersion<DataContext,Configuration>("PrilaVikDb"));
    }

    #region DBTables
    /// <summary>
    /// Gets or sets Users.
    /// </summary>
    public DbSet<User> Users { get; set; }

    /// <summary>
    /// Gets or sets UserRoles.
    /// </summary>
    public DbSet<Role> Roles { get; set; }

    /// <summary>
    /// Gets or sets Divisions.
    /// </summary>
    public DbSet<Division> Divisions { get; set; }

    /// <summary>
    /// Gets or sets Sliders.
    /// </summary>
    public DbSet<Slider> Sliders { get; set; }

    #endregion

    /// <summary>
    /// SaveChanges().
    /// </summary>
    /// <returns>Number of records Save.</returns>
    public override int SaveChanges()
    {
        // Both queries are lazy. They are enumerated before base.SaveChanges, so entries still
        // show Added or Modified.
        var createdEntities = from p in this.ChangeTracker.Entries<AuditedEntity>()
                             where p.State == System.Data.Entity.EntityState.Added
                        select p.Entity;

        var modifiedEntities = from p in this.ChangeTracker.Entries<AuditedEntity>()
                              where p.State == System.Data.Entity.EntityState.Modified
                              select p.Entity;

        // One timestamp for the whole save, so every entity in a batch gets the same value.
        var currentDate = DateTime.Now;
        foreach (AuditedEntity entity in createdEntities)
        {
            entity.createdAt = currentDate;
             // A new entity counts as modified at creation, so lastModifiedAt is set from the
             // start.
             entity.lastModifiedAt = currentDate;
        }
        foreach (AuditedEntity entity in modifiedEntities)
        {
            entity.lastModifiedAt = currentDate;
        }
        return base.SaveChanges();
    }
}
