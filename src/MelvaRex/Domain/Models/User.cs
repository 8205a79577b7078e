/*
 * Holds one row of the users table and answers role checks using a small hierarchy of roles.
 */
using System;

namespace AlriLia.Domain.Models
{
    public class User
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string PasswordHash { get; set; }
        public string FullName { get; set; }
        public string Role { get; set; }
        public int? BranchId { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? LastLogin { get; set; }

        /// <summary>
        /// Admin passes every listed check and pharmacist also passes cashier; otherwise the role
        /// must match exactly and case-sensitively, so a pharmacist asking for accountant gets
        /// false.
        /// </summary>
        public bool HasRole(string role) =>
            Role == role || role == "pharmacist" && Role == "admin" ||
            role == "cashier" && (Role == "admin" || Role == "pharmacist") ||
            role == "accountant" && Role == "admin";
    }
}
