/*
 * Purchase invoice row for listing; SupplierName comes from the joined suppliers table and stays
 * null when the invoice has no supplier.
 */
using System;

namespace AlriLia.Domain.Models
{
    public class PurchaseInvoice
    {
        public string InvoiceNumber { get; set; }
        public string SupplierName { get; set; }
        public double Total { get; set; }
        public double PaidAmount { get; set; }
        public double Remaining { get; set; }
        public string Status { get; set; }
        public DateTime InvoiceDate { get; set; }
    }
}
