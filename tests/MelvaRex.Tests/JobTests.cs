/*
 * End-to-end checks of logins, sales, stock, suppliers, purchases, cash and backup against the
 * real database. xUnit builds a new class instance for each test, so TestDatabase.Fresh wipes and
 * reseeds _db before every test. The tests write rows directly through _db with Values and
 * AddItemWithBatches and read them back through the repositories, so both must reach the same
 * database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlriLia.Domain.Models;
using AlriLia.Infrastructure.Data;
using Xunit;

namespace AlriLia.Tests
{
    public class JobTests
    {
        private readonly SQLiteConnection _db = TestDatabase.Fresh();

        /// <summary>
        /// Builds a column or parameter map from alternating name/value arguments, so Values(":id",
        /// 5) gives { ":id": 5 }; an odd count throws on the missing value, and a repeated name
        /// keeps the last value.
        /// </summary>
        private static Dictionary<string, object> Values(params object[] pairs)
        {
            var values = new Dictionary<string, object>();
            for (int i = 0; i < pairs.Length; i += 2)
                values[(string)pairs[i]] = pairs[i + 1];
            return values;
        }

        [Fact]
        public void StartSeedsFourLegacyAccountsThatTheMigrationTurnsIntoWorkingLogins()
        {
            // EnsureSchema already ran in Fresh, so this second call must leave the seeded rows
            // alone; the single warehouse and cashbox asserted at the end depend on that.
            _db.EnsureSchema();
            var users = new UserRepository().GetAll();
            Assert.Equal(new[] { "admin", "pharmacist", "cashier", "accountant" }, users.Select(u => u.Role));
            Assert.All(users, u => Assert.True(PasswordHelper.IsLegacyHash(u.PasswordHash)));
            // By the role order just asserted, users[1] is the pharmacist, so its legacy hash
            // accepts that account's password and rejects another account's.
            Assert.True(PasswordHelper.VerifyPassword("pharmacist123", users[1].PasswordHash));
            Assert.False(PasswordHelper.VerifyPassword("admin123", users[1].PasswordHash));

            string hash = PasswordHelper.HashPassword("pharmacist123");
            Assert.False(PasswordHelper.IsLegacyHash(hash));
            // Swaps in a PBKDF2 hash the way a migration would, then checks that the repository
            // still verifies the password through the new format.
            _db.Update("users", Values("password_hash", hash), "id = :id", Values(":id", users[1].Id));
            var repo = new UserRepository();
            Assert.True(repo.VerifyPassword(repo.GetByUsername("pharmacist"), "pharmacist123"));
            Assert.Single(new WarehouseRepository().GetAll());
            Assert.Single(new CashboxRepository().GetAll());
        }

        [Fact]
        public void LoginChecksThePasswordStampsTheTimeAndIsRememberedByName()
        {
            var repo = new UserRepository();
            repo.Create("sara", "s3cret", "سارة", "pharmacist", null);
            var user = repo.GetByUsername("sara");
            Assert.Null(repo.GetByUsername("nobody"));
            Assert.False(repo.VerifyPassword(user, "wrong"));
            Assert.True(repo.VerifyPassword(user, "s3cret"));

            // LastLogin is stamped with local time, so the check below allows one minute on either
            // side of now.
            repo.UpdateLastLogin(user.Id);
            Properties.Settings.Default.SavedUsername = user.Username;
            var remembered = repo.GetByUsername(Properties.Settings.Default.SavedUsername);
            Assert.Equal("سارة", remembered.FullName);
            Assert.True(remembered.IsActive);
            Assert.InRange(remembered.LastLogin.Value, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void UsersAreCreatedOnceAndChangeTheirPasswordOnlyWithTheCurrentOne()
        {
            var repo = new UserRepository();
            repo.Create("omar", "first", "عمر", "cashier", null);
            // A second account with the same username must fail without adding a row; any
            // exception type is accepted.
            Assert.ThrowsAny<Exception>(() => repo.Create("omar", "other", "آخر", "admin", null));
            Assert.Single(repo.GetAll(), u => u.Username == "omar");

            int id = repo.GetByUsername("omar").Id;
            // A wrong current password throws with this exact message and must not change the
            // stored hash.
            var wrong = Assert.Throws<InvalidOperationException>(() => repo.ChangePassword(id, "nope", "second"));
            Assert.Equal("كلمة المرور الحالية غير صحيحة", wrong.Message);
            Assert.True(repo.VerifyPassword(repo.GetByUsername("omar"), "first"));

            repo.ChangePassword(id, "first", "second");
            Assert.True(repo.VerifyPassword(repo.GetByUsername("omar"), "second"));
            Assert.False(repo.VerifyPassword(repo.GetByUsername("omar"), "first"));
        }

        /// <summary>
        /// Inserts an item priced at 12.5 and one batch in warehouse 1 for each expiry/quantity
        /// pair. Batch numbers use the pair index i, so three pairs give B0, B2 and B4. Returns the
        /// new item id.
        /// </summary>
        private long AddItemWithBatches(string name, string barcode, params object[] expiryAndQuantity)
        {
            long itemId = _db.Insert("items", Values("name_ar", name, "barcode", barcode, "sell_price", 12.5));
            for (int i = 0; i < expiryAndQuantity.Length; i += 2)
                _db.Insert("batches", Values("item_id", itemId, "warehouse_id", 1, "batch_number", "B" + i,
                    "expiry_date", expiryAndQuantity[i], "quantity", expiryAndQuantity[i + 1]));
            return itemId;
        }

        /// <summary>
        /// Numbers the invoice when it is built and sets subtotal, total and paid amount to the
        /// same value, giving a fully paid cash sale.
        /// </summary>
        private static SalesInvoice Invoice(double total)
        {
            return new SalesInvoice { InvoiceNumber = new SalesRepository().GenerateInvoiceNumber(), InvoiceDate = DateTime.Now,
                Subtotal = total, TaxPercent = 14, Total = total, PaidAmount = total, PaymentMethod = "cash", Status = "completed" };
        }

        [Fact]
        public void SaleFindsItemsAndTakesStockEarliestExpiryFirst()
        {
            // The first item gets stock 5 in the later-expiring batch and 3 in the earlier one, 8
            // in total; the second item has no batches.
            AddItemWithBatches("باراسيتامول", "622100", "2027-06-01", 5, "2027-01-01", 3);
            AddItemWithBatches("بانادول", "622200");
            var items = new ItemRepository();
            Assert.Equal(2, items.Search("با", 20).Count);
            Assert.Single(items.Search("با", 1));
            var item = Assert.Single(items.Search("622100", 20));
            Assert.Equal(8, item.TotalStock);

            var sales = new SalesRepository();
            var invoice = Invoice(50);
            var cart = new List<SalesItem> { new SalesItem { ItemId = item.Id, ItemName = item.NameAr, UnitPrice = 12.5, Quantity = 4, Total = 50 } };
            // Selling 4 drains the earlier batch from 3 to 0 and takes the remaining 1 from the
            // batch of 5, which leaves 4.
            long id = sales.Create(invoice, cart, 1, 1);

            Assert.Equal("INV-000001", invoice.InvoiceNumber);
            Assert.Equal("INV-000002", sales.GenerateInvoiceNumber());
            var saved = _db.QueryDynamic("SELECT user_id, warehouse_id, total FROM sales_invoices WHERE id = :id", Values(":id", id)).Single();
            // SQLite returns integers as long and reals as double, which is why the expected
            // values are 1L and 50.0.
            Assert.Equal(new object[] { 1L, 1L, 50.0 }, saved.Values);
            // Ordered by expiry, the earlier batch is empty and the later one is left at 4.
            Assert.Equal(new object[] { 0L, 4L }, _db.QueryDynamic("SELECT quantity FROM batches ORDER BY expiry_date").Select(r => r["quantity"]));
            Assert.Equal(4, items.Search("622100", 20)[0].TotalStock);
        }

        [Fact]
        public void SaleOfMoreThanTheWarehouseHoldsFailsAndSavesNothing()
        {
            // The first cart line can be covered, but the second asks for 3 of 2, so the whole
            // sale must roll back.
            long plenty = AddItemWithBatches("أموكسيسيلين", "1", "2027-01-01", 10);
            long scarce = AddItemWithBatches("إيبوبروفين", "2", "2027-01-01", 2);
            var cart = new List<SalesItem>
            {
                new SalesItem { ItemId = (int)plenty, ItemName = "أموكسيسيلين", Quantity = 1 },
                new SalesItem { ItemId = (int)scarce, ItemName = "إيبوبروفين", Quantity = 3 }
            };

            var error = Assert.Throws<InvalidOperationException>(() => new SalesRepository().Create(Invoice(10), cart, 1, 1));
            Assert.Contains("إيبوبروفين", error.Message);
            Assert.Empty(_db.QueryDynamic("SELECT * FROM sales_invoices"));
            Assert.Empty(_db.QueryDynamic("SELECT * FROM sales_items"));
            // Both batches keep 10 and 2, so no stock was taken, not even for the line that fit.
            Assert.Equal(new object[] { 10L, 2L }, _db.QueryDynamic("SELECT quantity FROM batches ORDER BY id").Select(r => r["quantity"]));
        }

        [Fact]
        public void SuppliersAreAddedAndListed()
        {
            var repo = new SupplierRepository();
            repo.Create(new Supplier { Name = "شركة النيل للأدوية", Phone = "0225", TaxNumber = "123-456", IsActive = true });
            var supplier = Assert.Single(repo.GetAll());
            Assert.Equal("شركة النيل للأدوية", supplier.Name);
            Assert.Equal("123-456", supplier.TaxNumber);
            Assert.True(supplier.IsActive);
        }

        [Fact]
        public void PurchasesAreListedWithTheirSupplierName()
        {
            long supplierId = new SupplierRepository().Create(new Supplier { Name = "فاركو" });
            // The purchase row stores only supplier_id; the listed SupplierName has to come from
            // the supplier that id points to.
            _db.Insert("purchase_invoices", Values("invoice_number", "P-1", "supplier_id", supplierId,
                "invoice_date", new DateTime(2026, 12, 1), "total", 300.0, "paid_amount", 100.0, "remaining", 200.0, "status", "partial"));
            var purchase = Assert.Single(new PurchaseRepository().GetAll());
            Assert.Equal("فاركو", purchase.SupplierName);
            Assert.Equal(200.0, purchase.Remaining);
            Assert.Equal(new DateTime(2026, 12, 1), purchase.InvoiceDate);
        }

        [Fact]
        public void AccountsShowTheCashboxAndItsNewestMovementsFirst()
        {
            var repo = new CashboxRepository();
            var cashbox = Assert.Single(repo.GetAll());
            for (int day = 1; day <= 3; day++)
                _db.Insert("cash_transactions", Values("cashbox_id", cashbox.Id, "type", "in", "amount", day * 10.0,
                    "description", "يوم " + day, "transaction_date", new DateTime(2026, 12, day)));

            // The second argument caps the count, so only the two latest days come back, newest
            // first by transaction date, and the latest carries 30.
            var movements = repo.GetTransactions(cashbox.Id, 2);
            Assert.Equal(new[] { "يوم 3", "يوم 2" }, movements.Select(m => m.Description));
            Assert.Equal(30.0, movements[0].Amount);
            Assert.Empty(repo.GetTransactions(cashbox.Id + 1, 2));
        }

        [Fact]
        public void ItemsAreAddedAndListedWithTheirStock()
        {
            var repo = new ItemRepository();
            repo.Create(new Item { NameAr = "فيتامين سي", Barcode = "900", SellPrice = 35.75 });
            // The batch is tied to the item by barcode, and its 6 units become the item's
            // TotalStock.
            new BatchRepository().Create("900", "L1", new DateTime(2027, 3, 1), 6);
            var item = Assert.Single(repo.GetAll());
            Assert.Equal(new object[] { "فيتامين سي", "900", 35.75, 6 }, new object[] { item.NameAr, item.Barcode, item.SellPrice, item.TotalStock });
        }

        [Fact]
        public void BatchesGoByBarcodeIntoTheWarehouseThatThePointOfSaleSellsFrom()
        {
            var batches = new BatchRepository();
            long itemId = AddItemWithBatches("أسبرين", "777");
            // A batch for a known barcode is added, while an unknown barcode throws with that
            // barcode in the message.
            batches.Create("777", "A-1", new DateTime(2027, 5, 31), 20);
            var error = Assert.Throws<InvalidOperationException>(() => batches.Create("000", "A-2", new DateTime(2027, 5, 31), 5));
            Assert.Contains("000", error.Message);

            var batch = Assert.Single(batches.GetAll());
            Assert.Equal(new object[] { "أسبرين", "A-1", new DateTime(2027, 5, 31), 20 }, new object[] { batch.ItemName, batch.BatchNumber, batch.ExpiryDate, batch.Quantity });
            // WarehouseRepository returns rows as column maps with ids as long, hence
            // Convert.ToInt32; the seeded warehouse is the only one.
            var warehouse = Convert.ToInt32(new WarehouseRepository().GetAll()[0]["id"]);
            var cart = new List<SalesItem> { new SalesItem { ItemId = (int)itemId, ItemName = "أسبرين", Quantity = 20 } };
            // Selling all 20 from that warehouse must empty the new batch, which shows the batch
            // was stored where sales take their stock.
            new SalesRepository().Create(Invoice(0), cart, 1, warehouse);
            Assert.Equal(0, batches.GetAll()[0].Quantity);
        }

        [Fact]
        public void CustomersAreAddedAndASaleToOneIsListedUnderTheirName()
        {
            var customers = new CustomerRepository();
            customers.Create(new Customer { Name = "أحمد علي", Phone = "0100", Address = "القاهرة" });
            var customer = Assert.Single(customers.GetAll());
            Assert.Equal("القاهرة", customer.Address);

            var sales = new SalesRepository();
            var toCustomer = Invoice(10);
            toCustomer.CustomerId = customer.Id;
            // An empty cart is accepted, so these invoices test only the customer link.
            sales.Create(toCustomer, new List<SalesItem>(), 1, 1);
            sales.Create(Invoice(20), new List<SalesItem>(), 1, 1);

            var listed = sales.GetAll();
            // Invoices are listed newest first, so the customer's invoice, saved first, comes last
            // with its name filled in, while the other sale has a null name and id.
            Assert.Equal(new[] { "INV-000002", "INV-000001" }, listed.Select(i => i.InvoiceNumber));
            Assert.Equal(new[] { null, "أحمد علي" }, listed.Select(i => i.CustomerName));
            Assert.Equal(new int?[] { null, customer.Id }, listed.Select(i => i.CustomerId));
        }

        [Fact]
        public void DashboardCountsTodaysInvoicesAndTheBatchesExpiringWithinThirtyDays()
        {
            var sales = new SalesRepository();
            sales.Create(Invoice(114), new List<SalesItem>(), 1, 1);
            var yesterday = Invoice(500);
            yesterday.InvoiceDate = DateTime.Today.AddDays(-1);
            sales.Create(yesterday, new List<SalesItem>(), 1, 1);
            string Day(int offset) => DateTime.Today.AddDays(offset).ToString("yyyy-MM-dd");
            // Quantities 1 to 4 expire today, in 30 days, in 31 days and yesterday.
            AddItemWithBatches("شراب كحة", "55", Day(0), 1, Day(30), 2, Day(31), 3, Day(-1), 4);

            var today = sales.GetForDay(DateTime.Today);
            Assert.Equal(114.0, Assert.Single(today).Total);
            // Only 1 and 2 come back: the window includes today and day 30 but not day 31, and not
            // a batch that has already expired.
            Assert.Equal(new[] { 1, 2 }, new BatchRepository().GetExpiringWithin(30).Select(b => b.Quantity));
        }

        [Fact]
        public void BackupOpensWithTheSameRows()
        {
            string dest = Path.Combine(SQLiteConnection.DefaultBackupDirectory(), "test-backup.db");
            Directory.CreateDirectory(SQLiteConnection.DefaultBackupDirectory());
            // Writes a copy of the database file into the backup directory, which the line above
            // creates first.
            SQLiteConnection.BackupFileTo(dest);

            // Attaching the copy to the open connection lets a single query compare users row by
            // row, hashes included.
            _db.Execute("ATTACH DATABASE :path AS backup", Values(":path", dest));
            try
            {
                Assert.Equal(
                    _db.QueryDynamic("SELECT username, password_hash FROM users ORDER BY id").Select(r => string.Join("|", r.Values)),
                    _db.QueryDynamic("SELECT username, password_hash FROM backup.users ORDER BY id").Select(r => string.Join("|", r.Values)));
            }
            finally
            {
                // Detached in finally because later tests share this connection, and a leftover
                // attachment named backup would stay on it.
                _db.Execute("DETACH DATABASE backup");
            }
        }
    }
}
