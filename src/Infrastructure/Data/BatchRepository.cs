/*
 * Reads stock batches joined with their item's name and adds new batches, all through the shared
 * SQLiteConnection. Create turns the barcode into an item id and takes the lowest-id warehouse
 * from WarehouseRepository before it inserts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AlriLia.Domain.Models;

namespace AlriLia.Infrastructure.Data
{
    public class BatchRepository
    {
        /// <summary>
        /// This is an inner join, so a batch whose item row is missing is left out; the item_name
        /// alias fills Batch.ItemName.
        /// </summary>
        private const string SelectBatches =
            "SELECT b.*, i.name_ar AS item_name FROM batches b JOIN items i ON i.id = b.item_id ";

        private readonly SQLiteConnection _db = SQLiteConnection.GetInstance();

        public List<Batch> GetAll()
        {
            return _db.Query<Batch>(SelectBatches + "ORDER BY b.expiry_date, b.id");
        }

        /// <summary>The batches that expire from today to the given number of days ahead.</summary>
        public List<Batch> GetExpiringWithin(int days)
        {
            // Both bounds go through date(), so the time part of the bound DateTime and of the
            // stored expiry_date is dropped. A days value of 0 gives today's batches only, and a
            // negative days value matches nothing.
            return _db.Query<Batch>(SelectBatches + "WHERE date(b.expiry_date) BETWEEN date(:today) AND date(:last) ORDER BY b.expiry_date",
                new Dictionary<string, object> { [":today"] = DateTime.Today, [":last"] = DateTime.Today.AddDays(days) });
        }

        /// <summary>Adds a batch of the item with this barcode to the first warehouse, the one the point of sale sells from.</summary>
        public long Create(string barcode, string batchNumber, DateTime expiryDate, int quantity)
        {
            var items = _db.QueryDynamic("SELECT id FROM items WHERE barcode = :barcode",
                new Dictionary<string, object> { [":barcode"] = barcode });
            // With no matching item it throws InvalidOperationException naming the barcode. With
            // several matches, items[0] is the first row SQLite returned.
            if (items.Count == 0)
                throw new InvalidOperationException("لا يوجد صنف بالباركود " + barcode);
            // GetAll orders by id, so [0] is the lowest-id warehouse; an empty warehouses table
            // makes this index throw.
            var warehouses = new WarehouseRepository().GetAll();
            // expiry_date is stored as yyyy-MM-dd text, so the text order in GetAll's ORDER BY
            // matches date order.
            return _db.Insert("batches", new Dictionary<string, object>
            {
                ["item_id"] = items[0]["id"],
                ["warehouse_id"] = warehouses[0]["id"],
                ["batch_number"] = batchNumber,
                ["expiry_date"] = expiryDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                ["quantity"] = quantity
            });
        }
    }
}
