/*
 * One cash movement, filled from cash_transactions by Query<T> matching column names without their
 * underscores.
 */
using System;

namespace AlriLia.Domain.Models
{
    public class CashTransaction
    {
        public string Type { get; set; }
        public double Amount { get; set; }
        public string Description { get; set; }
        public DateTime TransactionDate { get; set; }
    }
}
