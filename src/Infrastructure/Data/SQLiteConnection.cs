/*
 * Wraps the native SQLite library through NativeMethods in one process-wide connection that every
 * repository reaches through GetInstance. Prepare compiles a statement and binds named parameters
 * using Bind's type mapping; QueryDynamic then steps the rows into dictionaries through
 * ColumnValue, and Query<T> copies those dictionaries onto model properties. Execute, Insert and
 * Update reuse QueryDynamic. Exec walks a script of many statements one at a time, and
 * InTransaction brackets work with BEGIN and COMMIT or ROLLBACK. Text crosses the native boundary
 * as NUL-terminated UTF-8 through Utf8 and FromUtf8.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace AlriLia.Infrastructure.Data
{
    /// <summary>
    /// The one connection of the process to data/alrilia.db, on NativeMethods (sqlite3.dll).
    /// </summary>
    public class SQLiteConnection
    {
        /// <summary>
        /// sqlite3_step gives SQLITE_ROW for each row and SQLITE_DONE at the end; any other code is
        /// treated as an error.
        /// </summary>
        private const int SQLITE_OK = 0;
        private const int SQLITE_ROW = 100;
        private const int SQLITE_DONE = 101;
        /// <summary>
        /// Type codes returned by sqlite3_column_type; ColumnValue reads every other code as text.
        /// </summary>
        private const int SQLITE_INTEGER = 1;
        private const int SQLITE_FLOAT = 2;
        private const int SQLITE_NULL = 5;
        /// <summary>
        /// A destructor of -1 tells SQLite to copy bound text at once, so the managed byte array in
        /// Bind need not outlive the call.
        /// </summary>
        private static readonly IntPtr SQLITE_TRANSIENT = new IntPtr(-1);

        /// <summary>
        /// Created on the first GetInstance call and then kept for the life of the process.
        /// </summary>
        private static SQLiteConnection _instance;
        /// <summary>
        /// Native sqlite3 handle set by sqlite3_open; every statement and error message goes
        /// through it.
        /// </summary>
        private readonly IntPtr _db;

        private static string DatabasePath
        {
            // Resolved under the executable's base directory, so the database sits beside the
            // program wherever the working directory is.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "alrilia.db"); }
        }

        private SQLiteConnection()
        {
            // sqlite3_open creates a missing database file but not its folder, so the data folder
            // is made first; CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
            // When the open fails, the message is read from the handle that sqlite3_open still
            // returns.
            if (NativeMethods.sqlite3_open(Utf8(DatabasePath), out _db) != SQLITE_OK)
                throw new InvalidOperationException(ErrorMessage());
            // Waits up to 5000 ms for another connection's lock to clear before a statement fails
            // as busy.
            NativeMethods.sqlite3_busy_timeout(_db, 5000);
        }

        public static SQLiteConnection GetInstance()
        {
            if (_instance == null)
                _instance = new SQLiteConnection();
            return _instance;
        }

        public static string DefaultBackupDirectory()
        {
            // Backups folder beside the executable; this method only builds the path and does not
            // create the folder.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backups");
        }

        /// <summary>Copies the database file to dest; the file stays open here, so it is read with sharing.</summary>
        public static void BackupFileTo(string dest)
        {
            // FileShare.ReadWrite lets the copy open the file while this process's own connection
            // holds it. File.Create overwrites an existing dest.
            using (var source = new FileStream(DatabasePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var target = File.Create(dest))
                source.CopyTo(target);
        }

        public void EnsureSchema()
        {
            // Every table uses CREATE TABLE IF NOT EXISTS, so calling this on each start adds
            // missing tables and leaves existing tables and their data unchanged, even when a
            // definition here differs. It runs through Exec because Prepare compiles only the
            // first statement of a script.
            Exec(@"
CREATE TABLE IF NOT EXISTS users (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    username TEXT NOT NULL UNIQUE,
    password_hash TEXT NOT NULL,
    full_name TEXT,
    role TEXT NOT NULL DEFAULT 'cashier',
    branch_id INTEGER,
    is_active INTEGER NOT NULL DEFAULT 1,
    created_at TEXT NOT NULL DEFAULT CURRENT_TIMESTAMP,
    last_login TEXT);
CREATE TABLE IF NOT EXISTS warehouses (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    name TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS items (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    name_ar TEXT NOT NULL,
    barcode TEXT,
    sell_price REAL NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS batches (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    item_id INTEGER NOT NULL REFERENCES items(id),
    warehouse_id INTEGER NOT NULL REFERENCES warehouses(id),
    batch_number TEXT,
    expiry_date TEXT NOT NULL,
    quantity INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS customers (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    name TEXT NOT NULL,
    phone TEXT,
    address TEXT);
CREATE TABLE IF NOT EXISTS sales_invoices (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    invoice_number TEXT NOT NULL UNIQUE,
    customer_id INTEGER REFERENCES customers(id),
    user_id INTEGER NOT NULL REFERENCES users(id),
    warehouse_id INTEGER NOT NULL REFERENCES warehouses(id),
    invoice_date TEXT NOT NULL,
    subtotal REAL NOT NULL,
    discount_percent REAL NOT NULL DEFAULT 0,
    discount_amount REAL NOT NULL DEFAULT 0,
    tax_percent REAL NOT NULL DEFAULT 0,
    tax_amount REAL NOT NULL DEFAULT 0,
    total REAL NOT NULL,
    paid_amount REAL NOT NULL DEFAULT 0,
    remaining REAL NOT NULL DEFAULT 0,
    payment_method TEXT,
    status TEXT,
    notes TEXT);
CREATE TABLE IF NOT EXISTS sales_items (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    invoice_id INTEGER NOT NULL REFERENCES sales_invoices(id),
    item_id INTEGER NOT NULL REFERENCES items(id),
    quantity INTEGER NOT NULL,
    unit_price REAL NOT NULL,
    total REAL NOT NULL);
CREATE TABLE IF NOT EXISTS suppliers (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    name TEXT NOT NULL,
    phone TEXT,
    address TEXT,
    email TEXT,
    tax_number TEXT,
    notes TEXT,
    is_active INTEGER NOT NULL DEFAULT 1);
CREATE TABLE IF NOT EXISTS purchase_invoices (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    invoice_number TEXT NOT NULL,
    supplier_id INTEGER REFERENCES suppliers(id),
    invoice_date TEXT NOT NULL,
    total REAL NOT NULL DEFAULT 0,
    paid_amount REAL NOT NULL DEFAULT 0,
    remaining REAL NOT NULL DEFAULT 0,
    status TEXT);
CREATE TABLE IF NOT EXISTS cashboxes (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    name TEXT NOT NULL,
    type TEXT,
    current_balance REAL NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cash_transactions (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    cashbox_id INTEGER NOT NULL REFERENCES cashboxes(id),
    type TEXT NOT NULL,
    amount REAL NOT NULL,
    description TEXT,
    transaction_date TEXT NOT NULL);");
        }

        /// <summary>Rows mapped onto T: column password_hash fills property PasswordHash.</summary>
        public List<T> Query<T>(string sql, Dictionary<string, object> parameters = null) where T : new()
        {
            // Property lookup ignores case, so a column name with its underscores removed finds
            // its property: item_name becomes itemname and fills ItemName.
            var properties = typeof(T).GetProperties()
                .ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
            var result = new List<T>();
            foreach (var row in QueryDynamic(sql, parameters))
            {
                var obj = new T();
                foreach (var column in row)
                {
                    System.Reflection.PropertyInfo property;
                    // NULL columns and columns with no matching property are skipped, so the
                    // property keeps the default that new T() gave it.
                    if (column.Value == null || !properties.TryGetValue(column.Key.Replace("_", ""), out property))
                        continue;
                    // Nullable properties such as int? are converted to their underlying type.
                    // Long column values narrow to int through Convert, which throws
                    // OverflowException when a value is out of range, and text such as expiry_date
                    // is parsed to DateTime with the invariant culture.
                    var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    property.SetValue(obj, Convert.ChangeType(column.Value, type, CultureInfo.InvariantCulture));
                }
                result.Add(obj);
            }
            return result;
        }

        /// <summary>Rows keyed by column name: long, double, string or null.</summary>
        public List<Dictionary<string, object>> QueryDynamic(string sql, Dictionary<string, object> parameters = null)
        {
            var rows = new List<Dictionary<string, object>>();
            // Prepared before the try, so a prepare failure leaves no statement for finally to
            // finalize.
            IntPtr stmt = Prepare(Utf8(sql), parameters);
            try
            {
                // The column count is known from the compiled statement, before the first step.
                int columns = NativeMethods.sqlite3_column_count(stmt);
                int rc;
                while ((rc = NativeMethods.sqlite3_step(stmt)) == SQLITE_ROW)
                {
                    var row = new Dictionary<string, object>();
                    for (int i = 0; i < columns; i++)
                        row[FromUtf8(NativeMethods.sqlite3_column_name(stmt, i))] = ColumnValue(stmt, i);
                    rows.Add(row);
                }
                // The loop ends on DONE or on an error code. The error text is read here, before
                // finally finalizes the statement.
                if (rc != SQLITE_DONE)
                    throw new InvalidOperationException(ErrorMessage());
            }
            finally
            {
                // Finalizing in finally releases the statement even when a step fails or reading a
                // row throws.
                NativeMethods.sqlite3_finalize(stmt);
            }
            return rows;
        }

        /// <summary>Runs one statement with parameters; gives the number of rows it changed.</summary>
        public int Execute(string sql, Dictionary<string, object> parameters = null)
        {
            // Steps the statement to completion through QueryDynamic and discards any rows.
            QueryDynamic(sql, parameters);
            // sqlite3_changes counts the rows changed by the latest INSERT, UPDATE or DELETE on
            // this connection, which is the statement just run when it was one of these.
            return NativeMethods.sqlite3_changes(_db);
        }

        /// <summary>Runs a script of many statements, such as seed.sql.</summary>
        public void Exec(string sql)
        {
            // Utf8 appends a NUL, and prepare with a length of -1 reads up to it.
            byte[] rest = Utf8(sql);
            while (true)
            {
                // sqlite3_prepare_v2 writes the address just past the compiled statement into this
                // buffer, which is one pointer wide.
                var tail = new byte[IntPtr.Size];
                IntPtr stmt;
                long consumed;
                // The array is pinned so its address stays fixed while native code reads it and
                // while the tail address is turned into a byte offset from its start.
                var pinned = GCHandle.Alloc(rest, GCHandleType.Pinned);
                try
                {
                    if (NativeMethods.sqlite3_prepare_v2(_db, rest, -1, out stmt, tail) != SQLITE_OK)
                        throw new InvalidOperationException(ErrorMessage());
                    // The pointer is read as 8 or 4 bytes to match the process's pointer size.
                    long tailAddress = IntPtr.Size == 8 ? BitConverter.ToInt64(tail, 0) : BitConverter.ToInt32(tail, 0);
                    // Example: for "BEGIN" the bytes are BEGIN plus NUL, six in all; the tail
                    // points at the NUL, so consumed is 5.
                    consumed = tailAddress - pinned.AddrOfPinnedObject().ToInt64();
                }
                finally
                {
                    pinned.Free();
                }
                // A null statement means only whitespace, comments or the final NUL remained, such
                // as the single NUL left after BEGIN, so the script is done.
                if (stmt == IntPtr.Zero)
                    return;
                try
                {
                    int rc;
                    // Any rows a script statement returns are stepped past and dropped.
                    while ((rc = NativeMethods.sqlite3_step(stmt)) == SQLITE_ROW) { }
                    if (rc != SQLITE_DONE)
                        throw new InvalidOperationException(ErrorMessage());
                }
                finally
                {
                    NativeMethods.sqlite3_finalize(stmt);
                }
                // The bytes not yet consumed, ending with the NUL, become the next text to
                // prepare.
                var next = new byte[rest.Length - consumed];
                Array.Copy(rest, consumed, next, 0, next.Length);
                rest = next;
            }
        }

        /// <summary>Inserts one row; gives its new id.</summary>
        public long Insert(string table, Dictionary<string, object> values)
        {
            // The dictionary keys become the column names, and each value binds to the parameter
            // named after its key with a colon: ["name"] gives INSERT INTO customers (name, …)
            // VALUES (:name, …).
            string sql = "INSERT INTO " + table + " (" + string.Join(", ", values.Keys) + ") VALUES (" +
                string.Join(", ", values.Keys.Select(k => ":" + k)) + ")";
            Execute(sql, values);
            // Row id of the latest successful insert on this connection, which here is the row
            // just added.
            return NativeMethods.sqlite3_last_insert_rowid(_db);
        }

        public int Update(string table, Dictionary<string, object> values, string where, Dictionary<string, object> whereParams)
        {
            // Each value's key serves as both the column and its parameter name; the where text
            // names its own parameters, such as id = :id.
            string sql = "UPDATE " + table + " SET " + string.Join(", ", values.Keys.Select(k => k + " = :" + k)) + " WHERE " + where;
            // Merged so one Prepare binds both sets; a where parameter with the same key as a
            // value overwrites it.
            var parameters = new Dictionary<string, object>(values);
            foreach (var p in whereParams)
                parameters[p.Key] = p.Value;
            return Execute(sql, parameters);
        }

        /// <summary>Runs the work in one transaction: all of it is saved, or none when it throws.</summary>
        public void InTransaction(Action work)
        {
            // BEGIN, COMMIT and ROLLBACK run on the shared connection, so anything any repository
            // does during work joins this transaction. A work that calls InTransaction again fails
            // at the inner BEGIN, because SQLite does not nest BEGIN.
            Exec("BEGIN");
            try
            {
                work();
                // A failing COMMIT also lands in the catch and is rolled back.
                Exec("COMMIT");
            }
            catch
            {
                Exec("ROLLBACK");
                // throw; rethrows the original exception with its stack trace once the rollback
                // has run.
                throw;
            }
        }

        private IntPtr Prepare(byte[] sql, Dictionary<string, object> parameters)
        {
            IntPtr stmt;
            // Passing null for the tail compiles only the first statement in sql; Exec handles
            // scripts.
            if (NativeMethods.sqlite3_prepare_v2(_db, sql, -1, out stmt, null) != SQLITE_OK)
                throw new InvalidOperationException(ErrorMessage());
            if (parameters == null)
                return stmt;
            foreach (var p in parameters)
            {
                // Keys may be written with or without the leading colon: "id" and ":id" both bind
                // :id.
                string name = p.Key.StartsWith(":") ? p.Key : ":" + p.Key;
                int index = NativeMethods.sqlite3_bind_parameter_index(stmt, Utf8(name));
                // An index of 0 means the statement has no such parameter, so extra dictionary
                // entries are ignored, and any parameter left unbound reads as NULL. A name used
                // twice in the SQL has one index and binds once.
                if (index > 0)
                    Bind(stmt, index, p.Value);
            }
            return stmt;
        }

        private static void Bind(IntPtr stmt, int index, object value)
        {
            // null binds NULL; int and bool bind as 32-bit integers, with true as 1; long binds as
            // 64-bit; double, float and decimal bind as double; everything else binds as UTF-8
            // text.
            if (value == null)
                NativeMethods.sqlite3_bind_null(stmt, index);
            else if (value is int || value is bool)
                NativeMethods.sqlite3_bind_int(stmt, index, Convert.ToInt32(value));
            else if (value is long)
                NativeMethods.sqlite3_bind_int64(stmt, index, (long)value);
            else if (value is double || value is float || value is decimal)
                NativeMethods.sqlite3_bind_double(stmt, index, Convert.ToDouble(value));
            else
            {
                // A DateTime becomes yyyy-MM-dd HH:mm:ss text, which SQLite's date() can read;
                // other values go through Convert.ToString with the invariant culture.
                string text = value is DateTime
                    ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                // The length is passed explicitly, so this text needs no NUL terminator.
                NativeMethods.sqlite3_bind_text(stmt, index, bytes, bytes.Length, SQLITE_TRANSIENT);
            }
        }

        private static object ColumnValue(IntPtr stmt, int i)
        {
            // The type is that of the value in the current row, since an SQLite column can hold a
            // different type in each row.
            switch (NativeMethods.sqlite3_column_type(stmt, i))
            {
                case SQLITE_NULL: return null;
                case SQLITE_INTEGER: return NativeMethods.sqlite3_column_int64(stmt, i);
                case SQLITE_FLOAT: return NativeMethods.sqlite3_column_double(stmt, i);
                // TEXT and any other type are read through sqlite3_column_text.
                default: return FromUtf8(NativeMethods.sqlite3_column_text(stmt, i));
            }
        }

        private string ErrorMessage()
        {
            // Latest error text recorded on the connection handle.
            return FromUtf8(NativeMethods.sqlite3_errmsg(_db));
        }

        private static byte[] Utf8(string text)
        {
            // The added NUL ends the string for native calls that take a length of -1 or a plain C
            // string.
            return Encoding.UTF8.GetBytes(text + "\0");
        }

        private static string FromUtf8(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
                return null;
            int length = 0;
            // Counts the bytes up to the NUL terminator, then decodes them as UTF-8; a null
            // pointer gives null.
            while (Marshal.ReadByte(ptr, length) != 0)
                length++;
            var bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
