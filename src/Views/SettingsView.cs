/*
 * Shows a settings screen with a password change form for the signed-in user and a button that
 * copies the database to a file the user picks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AlriLia.Domain.Models;
using AlriLia.Infrastructure.Data;

namespace AlriLia.Views
{
    public class SettingsView : UserControl
    {
        private User _user;
        
        public SettingsView(User user)
        {
            _user = user;
            InitializeComponent();
        }
        
        /// <summary>
        /// The change button requires non-blank current and new passwords and a matching
        /// confirmation before calling ChangePassword; any exception that call throws is shown as a
        /// message.
        /// </summary>
        private void InitializeComponent()
        {
            var stackPanel = new StackPanel { Margin = new Thickness(20) };
            
            var titleBlock = new TextBlock
            {
                Text = "الإعدادات",
                FontSize = 20,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 20)
            };
            stackPanel.Children.Add(titleBlock);
            
            // Password Change Section
            var passwordSection = new StackPanel { Margin = new Thickness(0, 0, 0, 24) };
            passwordSection.Children.Add(new TextBlock 
            { 
                Text = "تغيير كلمة المرور", 
                FontSize = 14, 
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 12) 
            });
            
            var passwordGrid = new Grid();
            passwordGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            passwordGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            passwordGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            passwordGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            passwordGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            passwordGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            
            var oldPwdLabel = new Label { Content = "كلمة المرور الحالية", VerticalAlignment = VerticalAlignment.Center };
            var oldPwdBox = new PasswordBox { Style = (Style)FindResource("PasswordBoxStyle"), Margin = new Thickness(0, 0, 4, 8) };
            var newPwdLabel = new Label { Content = "كلمة المرور الجديدة", VerticalAlignment = VerticalAlignment.Center };
            var newPwdBox = new PasswordBox { Style = (Style)FindResource("PasswordBoxStyle"), Margin = new Thickness(0, 0, 4, 8) };
            var confirmPwdLabel = new Label { Content = "تأكيد كلمة المرور", VerticalAlignment = VerticalAlignment.Center };
            var confirmPwdBox = new PasswordBox { Style = (Style)FindResource("PasswordBoxStyle"), Margin = new Thickness(0, 0, 4, 0) };
            var changePwdBtn = new Button { Content = "تغيير", Style = (Style)FindResource("PrimaryButtonStyle"), Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            
            Grid.SetColumn(oldPwdLabel, 0); Grid.SetRow(oldPwdLabel, 0);
            Grid.SetColumn(oldPwdBox, 1); Grid.SetColumnSpan(oldPwdBox, 2); Grid.SetRow(oldPwdBox, 0);
            Grid.SetColumn(newPwdLabel, 0); Grid.SetRow(newPwdLabel, 1);
            Grid.SetColumn(newPwdBox, 1); Grid.SetColumnSpan(newPwdBox, 2); Grid.SetRow(newPwdBox, 1);
            Grid.SetColumn(confirmPwdLabel, 0); Grid.SetRow(confirmPwdLabel, 2);
            Grid.SetColumn(confirmPwdBox, 1); Grid.SetRow(confirmPwdBox, 2);
            Grid.SetColumn(changePwdBtn, 2); Grid.SetRow(changePwdBtn, 2);
            
            passwordGrid.Children.Add(oldPwdLabel);
            passwordGrid.Children.Add(oldPwdBox);
            passwordGrid.Children.Add(newPwdLabel);
            passwordGrid.Children.Add(newPwdBox);
            passwordGrid.Children.Add(confirmPwdLabel);
            passwordGrid.Children.Add(confirmPwdBox);
            passwordGrid.Children.Add(changePwdBtn);
            
            changePwdBtn.Click += (s, e) =>
            {
                if (string.IsNullOrWhiteSpace(oldPwdBox.Password) || string.IsNullOrWhiteSpace(newPwdBox.Password))
                {
                    MessageBox.Show("يرجى ملء جميع الحقول", "خطأ", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                
                if (newPwdBox.Password != confirmPwdBox.Password)
                {
                    MessageBox.Show("كلمات المرور غير متطابقة", "خطأ", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                
                try
                {
                    var userRepo = new UserRepository();
                    userRepo.ChangePassword(_user.Id, oldPwdBox.Password, newPwdBox.Password);
                    MessageBox.Show("تم تغيير كلمة المرور بنجاح", "نجاح", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"خطأ: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            };
            
            passwordSection.Children.Add(passwordGrid);
            
            // Backup Section
            var backupSection = new StackPanel { Margin = new Thickness(0, 0, 0, 24) };
            backupSection.Children.Add(new TextBlock 
            { 
                Text = "النسخ الاحتياطي", 
                FontSize = 14, 
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 12) 
            });
            
            var backupBtn = new Button
            {
                Content = "إنشاء نسخة احتياطية",
                Style = (Style)FindResource("PrimaryButtonStyle"),
                Padding = new Thickness(20, 10, 20, 10),
                Margin = new Thickness(0, 0, 0, 8)
            };
            
            backupBtn.Click += (s, e) => CreateBackup();
            
            backupSection.Children.Add(backupBtn);
            
            stackPanel.Children.Add(passwordSection);
            stackPanel.Children.Add(backupSection);
            
            Content = stackPanel;
        }
        
        private void CreateBackup()
        {
            // The suggested name carries the current date and time to the second, so repeated
            // backups get distinct names.
            var dlg = new System.Windows.Forms.SaveFileDialog
            {
                Filter = "قاعدة بيانات|*.db|كل الملفات|*.*",
                FileName = $"melvarex-backup-{DateTime.Now:yyyyMMdd-HHmmss}.db"
            };
            
            // Cancelling the dialog skips the backup entirely.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    var backupPath = dlg.FileName;
                    Infrastructure.Data.SQLiteConnection.BackupFileTo(backupPath);
                    MessageBox.Show($"تم إنشاء النسخة الاحتياطية بنجاح:\n{backupPath}", "نجاح", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"خطأ: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
