/*
 * Lists items in a read-only grid of name, barcode, sell price and stock, with toolbar buttons to
 * add an item or reload. LoadData runs once the grid exists and again after each successful add.
 * Adding goes through SimpleDialog, whose callback checks the price, creates the item and returns
 * whether the dialog may close.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using AlriLia.Infrastructure.Data;
using AlriLia.Domain.Models;

namespace AlriLia.Views
{
    public class ItemsView : UserControl
    {
        private User _user;
        private DataGrid _dataGrid;

        public ItemsView(User user)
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
            var addBtn = new Button { Content = "+ إضافة صنف", Style = (Style)FindResource("PrimaryButtonStyle"), Margin = new Thickness(0, 0, 16, 0) };
            addBtn.Click += (s, e) => ShowAddItem();
            var refreshBtn = new Button { Content = "تحديث", Style = (Style)FindResource("SecondaryButtonStyle") };
            refreshBtn.Click += (s, e) => LoadData();
            toolbar.Children.Add(addBtn);
            toolbar.Children.Add(refreshBtn);

            _dataGrid = new DataGrid { Style = (Style)FindResource("DataGridStyle"), AutoGenerateColumns = false, IsReadOnly = true };
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "الصنف", Binding = new System.Windows.Data.Binding("NameAr"), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "الباركود", Binding = new System.Windows.Data.Binding("Barcode"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "السعر", Binding = new System.Windows.Data.Binding("SellPrice"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "المخزون", Binding = new System.Windows.Data.Binding("TotalStock"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });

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
                var repo = new ItemRepository();
                _dataGrid.ItemsSource = repo.GetAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ShowAddItem()
        {
            var fields = new[]
            {
                new FieldDef { Label = "اسم الصنف *", Name = "name", Required = true },
                new FieldDef { Label = "الباركود", Name = "barcode" },
                new FieldDef { Label = "سعر البيع", Name = "price" }
            };
            var dialog = new SimpleDialog("إضافة صنف", fields, (vals) =>
            {
                // A blank price is stored as 0. Any other text must parse as a number in invariant
                // culture, so "12.50" is accepted. Text such as "abc" shows a warning and returns
                // false, which keeps the dialog open with the entered values.
                double price = 0;
                if (vals["price"] != "" && !double.TryParse(vals["price"], NumberStyles.Number, CultureInfo.InvariantCulture, out price))
                {
                    MessageBox.Show("السعر غير صحيح", "خطأ", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                try
                {
                    var repo = new ItemRepository();
                    repo.Create(new Item { NameAr = vals["name"], Barcode = vals["barcode"], SellPrice = price });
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
