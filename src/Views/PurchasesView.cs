/*
 * Lists purchase invoices in a read-only grid, filled from PurchaseRepository when the view is
 * built and again on each click of the refresh button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AlriLia.Infrastructure.Data;
using AlriLia.Domain.Models;

namespace AlriLia.Views
{
    public class PurchasesView : UserControl
    {
        private User _user;
        private DataGrid _dataGrid;

        public PurchasesView(User user)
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
            var refreshBtn = new Button { Content = "تحديث", Style = (Style)FindResource("SecondaryButtonStyle") };
            refreshBtn.Click += (s, e) => LoadData();
            toolbar.Children.Add(refreshBtn);

            _dataGrid = new DataGrid { Style = (Style)FindResource("DataGridStyle"), AutoGenerateColumns = false, IsReadOnly = true };
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "رقم الفاتورة", Binding = new System.Windows.Data.Binding("InvoiceNumber"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "المورد", Binding = new System.Windows.Data.Binding("SupplierName"), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "الإجمالي", Binding = new System.Windows.Data.Binding("Total"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "المدفوع", Binding = new System.Windows.Data.Binding("PaidAmount"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "المتبقي", Binding = new System.Windows.Data.Binding("Remaining"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "الحالة", Binding = new System.Windows.Data.Binding("Status"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "التاريخ", Binding = new System.Windows.Data.Binding("InvoiceDate"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });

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
                var repo = new PurchaseRepository();
                // On failure the grid keeps its earlier rows and the error is shown.
                _dataGrid.ItemsSource = repo.GetAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
