/*
 * Reads sales invoices with their customer's name, numbers new invoices, and saves an invoice with
 * its lines while drawing their stock from batches. Create runs inside
 * SQLiteConnection.InTransaction and calls TakeFromBatches after each line's insert. A shortage on
 * any line therefore rolls back the invoice, all its lines and every batch change made so far.
 */
using System;
using System.Collections.Generic;
using AlriLia.Domain.Models;

namespace AlriLia.Infrastructure.Data
{
    public class SalesRepository
    {
        /// <summary>
        /// The LEFT JOIN keeps invoices with no customer_id; their CustomerName stays null.
        /// </summary>
        private const string SelectInvoices =
            "SELECT s.*, c.name AS customer_name FROM sales_invoices s LEFT JOIN customers c ON c.id = s.customer_id ";

        private readonly SQLiteConnection _db = SQLiteConnection.GetInstance();

        public List<SalesInvoice> GetAll()
        {
            return _db.Query<SalesInvoice>(SelectInvoices + "ORDER BY s.invoice_date DESC, s.id DESC");
        }

        /// <summary>The invoices of one day, such as today's on the dashboard.</summary>
        public List<SalesInvoice> GetForDay(DateTime day)
        {
            // date() on both sides compares the day alone, dropping the time that the bound
            // DateTime and the stored invoice_date carry.
            return _db.Query<SalesInvoice>(SelectInvoices + "WHERE date(s.invoice_date) = date(:day) ORDER BY s.id",
                new Dictionary<string, object> { [":day"] = day });
        }

        /// <summary>The next number after the highest in use: INV-000001, INV-000002, …</summary>
        public string GenerateInvoiceNumber()
        {
            // SUBSTR from position 5 skips the four characters INV-, and the result is the highest
            // number plus one, or 1 when no invoice matches. Example: a highest number of
            // INV-000041 gives 42.
            var rows = _db.QueryDynamic(
                "SELECT COALESCE(MAX(CAST(SUBSTR(invoice_number, 5) AS INTEGER)), 0) + 1 AS next FROM sales_invoices WHERE invoice_number LIKE 'INV-%'");
            // D6 pads to six digits, so 42 becomes INV-000042; past 999999 the number grows
            // longer.
            return "INV-" + Convert.ToInt64(rows[0]["next"]).ToString("D6");
        }

        /// <summary>
        /// Saves the invoice and its lines, and takes each line's quantity out of the warehouse's batches,
        /// earliest expiry first, in one transaction. Gives the invoice's id.
        /// </summary>
        public long Create(SalesInvoice invoice, List<SalesItem> items, int userId, int warehouseId)
        {
            // Assigned inside the lambda so the id can be returned after the transaction commits.
            long invoiceId = 0;
            _db.InTransaction(() =>
            {
                // The invoice row goes in first because each line needs its id. InvoiceDate binds
                // as yyyy-MM-dd HH:mm:ss text, and a null CustomerId binds as NULL.
                invoiceId = _db.Insert("sales_invoices", new Dictionary<string, object>
                {
                    ["invoice_number"] = invoice.InvoiceNumber,
                    ["customer_id"] = invoice.CustomerId,
                    ["user_id"] = userId,
                    ["warehouse_id"] = warehouseId,
                    ["invoice_date"] = invoice.InvoiceDate,
                    ["subtotal"] = invoice.Subtotal,
                    ["discount_percent"] = invoice.DiscountPercent,
                    ["discount_amount"] = invoice.DiscountAmount,
                    ["tax_percent"] = invoice.TaxPercent,
                    ["tax_amount"] = invoice.TaxAmount,
                    ["total"] = invoice.Total,
                    ["paid_amount"] = invoice.PaidAmount,
                    ["remaining"] = invoice.Remaining,
                    ["payment_method"] = invoice.PaymentMethod,
                    ["status"] = invoice.Status,
                    ["notes"] = invoice.Notes
                });
                foreach (var line in items)
                {
                    _db.Insert("sales_items", new Dictionary<string, object>
                    {
                        ["invoice_id"] = invoiceId,
                        ["item_id"] = line.ItemId,
                        ["quantity"] = line.Quantity,
                        ["unit_price"] = line.UnitPrice,
                        ["total"] = line.Total
                    });
                    // Stock is taken line by line, so two lines of the same item draw from the
                    // batches in turn.
                    TakeFromBatches(line, warehouseId);
                }
            });
            return invoiceId;
        }

        private void TakeFromBatches(SalesItem line, int warehouseId)
        {
            // Only this warehouse's batches that still have stock, earliest expiry first and then
            // by id.
            var batches = _db.QueryDynamic(
                "SELECT id, quantity FROM batches WHERE item_id = :item AND warehouse_id = :warehouse AND quantity > 0 ORDER BY expiry_date, id",
                new Dictionary<string, object> { [":item"] = line.ItemId, [":warehouse"] = warehouseId });
            long needed = line.Quantity;
            foreach (var batch in batches)
            {
                // Stops before touching more batches once the line is covered; a line with
                // quantity 0 changes nothing.
                if (needed == 0)
                    break;
                // Example: needing 7 from batches of 5 and 4 takes 5 and then 2, leaving the
                // second batch with 2.
                long taken = Math.Min(needed, Convert.ToInt64(batch["quantity"]));
                _db.Execute("UPDATE batches SET quantity = quantity - :taken WHERE id = :id",
                    new Dictionary<string, object> { [":taken"] = taken, [":id"] = batch["id"] });
                needed -= taken;
            }
            // Reached when all batches together hold too little, such as 6 against 7; the
            // exception names the item and makes InTransaction roll back the whole invoice.
            if (needed > 0)
                throw new InvalidOperationException("الكمية المتوفرة من الصنف \"" + line.ItemName + "\" غير كافية");
        }
    }
}
