using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using AlriLia.Infrastructure.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlriLia.Tests
{
    /// <summary>The program's one database, emptied and started again the way App.OnStartup starts it.</summary>
    internal static class TestDatabase
    {
        // NativeMethods asks for sqlite3.dll; on Linux that is Debian's libsqlite3.
        [ModuleInitializer]
        internal static void LoadDebianSqlite()
        {
            // Only sqlite3.dll is redirected, and returning IntPtr.Zero leaves every other import
            // to the default lookup.
            NativeLibrary.SetDllImportResolver(typeof(SQLiteConnection).Assembly,
                (name, assembly, path) => name == "sqlite3.dll" ? NativeLibrary.Load("libsqlite3.so.0") : IntPtr.Zero);
        }

        public static SQLiteConnection Fresh()
        {
            // This returns one shared connection, which is why test parallelization is disabled
            // for the assembly.
            var db = SQLiteConnection.GetInstance();
            db.EnsureSchema();
            // Every table is emptied but kept, so the seed script can refill it.
            foreach (var table in db.QueryDynamic("SELECT name FROM sqlite_master WHERE type = 'table'"))
                db.Exec("DELETE FROM " + table["name"]);
            db.Exec(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "database", "seed.sql")));
            return db;
        }
    }
}
