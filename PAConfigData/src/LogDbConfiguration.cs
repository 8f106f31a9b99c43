using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace PAConfigData
{
    /// <summary>
    /// EF6 configuration of this assembly, found by EF beside LogContext. The SQLite build in use
    /// does not report its provider factory from a connection, so it is named here. The providers
    /// themselves are registered in the application's config file (entityFramework/providers and
    /// system.data/DbProviderFactories).
    /// </summary>
    public class LogDbConfiguration : DbConfiguration
    {
        public LogDbConfiguration()
        {
            SetProviderFactoryResolver(new SQLiteFactoryResolver());
        }

        private class SQLiteFactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
                => connection is SQLiteConnection ? SQLiteProviderFactory.Instance : DbProviderFactories.GetFactory(connection);
        }
    }
}
