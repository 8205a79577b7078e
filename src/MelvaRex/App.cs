/*
 * Starts the WPF application: unhandled exceptions are logged to error.log beside the executable,
 * then the shared SQLite instance is opened, the schema ensured, an empty users table seeded and
 * legacy password hashes upgraded before the main window appears. Seeding and migration catch and
 * log their own failures, so only opening the database or building the schema can stop startup
 * here.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using AlriLia.Infrastructure.Data;

namespace AlriLia
{
    public partial class App : Application
    {
        /// <summary>
        /// Appends a timestamped, labelled block with the full exception text; any failure while
        /// writing is swallowed so that a call from inside an exception handler never throws a
        /// second exception.
        /// </summary>
        private static void ReportError(string label, Exception ex)
        {
            try
            {
                System.IO.File.AppendAllText(
                    System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "error.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + label + "]" + Environment.NewLine + ex + Environment.NewLine + "--------------------------------" + Environment.NewLine);
            }
            catch { }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Attached before any database work so failures during startup are logged too; marking
            // dispatcher exceptions as handled keeps the UI running instead of ending the process.
            AppDomain.CurrentDomain.UnhandledException += (s, ev) => ReportError("UNHANDLED", (Exception)ev.ExceptionObject);
            DispatcherUnhandledException += (s, ev) => { ReportError("UI UNHANDLED", ev.Exception); ev.Handled = true; };

            try
            {
                // Order matters: seeding and migration both query the users table, so the schema
                // comes first, and migration follows the seed so that seeded accounts are checked
                // as well.
                var db = SQLiteConnection.GetInstance();
                db.EnsureSchema();
                SeedDataIfEmpty();
                MigrateLegacyPasswords();
            }
            catch (Exception ex)
            {
                ReportError("STARTUP", ex);
                MessageBox.Show("تعذر فتح قاعدة البيانات:" + Environment.NewLine + ex.Message,
                    "MelvaRex", MessageBoxButton.OK, MessageBoxImage.Error);
                // Returning here keeps the main window from being created without a usable
                // database.
                Shutdown();
                return;
            }

            // Constructing MainWindow runs the login dialog, so Show is reached only after that
            // dialog has closed.
            var main = new MainWindow();
            main.Show();
        }

        /// <summary>
        /// Aktualisierung: Konten, die noch einen alten Hash haben, werden auf den aktuellen Hash umgestellt,
        /// wenn der alte Hash zu dem aus dem Benutzernamen bzw. der Rolle abgeleiteten Passwort passt.
        /// </summary>
        private void MigrateLegacyPasswords()
        {
            try
            {
                var db = SQLiteConnection.GetInstance();
                var all = db.Query<AlriLia.Domain.Models.User>("SELECT id, username, password_hash, role FROM users");
                foreach (var u in all)
                {
                    // A row is rehashed only if its hash is legacy and also matches the fixed
                    // password PasswordFor derives for it; an exception stops the remaining rows
                    // and is logged.
                    if (!PasswordHelper.IsLegacyHash(u.PasswordHash)) continue;
                    string secret = PasswordFor(u.Username, u.Role);
                    if (!PasswordHelper.VerifyPassword(secret, u.PasswordHash)) continue;
                    db.Update("users",
                        new Dictionary<string, object> { ["password_hash"] = PasswordHelper.HashPassword(secret) },
                        "id = :id", new Dictionary<string, object> { [":id"] = u.Id });
                }
            }
            catch (Exception ex) { ReportError("MIGRATE_PASSWORDS", ex); }
        }

        /// <summary>
        /// Matches the trimmed, lower-cased username first, then the role, and falls back to the
        /// admin password when neither is a known name.
        /// </summary>
        private static string PasswordFor(string username, string role)
        {
            string uname = (username ?? "").Trim().ToLowerInvariant();
            if (uname == "admin") return "admin123";
            if (uname == "pharmacist") return "pharmacist123";
            if (uname == "cashier") return "cashier123";
            if (uname == "accountant") return "accountant123";
            string r = (role ?? "").Trim().ToLowerInvariant();
            if (r == "admin") return "admin123";
            if (r == "pharmacist") return "pharmacist123";
            if (r == "cashier") return "cashier123";
            if (r == "accountant") return "accountant123";
            return "admin123";
        }

        private void SeedDataIfEmpty()
        {
            try
            {
                var db = SQLiteConnection.GetInstance();
                var rows = db.QueryDynamic("SELECT COUNT(*) as cnt FROM users");
                // Runs only when the count query returns no row or a zero count; a missing
                // seed.sql is skipped silently and any error goes to the log.
                if (rows.Count == 0 || Convert.ToInt32(rows[0]["cnt"]) == 0)
                {
                    var seedFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database", "seed.sql");
                    if (System.IO.File.Exists(seedFile))
                    {
                        var sql = System.IO.File.ReadAllText(seedFile);
                        db.Exec(sql);
                    }
                }
            }
            catch (Exception ex) { ReportError("SEED", ex); }
        }
    }
}
