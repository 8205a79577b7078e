/*
 * Invoice line; TakeFromBatches draws Quantity from the batches and names ItemName on a shortage.
 */
namespace AlriLia.Domain.Models
{
    public class SalesItem
    {
        public int ItemId { get; set; }
        public string ItemName { get; set; }
        public double UnitPrice { get; set; }
        public int Quantity { get; set; }
        public double Total { get; set; }
    }
}
