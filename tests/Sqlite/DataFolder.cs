using System;
using System.Data.Entity;
using System.IO;
using Xunit;

namespace Tests.Sqlite
{
    /// <summary>
    /// Points |DataDirectory| (the connection strings of App.config) at a new empty folder for one
    /// test; tests that use it share the "Database" collection so they never run side by side.
    /// EF initializes a context once per connection string and process, so a test names the
    /// contexts it uses (Initialize) to have their initializers run again on the new folder.
    /// </summary>
    public sealed class DataFolder : IDisposable
    {
        public string Path { get; private set; }

        public DataFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "wcc_test_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            AppDomain.CurrentDomain.SetData("DataDirectory", Path);
        }

        public DataFolder Initialize<TContext>() where TContext : DbContext, new()
        {
            using (var db = new TContext())
            {
                db.Database.Initialize(true);
            }
            return this;
        }

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection
    {
    }
}
