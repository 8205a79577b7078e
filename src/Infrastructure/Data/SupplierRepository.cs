/*
 * Lists suppliers by name and inserts a supplier, returning its new id.
 */
using System.Collections.Generic;
using AlriLia.Domain.Models;

namespace AlriLia.Infrastructure.Data
{
    public class SupplierRepository
    {
        public List<Supplier> GetAll()
        {
            return SQLiteConnection.GetInstance().Query<Supplier>("SELECT * FROM suppliers ORDER BY name");
        }

        public long Create(Supplier supplier)
        {
            // IsActive binds as 1 or 0 because Bind maps bool to an integer, and Query<T> converts
            // it back into the bool.
            return SQLiteConnection.GetInstance().Insert("suppliers", new Dictionary<string, object>
            {
                ["name"] = supplier.Name,
                ["phone"] = supplier.Phone,
                ["address"] = supplier.Address,
                ["email"] = supplier.Email,
                ["tax_number"] = supplier.TaxNumber,
                ["notes"] = supplier.Notes,
                ["is_active"] = supplier.IsActive
            });
        }
    }
}
