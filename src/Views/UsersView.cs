/*
 * Lists user accounts in a read-only grid and adds accounts through a modal SimpleDialog. The
 * callback checks that both password entries match, fills in a default role, calls
 * UserRepository.Create, then reloads the grid. It returns false after a mismatch or error message
 * and true after a successful create.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AlriLia.Infrastructure.Data;
using AlriLia.Domain.Models;

namespace AlriLia.Views
{
    public class UsersView : UserControl
    {
        private User _user;
        private DataGrid _dataGrid;

        public UsersView(User user)
        {
            _user = user;
            InitializeComponent();
            LoadData();
        }

        private void InitializeComponent()
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Toolbar
            var toolbar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 16) };
            var addBtn = new Button { Content = "+ إضافة مستخدم", Style = (Style)FindResource("PrimaryButtonStyle"), Margin = new Thickness(0, 0, 16, 0) };
            addBtn.Click += (s, e) => ShowAddUserDialog();
            var refreshBtn = new Button { Content = "تحديث", Style = (Style)FindResource("SecondaryButtonStyle") };
            refreshBtn.Click += (s, e) => LoadData();
            toolbar.Children.Add(addBtn);
            toolbar.Children.Add(refreshBtn);

            // DataGrid
            _dataGrid = new DataGrid { Style = (Style)FindResource("DataGridStyle"), AutoGenerateColumns = false, IsReadOnly = true };
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "اسم المستخدم", Binding = new System.Windows.Data.Binding("Username"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "الاسم الكامل", Binding = new System.Windows.Data.Binding("FullName"), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "الدور", Binding = new System.Windows.Data.Binding("Role"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "الحالة", Binding = new System.Windows.Data.Binding("IsActive"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "آخر دخول", Binding = new System.Windows.Data.Binding("LastLogin"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });

            Grid.SetRow(toolbar, 0);
            Grid.SetRow(_dataGrid, 1);
            grid.Children.Add(toolbar);
            grid.Children.Add(_dataGrid);
            this.Content = grid;
        }

        private void LoadData()
        {
            try
            {
                var repo = new UserRepository();
                _dataGrid.ItemsSource = repo.GetAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ShowAddUserDialog()
        {
            // Field names are the keys the callback reads from vals. Four of the five fields are
            // marked required, and both password fields are masked.
            var fields = new[]
            {
                new FieldDef { Label = "اسم المستخدم *", Name = "username", Required = true },
                new FieldDef { Label = "الاسم الكامل *", Name = "fullname", Required = true },
                new FieldDef { Label = "كلمة المرور *", Name = "password", Required = true, IsPassword = true },
                new FieldDef { Label = "تأكيد كلمة المرور *", Name = "passwordConfirm", Required = true, IsPassword = true },
                new FieldDef { Label = "الدور", Name = "role" }
            };
            var dialog = new SimpleDialog("إضافة مستخدم", fields, (vals) =>
            {
                // This check runs before the repository is touched, so a mismatch creates nothing.
                if (vals["password"] != vals["passwordConfirm"])
                {
                    MessageBox.Show("كلمات المرور غير متطابقة", "خطأ", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                try
                {
                    // A blank role becomes "cashier". For example, leaving the role field empty
                    // and typing matching passwords creates a cashier account.
                    var role = vals["role"] != "" ? vals["role"] : "cashier";
                    var repo = new UserRepository();
                    repo.Create(vals["username"], vals["password"], vals["fullname"], role, null);
                    // Reloads so the new account shows in the grid.
                    LoadData();
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            });
            dialog.ShowDialog();
        }
    }
}
