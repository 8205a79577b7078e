/*
 * Modal login dialog: it checks the entered credentials through the user repository, records the
 * last login, remembers the username in application settings and hands the user back to its opener
 * through DialogResult and LoggedInUser.
 */
using System;
using System.Windows;
using System.Windows.Input;
using AlriLia.Domain.Models;
using AlriLia.Infrastructure.Data;

namespace AlriLia
{
    public partial class LoginWindow : Window
    {
        public User LoggedInUser { get; private set; }

        public LoginWindow()
        {
            InitializeComponent();
            TxtUsername.Text = AlriLia.Properties.Settings.Default.SavedUsername;
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            // The username is trimmed, but the password is used exactly as typed.
            string username = TxtUsername.Text.Trim();
            string password = TxtPassword.Password;

            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                TxtError.Text = "من فضلك أدخل اسم المستخدم وكلمة المرور";
                TxtError.Visibility = Visibility.Visible;
                return;
            }

            try
            {
                var userRepo = new UserRepository();
                var user = userRepo.GetByUsername(username);
                // An unknown user and a wrong password show the same message, so the dialog does
                // not say which of the two failed.
                if (user == null)
                {
                    TxtError.Text = "اسم المستخدم أو كلمة المرور غير صحيحة";
                    TxtError.Visibility = Visibility.Visible;
                    return;
                }

                if (!userRepo.VerifyPassword(user, password))
                {
                    TxtError.Text = "اسم المستخدم أو كلمة المرور غير صحيحة";
                    TxtError.Visibility = Visibility.Visible;
                    return;
                }

                userRepo.UpdateLastLogin(user.Id);
                LoggedInUser = user;
                AlriLia.Properties.Settings.Default.SavedUsername = user.Username;
                AlriLia.Properties.Settings.Default.Save();
                // Setting DialogResult to true makes ShowDialog return true to the caller, which
                // then reads LoggedInUser, so that property is set first.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                TxtError.Text = "خطأ في الاتصال: " + ex.Message;
                TxtError.Visibility = Visibility.Visible;
            }
        }

        private void TxtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            // Passing nulls works because the click handler never reads its sender or event
            // arguments.
            if (e.Key == Key.Return) BtnLogin_Click(null, null);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) { Close(); }
    }
}
