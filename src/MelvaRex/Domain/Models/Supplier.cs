/*
 * Supplier fields that SupplierRepository inserts; IsActive is stored as the integer is_active.
 */
namespace AlriLia.Domain.Models
{
    public class Supplier
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string Email { get; set; }
        public string TaxNumber { get; set; }
        public string Notes { get; set; }
        public bool IsActive { get; set; }
    }
}
