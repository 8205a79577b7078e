/*
 * Shows every batch in a read-only grid under a toolbar and lets the user add a batch through a
 * dialog. The constructor builds the controls before LoadData, which fills the grid from
 * BatchRepository.GetAll. The refresh button and a successful add both call LoadData again.
 * CreateBatchesGrid is static, so another view can build the same grid with its own resources.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using AlriLia.Infrastructure.Data;
using AlriLia.Domain.Models;

namespace AlriLia.Views
{
    public class BatchesView : UserControl
    {
        private User _user;
        private DataGrid _dataGrid;

        public BatchesView(User user)
        {
            _user = user;
            InitializeComponent();
            // LoadData writes to _dataGrid, so it must come after InitializeComponent creates the
            // grid.
            LoadData();
        }

        /// <summary>
        /// Row 0 sizes to the toolbar and row 1 takes the remaining height for the grid;
        /// FindResource throws when a named style is not found.
        /// </summary>
        private void InitializeComponent()
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var toolbar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 16) };
            var addBtn = new Button { Content = "+ إضافة تشغيلة", Style = (Style)FindResource("PrimaryButtonStyle"), Margin = new Thickness(0, 0, 16, 0) };
            addBtn.Click += (s, e) => ShowAddBatch();
            var refreshBtn = new Button { Content = "تحديث", Style = (Style)FindResource("SecondaryButtonStyle") };
            refreshBtn.Click += (s, e) => LoadData();
            toolbar.Children.Add(addBtn);
            toolbar.Children.Add(refreshBtn);

            _dataGrid = CreateBatchesGrid(this);

            Grid.SetRow(toolbar, 0);
            Grid.SetRow(_dataGrid, 1);
            grid.Children.Add(toolbar);
            grid.Children.Add(_dataGrid);
            this.Content = grid;
        }

        /// <summary>The grid of batches: item, batch number, expiry date, quantity (the dashboard shows one too).</summary>
        internal static DataGrid CreateBatchesGrid(FrameworkElement owner)
        {
            // Styles are looked up on owner, so the grid uses the resources reachable from the
            // caller's element; AutoGenerateColumns is off, so only the four bound columns appear.
            var dataGrid = new DataGrid { Style = (Style)owner.FindResource("DataGridStyle"), AutoGenerateColumns = false, IsReadOnly = true };
            dataGrid.Columns.Add(new DataGridTextColumn { Header = "الصنف", Binding = new System.Windows.Data.Binding("ItemName"), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
            dataGrid.Columns.Add(new DataGridTextColumn { Header = "رقم التشغيلة", Binding = new System.Windows.Data.Binding("BatchNumber"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            // StringFormat shows only the date part of ExpiryDate.
            dataGrid.Columns.Add(new DataGridTextColumn { Header = "تاريخ الصلاحية", Binding = new System.Windows.Data.Binding("ExpiryDate") { StringFormat = "yyyy-MM-dd" }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            dataGrid.Columns.Add(new DataGridTextColumn { Header = "الكمية", Binding = new System.Windows.Data.Binding("Quantity"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            return dataGrid;
        }

        private void LoadData()
        {
            try
            {
                var repo = new BatchRepository();
                // Any failure is shown in a message box, and the grid keeps whatever list it had
                // before.
                _dataGrid.ItemsSource = repo.GetAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ShowAddBatch()
        {
            var fields = new[]
            {
                new FieldDef { Label = "باركود الصنف *", Name = "barcode", Required = true },
                new FieldDef { Label = "رقم التشغيلة *", Name = "batchNumber", Required = true },
                new FieldDef { Label = "تاريخ الصلاحية (yyyy-MM-dd) *", Name = "expiryDate", Required = true },
                new FieldDef { Label = "الكمية *", Name = "quantity", Required = true }
            };
            var dialog = new SimpleDialog("إضافة تشغيلة", fields, (vals) =>
            {
                DateTime expiryDate;
                int quantity;
                // The trimmed text must match yyyy-MM-dd exactly; a value with a time or with
                // slashes is rejected and the callback returns false.
                if (!DateTime.TryParseExact(vals["expiryDate"].Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out expiryDate))
                {
                    MessageBox.Show("تاريخ الصلاحية غير صحيح، اكتبه مثل 2027-01-31", "خطأ", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                // Zero, negative and non-numeric quantities are rejected.
                if (!int.TryParse(vals["quantity"], out quantity) || quantity <= 0)
                {
                    MessageBox.Show("الكمية غير صحيحة", "خطأ", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                try
                {
                    var repo = new BatchRepository();
                    // The barcode is trimmed but the batch number is passed as typed; an unknown
                    // barcode arrives as the repository's exception in the catch below.
                    repo.Create(vals["barcode"].Trim(), vals["batchNumber"], expiryDate, quantity);
                    // Reloads the grid so the new batch appears.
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
