/*
 * One cashboxes row as CashboxRepository.GetAll reads it; current_balance fills CurrentBalance.
 */
namespace AlriLia.Domain.Models
{
    public class Cashbox
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public double CurrentBalance { get; set; }
    }
}
