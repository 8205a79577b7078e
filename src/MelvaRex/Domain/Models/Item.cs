/*
 * Item row; TotalStock is the sum of its batch quantities, computed by ItemRepository's select.
 */
namespace AlriLia.Domain.Models
{
    public class Item
    {
        public int Id { get; set; }
        public string NameAr { get; set; }
        public string Barcode { get; set; }
        public double SellPrice { get; set; }
        public int TotalStock { get; set; }
    }
}
