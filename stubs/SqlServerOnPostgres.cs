// Stand-in for SQL Server, which can't run here: an EF6 provider that reports EF's own SQL Server
// provider manifest, so the model and migrations stay as written for SQL Server, and runs on
// PostgreSQL, through Npgsql, the T-SQL that EF writes for this app's commands. Only what this app
// sends is translated. Web.config names Configuration, which registers it as provider "Npgsql".
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Data.Entity.SqlServer;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerOnPostgres
{
    public class Configuration : DbConfiguration
    {
        public Configuration()
        {
            SetProviderFactory("Npgsql", NpgsqlFactory.Instance);
            SetProviderServices("Npgsql", ProviderServices.Instance);
            SetMigrationSqlGenerator("Npgsql", () => new MigrationSqlGenerator());
        }
    }

    public class ProviderServices : DbProviderServices
    {
        public static readonly ProviderServices Instance = new ProviderServices();

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // Always reports the 2012 manifest, unlike EF's SQL Server provider, which takes the
            // token from the connected server's version.
            return "2012";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return SqlProviderServices.Instance.GetProviderManifest(manifestToken);
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            // Unlike SqlProviderServices, the T-SQL it builds is rewritten for PostgreSQL, and
            // each parameter is copied with only its name (minus the leading @), type, direction
            // and value.
            DbCommand sqlCommand = SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree).CreateCommand();
            var command = new NpgsqlCommand(TSql.ToPostgres(sqlCommand.CommandText));
            foreach (DbParameter p in sqlCommand.Parameters)
            {
                command.Parameters.Add(new NpgsqlParameter { ParameterName = p.ParameterName.TrimStart('@'), DbType = p.DbType, Direction = p.Direction, Value = p.Value });
            }
            return CreateCommandDefinition(command);
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            // Looks the name up in pg_database through the postgres database; commandTimeout and
            // storeItemCollection are ignored.
            return OnMaintenanceDatabase(connection, "SELECT COUNT(*) FROM pg_database WHERE datname = @name") > 0;
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            // Creates only the empty database and ignores storeItemCollection, unlike EF's SQL
            // Server provider, which also creates the model's tables.
            OnMaintenanceDatabase(connection, "CREATE DATABASE " + TSql.Quote(new NpgsqlConnectionStringBuilder(connection.ConnectionString).Database));
        }

        private static long OnMaintenanceDatabase(DbConnection connection, string sql)
        {
            var builder = new NpgsqlConnectionStringBuilder(connection.ConnectionString);
            string database = builder.Database;
            builder.Database = "postgres";
            using (var maintenance = ((NpgsqlConnection)connection).CloneWith(builder.ConnectionString))
            using (var command = new NpgsqlCommand(sql, maintenance))
            {
                maintenance.Open();
                command.Parameters.AddWithValue("name", database);
                return Convert.ToInt64(command.ExecuteScalar() ?? 0L);
            }
        }
    }

    /// <summary>Writes PostgreSQL DDL for the migration operations that this app's migrations use.</summary>
    public class MigrationSqlGenerator : System.Data.Entity.Migrations.Sql.MigrationSqlGenerator
    {
        /// <summary>
        /// The rowversion column becomes bytea filled with one zero byte, which PostgreSQL never
        /// changes on update, unlike SQL Server's rowversion, which the server bumps on each write.
        /// </summary>
        private static readonly Dictionary<PrimitiveTypeKind, string[]> Types = new Dictionary<PrimitiveTypeKind, string[]>
        {
            // store type, the value that fills a NOT NULL column added without a default
            { PrimitiveTypeKind.Int32, new[] { "integer", "0" } },
            { PrimitiveTypeKind.String, new[] { "text", "''" } },
            { PrimitiveTypeKind.Binary, new[] { "bytea", "'\\x00'" } },
            { PrimitiveTypeKind.DateTime, new[] { "timestamp", "'1900-01-01'" } },
        };

        /// <summary>
        /// Every batch starts with CREATE SCHEMA IF NOT EXISTS dbo, and operations not listed below
        /// throw NotSupportedException, unlike EF's SQL Server generator, which also handles
        /// dropping tables and foreign keys, renames and the rest.
        /// </summary>
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            var sql = new List<string> { "CREATE SCHEMA IF NOT EXISTS \"dbo\"" };
            foreach (var operation in migrationOperations)
            {
                if (operation is CreateTableOperation create)
                    sql.Add("CREATE TABLE " + Name(create.Name) + " (" + string.Join(", ", create.Columns.Select(c => Column(c, false)))
                        + ", CONSTRAINT " + TSql.Quote(create.PrimaryKey.Name) + " PRIMARY KEY (" + Columns(create.PrimaryKey.Columns) + "))");
                else if (operation is AddColumnOperation add)
                    sql.Add("ALTER TABLE " + Name(add.Table) + " ADD " + Column(add.Column, true));
                else if (operation is DropColumnOperation drop)
                    sql.Add("ALTER TABLE " + Name(drop.Table) + " DROP COLUMN " + TSql.Quote(drop.Name));
                else if (operation is AlterColumnOperation alter)
                    sql.Add("ALTER TABLE " + Name(alter.Table) + " ALTER COLUMN " + TSql.Quote(alter.Column.Name) + " TYPE " + Type(alter.Column)
                        + ", ALTER COLUMN " + TSql.Quote(alter.Column.Name) + (alter.Column.IsNullable == false ? " SET" : " DROP") + " NOT NULL");
                else if (operation is CreateIndexOperation index)
                    sql.Add("CREATE " + (index.IsUnique ? "UNIQUE " : "") + "INDEX " + TSql.Quote(index.Name) + " ON " + Name(index.Table) + " (" + Columns(index.Columns) + ")");
                else if (operation is DropIndexOperation dropIndex)
                    sql.Add("DROP INDEX " + Name(dropIndex.Table.Split('.')[0] + "." + dropIndex.Name));
                else if (operation is AddForeignKeyOperation foreignKey)
                    sql.Add("ALTER TABLE " + Name(foreignKey.DependentTable) + " ADD CONSTRAINT " + TSql.Quote(foreignKey.Name) + " FOREIGN KEY (" + Columns(foreignKey.DependentColumns)
                        + ") REFERENCES " + Name(foreignKey.PrincipalTable) + " (" + Columns(foreignKey.PrincipalColumns) + ")" + (foreignKey.CascadeDelete ? " ON DELETE CASCADE" : ""));
                else if (operation is SqlOperation statement)
                    sql.Add(TSql.ToPostgres(statement.Sql));
                else if (operation is HistoryOperation history)
                    sql.AddRange(history.CommandTrees.Cast<DbInsertCommandTree>().Select(Insert));
                else
                    throw new NotSupportedException(operation.GetType().Name);
            }
            return sql.Select(x => new MigrationStatement { Sql = x });
        }

        private static string Name(string name)
        {
            return string.Join(".", name.Split(new[] { '.' }, 2).Select(TSql.Quote));
        }

        private static string Columns(IEnumerable<string> columns)
        {
            return string.Join(", ", columns.Select(TSql.Quote));
        }

        private static string Type(ColumnModel column)
        {
            if (column.IsIdentity)
                return "serial";
            return column.MaxLength.HasValue && column.Type == PrimitiveTypeKind.String ? "varchar(" + column.MaxLength + ")" : Types[column.Type][0];
        }

        private static string Column(ColumnModel column, bool added)
        {
            string sql = TSql.Quote(column.Name) + " " + Type(column);
            if (column.IsNullable == false)
                sql += " NOT NULL" + (column.IsTimestamp || added ? " DEFAULT " + Types[column.Type][1] : "");
            return sql;
        }

        private static string Insert(DbInsertCommandTree insert)
        {
            var table = ((DbScanExpression)insert.Target.Expression).Target;
            var clauses = insert.SetClauses.Cast<DbSetClause>();
            return "INSERT INTO " + TSql.Quote(table.Schema) + "." + TSql.Quote(table.Table ?? table.Name)
                + " (" + Columns(clauses.Select(c => ((DbPropertyExpression)c.Property).Property.Name)) + ") VALUES ("
                + string.Join(", ", clauses.Select(c => Literal(((DbConstantExpression)c.Value).Value))) + ")";
        }

        private static string Literal(object value)
        {
            if (value is byte[] bytes)
                return "'\\x" + BitConverter.ToString(bytes).Replace("-", "") + "'";
            return "'" + value.ToString().Replace("'", "''") + "'";
        }
    }

    /// <summary>Rewrites the T-SQL that EF's SQL Server provider writes for this app into PostgreSQL.</summary>
    public static class TSql
    {
        private static readonly Regex Tokens = new Regex(@"N?'(?:[^']|'')*'|\[[^\]]*\]|[@\w]+|\s+|.");

        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public static string ToPostgres(string sql)
        {
            var t = Tokens.Matches(sql).Cast<Match>().Select(m => m.Value).ToList();
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].StartsWith("["))
                    t[i] = Quote(t[i].Substring(1, t[i].Length - 2));
                else if (t[i].StartsWith("N'"))
                    t[i] = t[i].Substring(1);
                else if (Is(t, i, "COUNT") && Is(t, i + 1, "(") && Is(t, i + 2, "1") && Is(t, i + 3, ")"))
                {
                    t[i] = "CAST(COUNT";
                    t[i + 3] = ") AS int)";
                }
                else if (Is(t, i, "bit") && Is(t, i - 2, "as"))
                    t[i] = "boolean";
                else if (Is(t, i, "TOP") && Is(t, i + 2, "(") && Is(t, i + 4, ")"))
                {
                    string limit = " LIMIT " + t[i + 3];
                    t.RemoveRange(i, 6);
                    t.Insert(EndOfLevel(t, i), limit);
                    i--;
                }
            }
            int first = t.FindIndex(x => !string.IsNullOrWhiteSpace(x));
            if (Is(t, first, "INSERT"))
                t[first] = "INSERT INTO";
            else if (Is(t, first, "DELETE"))
                t[first] = "DELETE FROM";
            int select = t.FindIndex(x => x == "SELECT");
            if (select > 0 && (Is(t, first, "INSERT INTO") || Is(t, first, "UPDATE")))
            {
                // INSERT/UPDATE ... SELECT <generated columns> FROM .. WHERE @@ROWCOUNT > 0 ..: one statement with RETURNING
                int from = t.FindIndex(select, x => x == "FROM");
                string returning = " RETURNING" + string.Concat(t.GetRange(select + 1, from - select - 1)).TrimEnd();
                t.RemoveRange(select, t.Count - select);
                return string.Concat(t).TrimEnd() + returning;
            }
            return string.Concat(t);
        }

        private static bool Is(List<string> t, int i, string word)
        {
            return i >= 0 && i < t.Count && string.Equals(t[i], word, StringComparison.OrdinalIgnoreCase);
        }

        private static int EndOfLevel(List<string> t, int i)
        {
            for (int depth = 0; i < t.Count; i++)
            {
                if (t[i] == "(")
                    depth++;
                else if (t[i] == ")" && depth-- == 0)
                    break;
            }
            return i;
        }
    }
}
