/*
 * Looks up, creates and updates users on the shared connection. Password hashing and checking go
 * to PasswordHelper, so only hashes are written to the users table. ChangePassword checks the old
 * password before it writes the new hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriLia.Domain.Models;

namespace AlriLia.Infrastructure.Data
{
    public class UserRepository
    {
        private readonly SQLiteConnection _db = SQLiteConnection.GetInstance();

        public User GetByUsername(string username)
        {
            // Case-sensitive exact match on username; returns null when no user has that name.
            return _db.Query<User>("SELECT * FROM users WHERE username = :username",
                new Dictionary<string, object> { [":username"] = username }).FirstOrDefault();
        }

        public bool VerifyPassword(User user, string password)
        {
            // Passes the typed password and the stored hash to PasswordHelper for the comparison.
            return PasswordHelper.VerifyPassword(password, user.PasswordHash);
        }

        public void UpdateLastLogin(int id)
        {
            // DateTime.Now is local time and is stored as yyyy-MM-dd HH:mm:ss text.
            _db.Update("users", new Dictionary<string, object> { ["last_login"] = DateTime.Now },
                "id = :id", new Dictionary<string, object> { [":id"] = id });
        }

        public List<User> GetAll()
        {
            return _db.Query<User>("SELECT * FROM users ORDER BY id");
        }

        public long Create(string username, string password, string fullName, string role, int? branchId)
        {
            // username is UNIQUE, so a duplicate makes the insert throw. is_active and created_at
            // take their schema defaults, but a null role binds NULL and fails NOT NULL instead of
            // falling back to cashier.
            return _db.Insert("users", new Dictionary<string, object>
            {
                ["username"] = username,
                ["password_hash"] = PasswordHelper.HashPassword(password),
                ["full_name"] = fullName,
                ["role"] = role,
                ["branch_id"] = branchId
            });
        }

        public void ChangePassword(int userId, string oldPassword, string newPassword)
        {
            var user = _db.Query<User>("SELECT * FROM users WHERE id = :id",
                new Dictionary<string, object> { [":id"] = userId }).FirstOrDefault();
            // An unknown id and a wrong old password throw the same InvalidOperationException.
            if (user == null || !VerifyPassword(user, oldPassword))
                throw new InvalidOperationException("كلمة المرور الحالية غير صحيحة");
            _db.Update("users", new Dictionary<string, object> { ["password_hash"] = PasswordHelper.HashPassword(newPassword) },
                "id = :id", new Dictionary<string, object> { [":id"] = userId });
        }
    }
}
