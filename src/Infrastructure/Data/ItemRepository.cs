/*
 * Reads items together with the stock their batches hold, and inserts new items. GetAll and Search
 * share one select, so both fill TotalStock.
 */
using System.Collections.Generic;
using AlriLia.Domain.Models;

namespace AlriLia.Infrastructure.Data
{
    public class ItemRepository
    {
        /// <summary>
        /// The subquery sums every batch of the item across all warehouses; COALESCE turns an item
        /// with no batches into 0 rather than NULL.
        /// </summary>
        private const string SelectItems =
            "SELECT i.id, i.name_ar, i.barcode, i.sell_price, " +
            "COALESCE((SELECT SUM(b.quantity) FROM batches b WHERE b.item_id = i.id), 0) AS total_stock FROM items i ";

        public List<Item> GetAll()
        {
            return SQLiteConnection.GetInstance().Query<Item>(SelectItems + "ORDER BY i.name_ar");
        }

        public long Create(Item item)
        {
            return SQLiteConnection.GetInstance().Insert("items", new Dictionary<string, object>
            {
                ["name_ar"] = item.NameAr,
                ["barcode"] = item.Barcode,
                ["sell_price"] = item.SellPrice
            });
        }

        /// <summary>Items whose Arabic name or barcode holds the text, each with the stock its batches hold.</summary>
        public List<Item> Search(string text, int limit)
        {
            // The text is wrapped in % on both sides, so empty text matches every item up to
            // limit, and a % or _ the user types acts as a wildcard. :pattern appears twice but
            // binds once.
            return SQLiteConnection.GetInstance().Query<Item>(
                SelectItems + "WHERE i.name_ar LIKE :pattern OR i.barcode LIKE :pattern ORDER BY i.name_ar LIMIT :limit",
                new Dictionary<string, object> { [":pattern"] = "%" + text + "%", [":limit"] = limit });
        }
    }
}
