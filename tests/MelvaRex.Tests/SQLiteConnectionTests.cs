/*
 * Checks the SQLite wrapper on the same shared database the other tests use: how it maps query
 * results onto typed objects, how it runs multi-statement scripts, and how it reports SQLite
 * errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriLia.Infrastructure.Data;
using Xunit;

namespace AlriLia.Tests
{
    public class SQLiteConnectionTests
    {
        private readonly SQLiteConnection _db = TestDatabase.Fresh();

        /// <summary>
        /// Target type for Query: each property receives the column of the same name in snake_case,
        /// converted to the property's type.
        /// </summary>
        public class Row
        {
            public int SmallNumber { get; set; }
            public long BigNumber { get; set; }
            public double Price { get; set; }
            public bool IsActive { get; set; }
            public string ArabicName { get; set; }
            public DateTime CreatedAt { get; set; }
            public DateTime? LastLogin { get; set; }
            public int? BranchId { get; set; }
        }

        [Fact]
        public void QueryMapsSnakeCaseColumnsOntoPropertiesOfTheirType()
        {
            // The columns cover an integer above int range, 1 read as true, datetime text and a
            // DateTime parameter both read back as DateTime, and NULL read into a nullable int.
            var row = _db.Query<Row>(
                "SELECT 7 AS small_number, 8000000000 AS big_number, :price AS price, 1 AS is_active, :name AS arabic_name, " +
                "'2026-12-10 08:30:00' AS created_at, :when AS last_login, NULL AS branch_id",
                new Dictionary<string, object> { [":price"] = 12.5, [":name"] = "صيدلية الشفاء ✓", [":when"] = new DateTime(2026, 1, 2, 3, 4, 5) }).Single();

            Assert.Equal(7, row.SmallNumber);
            Assert.Equal(8000000000L, row.BigNumber);
            Assert.Equal(12.5, row.Price);
            Assert.True(row.IsActive);
            Assert.Equal("صيدلية الشفاء ✓", row.ArabicName);
            Assert.Equal(new DateTime(2026, 12, 10, 8, 30, 0), row.CreatedAt);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), row.LastLogin);
            Assert.Null(row.BranchId);
        }

        [Fact]
        public void ExecRunsEveryStatementOfAScript()
        {
            // The semicolons inside the comment and inside the quoted text must not split
            // statements; only the two inserts should add rows.
            _db.Exec("CREATE TABLE IF NOT EXISTS notes (text TEXT);\n-- a comment; with a semicolon\n" +
                     "INSERT INTO notes VALUES ('أ;ب');\nINSERT INTO notes VALUES ('ج');\n");
            Assert.Equal(new object[] { "أ;ب", "ج" }, _db.QueryDynamic("SELECT text FROM notes").Select(r => r["text"]));
            _db.Exec("DROP TABLE notes");
        }

        [Fact]
        public void FailingStatementsThrowSQLitesOwnMessage()
        {
            // SQLite's own error text comes through unchanged inside an InvalidOperationException.
            Assert.Equal("no such table: missing", Assert.Throws<InvalidOperationException>(() => _db.QueryDynamic("SELECT * FROM missing")).Message);
            Assert.Contains("NOT NULL constraint failed: items.name_ar",
                Assert.Throws<InvalidOperationException>(() => _db.Exec("INSERT INTO items (barcode) VALUES ('1')")).Message);
        }
    }
}
