/*
 * Lists warehouses as raw column dictionaries ordered by id, lowest first.
 */
using System.Collections.Generic;

namespace AlriLia.Infrastructure.Data
{
    public class WarehouseRepository
    {
        public List<Dictionary<string, object>> GetAll()
        {
            return SQLiteConnection.GetInstance().QueryDynamic("SELECT * FROM warehouses ORDER BY id");
        }
    }
}
