// Replacement for SQLite.CodeFirst: the create-if-missing initializer. Creates each table of the
// context's store model that the SQLite file lacks; existing tables are left as they are.
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace SQLite.CodeFirst
{
    public class SqliteCreateDatabaseIfNotExists<TContext> : IDatabaseInitializer<TContext> where TContext : DbContext
    {
        /// <summary>
        /// The builder is ignored; missing tables of the store model are added even to an existing
        /// file, which SQLite.CodeFirst leaves untouched.
        /// </summary>
        public SqliteCreateDatabaseIfNotExists(DbModelBuilder modelBuilder) { }

        public void InitializeDatabase(TContext context)
        {
            var workspace = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace;
            var container = workspace.GetItems<EntityContainer>(DataSpace.SSpace).Single();
            foreach (var set in container.EntitySets)
            {
                var keys = set.ElementType.KeyMembers.Select(k => k.Name).ToList();
                var columns = set.ElementType.Properties.Select(p =>
                    keys.Count == 1 && keys[0] == p.Name && p.TypeName.ToLowerInvariant().Contains("int")
                        ? $"\"{p.Name}\" INTEGER PRIMARY KEY AUTOINCREMENT"
                        : $"\"{p.Name}\" {p.TypeName}{(p.Nullable ? "" : " NOT NULL")}");
                context.Database.ExecuteSqlCommand(
                    $"CREATE TABLE IF NOT EXISTS \"{set.Table ?? set.Name}\" ({string.Join(", ", columns)})");
            }
        }
    }
}
