/*
 * Lists suppliers in a read-only grid and adds new ones through a modal SimpleDialog. The grid
 * loads when the view is built, on refresh, and after each successful insert. The dialog callback
 * returns true when the supplier was saved and false after showing the error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AlriLia.Infrastructure.Data;
using AlriLia.Domain.Models;

namespace AlriLia.Views
{
    public class SuppliersView : UserControl
    {
        private User _user;
        private DataGrid _dataGrid;

        public SuppliersView(User user)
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

            var toolbar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 16) };
            var addBtn = new Button { Content = "+ إضافة مورد", Style = (Style)FindResource("PrimaryButtonStyle"), Margin = new Thickness(0, 0, 16, 0) };
            addBtn.Click += (s, e) => ShowAddSupplier();
            var refreshBtn = new Button { Content = "تحديث", Style = (Style)FindResource("SecondaryButtonStyle") };
            refreshBtn.Click += (s, e) => LoadData();
            toolbar.Children.Add(addBtn);
            toolbar.Children.Add(refreshBtn);

            _dataGrid = new DataGrid { Style = (Style)FindResource("DataGridStyle"), AutoGenerateColumns = false, IsReadOnly = true };
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "الاسم", Binding = new System.Windows.Data.Binding("Name"), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "الهاتف", Binding = new System.Windows.Data.Binding("Phone"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "العنوان", Binding = new System.Windows.Data.Binding("Address"), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "البريد", Binding = new System.Windows.Data.Binding("Email"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "الرقم الضريبي", Binding = new System.Windows.Data.Binding("TaxNumber"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });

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
                var repo = new SupplierRepository();
                _dataGrid.ItemsSource = repo.GetAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ShowAddSupplier()
        {
            // These Name keys must match the keys the callback reads from vals, and only the name
            // field is marked required.
            var fields = new[]
            {
                new FieldDef { Label = "الاسم *", Name = "name", Required = true },
                new FieldDef { Label = "الهاتف", Name = "phone" },
                new FieldDef { Label = "العنوان", Name = "address" },
                new FieldDef { Label = "البريد", Name = "email" },
                new FieldDef { Label = "الرقم الضريبي", Name = "taxNumber" },
                new FieldDef { Label = "ملاحظات", Name = "notes" }
            };
            var dialog = new SimpleDialog("إضافة مورد", fields, (vals) =>
            {
                try
                {
                    var repo = new SupplierRepository();
                    // Optional fields are stored as the dialog returns them, and new suppliers
                    // always start active.
                    repo.Create(new Supplier
                    {
                        Name = vals["name"],
                        Phone = vals["phone"],
                        Address = vals["address"],
                        Email = vals["email"],
                        TaxNumber = vals["taxNumber"],
                        Notes = vals["notes"],
                        IsActive = true
                    });
                    // Reloads so the new row appears before the dialog is told of success.
                    LoadData();
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                    // False tells SimpleDialog that the save failed.
                    return false;
                }
            });
            // Blocks until the dialog closes.
            dialog.ShowDialog();
        }
    }
}
