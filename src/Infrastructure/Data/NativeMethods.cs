/*
 * Declares the native SQLite C functions that the data layer calls through P/Invoke, all loaded
 * from sqlite3.dll with the cdecl calling convention. Text goes in as byte arrays, so callers must
 * encode strings themselves, as UTF-8 with a trailing zero byte wherever SQLite reads up to a
 * terminator. Text comes back as raw pointers that callers must marshal. The usual order is open,
 * prepare, bind, step until no more rows, read columns, finalize, then close. sqlite3_errmsg,
 * sqlite3_changes and sqlite3_last_insert_rowid report on the most recent call made on the same
 * connection handle.
 */
using System;
using System.Runtime.InteropServices;

namespace AlriLia.Infrastructure.Data
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Every import resolves this file name on its first call, so the library must be somewhere
        /// the process loader searches.
        /// </summary>
        private const string Dll = "sqlite3.dll";

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_open(byte[] filename, out IntPtr db);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_close(IntPtr db);

        /// <summary>
        /// A negative numBytes makes SQLite read the SQL up to its zero terminator; every statement
        /// handle returned here must later be passed to sqlite3_finalize.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_prepare_v2(IntPtr db, byte[] sql, int numBytes, out IntPtr stmt, byte[] tail);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_step(IntPtr stmt);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_column_count(IntPtr stmt);

        /// <summary>
        /// The returned pointer belongs to SQLite and stays valid only until the statement is
        /// stepped again or finalized, so copy the name out before then.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr sqlite3_column_name(IntPtr stmt, int index);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_column_type(IntPtr stmt, int index);

        /// <summary>
        /// Same lifetime as the column name: the text must be copied out before the next step or
        /// finalize.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr sqlite3_column_text(IntPtr stmt, int index);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern long sqlite3_column_int64(IntPtr stmt, int index);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern double sqlite3_column_double(IntPtr stmt, int index);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_finalize(IntPtr stmt);

        /// <summary>
        /// Returns 0 when no parameter has the given name; the bind functions below take 1-based
        /// indices, unlike the 0-based column functions.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_bind_parameter_index(IntPtr stmt, byte[] name);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_bind_null(IntPtr stmt, int index);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_bind_int(IntPtr stmt, int index, int value);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_bind_int64(IntPtr stmt, int index, long value);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_bind_double(IntPtr stmt, int index, double value);

        /// <summary>
        /// The destructor argument tells SQLite how to treat the buffer: SQLITE_TRANSIENT (-1)
        /// makes it take its own copy, while SQLITE_STATIC (0) requires the array to stay alive and
        /// unmoved until the statement is finished.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int sqlite3_bind_text(IntPtr stmt, int index, byte[] value, int nByte, IntPtr destructor);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr sqlite3_errmsg(IntPtr db);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern long sqlite3_last_insert_rowid(IntPtr db);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_changes(IntPtr db);

        /// <summary>
        /// Calls that meet a locked database retry for up to ms milliseconds before returning
        /// SQLITE_BUSY.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_busy_timeout(IntPtr db, int ms);
    }
}
