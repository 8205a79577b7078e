/*
 * Lists customers by name and inserts a customer, returning the new row id from
 * SQLiteConnection.Insert.
 */
using System.Collections.Generic;
using AlriLia.Domain.Models;

namespace AlriLia.Infrastructure.Data
{
    public class CustomerRepository
    {
        public List<Customer> GetAll()
        {
            return SQLiteConnection.GetInstance().Query<Customer>("SELECT * FROM customers ORDER BY name");
        }

        public long Create(Customer customer)
        {
            // name is NOT NULL in the schema, so a null Name makes the insert throw.
            return SQLiteConnection.GetInstance().Insert("customers", new Dictionary<string, object>
            {
                ["name"] = customer.Name,
                ["phone"] = customer.Phone,
                ["address"] = customer.Address
            });
        }
    }
}
