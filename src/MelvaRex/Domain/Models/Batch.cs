/*
 * Batch row from BatchRepository; ItemName is filled from the joined item_name alias.
 */
using System;

namespace AlriLia.Domain.Models
{
    public class Batch
    {
        public string ItemName { get; set; }
        public string BatchNumber { get; set; }
        public DateTime ExpiryDate { get; set; }
        public int Quantity { get; set; }
    }
}
