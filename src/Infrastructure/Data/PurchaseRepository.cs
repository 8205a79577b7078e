/*
 * Lists purchase invoices newest first with the supplier's name; the LEFT JOIN keeps invoices with
 * no supplier, whose SupplierName stays null.
 */
using System.Collections.Generic;
using AlriLia.Domain.Models;

namespace AlriLia.Infrastructure.Data
{
    public class PurchaseRepository
    {
        public List<PurchaseInvoice> GetAll()
        {
            return SQLiteConnection.GetInstance().Query<PurchaseInvoice>(
                "SELECT p.*, s.name AS supplier_name FROM purchase_invoices p " +
                "LEFT JOIN suppliers s ON s.id = p.supplier_id ORDER BY p.invoice_date DESC, p.id DESC");
        }
    }
}
