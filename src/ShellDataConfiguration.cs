namespace Utilities {
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Core.Common;
    using System.Data.Entity.Infrastructure;
    using System.Data.SQLite;

    /// <summary>
    /// Registers the SQLite provider with EF6 in code for ShellDataContext; EF6 finds this
    /// configuration because it lies in the context's assembly.
    /// </summary>
    public class ShellDataConfiguration : DbConfiguration {

        public ShellDataConfiguration() {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices) System.Data.SQLite.EF6.SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            // The netstandard build of SQLiteConnection names no factory of its own under Mono, so
            // EF6 is told it here; every other connection keeps the default resolution.
            Loaded += (sender, args) => args.ReplaceService<IDbProviderFactoryResolver>((defaultResolver, key) => new SQLiteFactoryResolver(defaultResolver));
        }

        private class SQLiteFactoryResolver : IDbProviderFactoryResolver {
            private readonly IDbProviderFactoryResolver _defaultResolver;

            public SQLiteFactoryResolver(IDbProviderFactoryResolver defaultResolver) {
                _defaultResolver = defaultResolver;
            }

            public DbProviderFactory ResolveProviderFactory(DbConnection connection) {
                return connection is SQLiteConnection ? SQLiteFactory.Instance : _defaultResolver.ResolveProviderFactory(connection);
            }
        }
    }
}
