/*
 * Reads cashboxes and their cash movements as model lists from the shared connection.
 */
using System.Collections.Generic;
using AlriLia.Domain.Models;

namespace AlriLia.Infrastructure.Data
{
    public class CashboxRepository
    {
        public List<Cashbox> GetAll()
        {
            return SQLiteConnection.GetInstance().Query<Cashbox>("SELECT * FROM cashboxes ORDER BY id");
        }

        /// <summary>The cashbox's newest movements, newest first.</summary>
        public List<CashTransaction> GetTransactions(int cashboxId, int limit)
        {
            // id DESC puts the newest-inserted first among movements with the same
            // transaction_date; a negative limit makes SQLite return every row.
            return SQLiteConnection.GetInstance().Query<CashTransaction>(
                "SELECT * FROM cash_transactions WHERE cashbox_id = :cashbox ORDER BY transaction_date DESC, id DESC LIMIT :limit",
                new Dictionary<string, object> { [":cashbox"] = cashboxId, [":limit"] = limit });
        }
    }
}
