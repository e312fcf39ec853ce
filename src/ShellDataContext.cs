/*
 * Provides an Entity Framework context over a password-protected SQLite file holding workspaces,
 * ignore patterns, path statuses and shell settings. Init must run first: it stores the file
 * location that every connection string reads, creates the file or drops the four tables, runs a
 * create script one line per statement, checks that the database opens, and then clears rows
 * through CleanUp. SaveChanges serializes saves across instances with a static lock, logs failures
 * instead of throwing, and raises ChangesSaved after a successful save.
 */
namespace Utilities {
    using System.Collections.Generic;
    using System.Linq;
    using System.Data.Entity;
    using System.Data.Entity.ModelConfiguration.Conventions;
    using System.Data.Entity.Validation;
    using System.Data.SQLite;
    using log4net;
    using System.Data;
    using System.IO;
    using System;
    using ShellExtension.Data;

    public class ShellDataContext : DbContext, IShellDataContext {

        private static readonly ILog log = LogManager.GetLogger(typeof(ShellDataContext));
        /// <summary>
        /// Static, so saves from all ShellDataContext instances in the process run one at a time.
        /// </summary>
        private static readonly object SaveLock = new object();
        /// <summary>
        /// Set by Init and read by ConnectionString, so every connection and context targets the
        /// same file.
        /// </summary>
        private static string _dbLocation;
        
        public static void Init(string dbLocation, string createStatementsLocation) {
            _dbLocation = dbLocation;

            if (!File.Exists(_dbLocation)) {
                // A newly created file has no tables, so only an existing file needs the drops
                // below.
                SQLiteConnection.CreateFile(_dbLocation);
            } else {
                //drop the existing tables
                using (SQLiteConnection con = new SQLiteConnection {ConnectionString = ConnectionString}) {
                    con.Open();
                    // IF EXISTS lets this succeed when any of the four tables is missing; other
                    // tables in the file are left in place.
                    IEnumerable<SQLiteCommand> commands = new List<string> {"PathStatus", "ShellSetting", "Ignore", "Workspace"}
                        .Select(s => string.Format("DROP TABLE IF EXISTS {0}", s))
                        .Select(cmdText => new SQLiteCommand(cmdText, con));

                    foreach (SQLiteCommand cmd in commands) {
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                    con.Close();
                }
            }
            using (SQLiteConnection con = new SQLiteConnection {ConnectionString = ConnectionString}) {
                con.Open();
                // Each line of the script runs as its own command, in file order, so every
                // statement must fit on one line.
                IEnumerable<SQLiteCommand> commands = File.ReadAllLines(createStatementsLocation)
                .Select(cmdText => new SQLiteCommand(cmdText, con));

                foreach (SQLiteCommand cmd in commands) {
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                con.Close();
            }
            //see if we can open it
            try {
                using (SQLiteConnection con = new SQLiteConnection {
                            ConnectionString = ConnectionString
                        }) {
                    con.Open();
                    con.Close();
                }
            } catch {
                // If opening with the password throws, the file is opened once with only the data
                // source; an exception here leaves Init before CleanUp runs.
                using (SQLiteConnection con = new SQLiteConnection {
                            ConnectionString = new SQLiteConnectionStringBuilder { DataSource = _dbLocation }.ConnectionString
                        }) {
                    con.Open();
                    con.Close();
                }
            }
            _dbLocation = dbLocation;
            CleanUp();
        }

        public static void CleanUp() {
            using (ShellDataContext ctx = new ShellDataContext()) {
                ctx.Workspaces.RemoveRange(ctx.Workspaces);
                ctx.PathStatuses.RemoveRange(ctx.PathStatuses);
                // Only ignores tied to a workspace are removed; ignores with a null WorkspaceID
                // survive.
                ctx.Ignores.RemoveRange(ctx.Ignores.Where(i => i.WorkspaceID != null));
                ctx.SaveChanges();
            }
        }

        private static string ConnectionString {
            get {
                return new SQLiteConnectionStringBuilder {
                    DataSource = _dbLocation,
                    Password = "DATABASE_PASSWORD_PLACEHOLDER"
                }.ConnectionString;
            }
        }

        /// <summary>
        /// Passing true makes the context own and dispose the connection; the null initializer
        /// stops Entity Framework from creating or checking the schema, which Init's script
        /// defines.
        /// </summary>
        public ShellDataContext() : base(new SQLiteConnection { ConnectionString = ConnectionString }, true) {
            //make sure no initialization is done
            Database.SetInitializer<ShellDataContext>(null);
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder) {
            // Without pluralization each entity maps to a table named like its class, e.g.
            // Workspace rather than Workspaces, matching the names Init drops.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            modelBuilder.Entity<Workspace>().HasKey(w => new {w.Name});
            modelBuilder.Entity<Ignore>().HasKey(i => new {i.WorkspaceID, i.Pattern});
            modelBuilder.Entity<PathStatus>().HasKey(p => new {p.WorkspaceID, p.SyncPath});
            modelBuilder.Entity<ShellSetting>().HasKey(s => new {s.Name});
            modelBuilder.Properties<string>().Configure(p => p.HasMaxLength(1000000));
        }

        public DbSet<Workspace> Workspaces { get; set; }

        public DbSet<Ignore> Ignores { get; set; }
        public DbSet<PathStatus> PathStatuses { get; set; }
        public DbSet<ShellSetting> ShellSettings { get; set; }

        public static event EventHandler ChangesSaved;

        public override int SaveChanges() {
            lock (SaveLock) {
                // Stays -1 when the save throws, which lets callers tell a failure apart from zero
                // rows written.
                int returnval = -1;
                try {
                    returnval = base.SaveChanges();
                    // The event fires inside the lock after a successful save; if a handler
                    // throws, the catch below logs it, but returnval already holds the saved
                    // count.
                    if (ChangesSaved != null) {
                        ChangesSaved(this, new EventArgs());
                    }
                } catch (DbEntityValidationException dx) {

                    // Flattens every entity's validation errors into one message joined by "; " so
                    // the log shows all of them.
                    IEnumerable<string> errors = dx.EntityValidationErrors.SelectMany(x => x.ValidationErrors).Select(x => x.ErrorMessage);
                    string fullErrorMessage = string.Join("; ", errors);
                    
                    log.Error("DbEntityValidationException occurred while saving context: " + fullErrorMessage, dx);
                } catch (Exception ex) {
                    log.Error("Exception ocurred while saving context", ex);
                }
                return returnval;
            }
        }
    }
}
