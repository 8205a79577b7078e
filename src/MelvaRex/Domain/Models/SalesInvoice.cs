/*
 * Sales invoice as SalesRepository.Create saves it and the selects read it back. CustomerId is
 * nullable, so an invoice without a customer binds NULL; CustomerName is not written by Create and
 * comes only from the select's customer_name alias.
 */
using System;

namespace AlriLia.Domain.Models
{
    public class SalesInvoice
    {
        public string InvoiceNumber { get; set; }
        public int? CustomerId { get; set; }
        public string CustomerName { get; set; }
        public DateTime InvoiceDate { get; set; }
        public double Subtotal { get; set; }
        public double DiscountPercent { get; set; }
        public double DiscountAmount { get; set; }
        public double TaxPercent { get; set; }
        public double TaxAmount { get; set; }
        public double Total { get; set; }
        public double PaidAmount { get; set; }
        public double Remaining { get; set; }
        public string PaymentMethod { get; set; }
        public string Status { get; set; }
        public string Notes { get; set; }
    }
}
