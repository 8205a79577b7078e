/*
 * Builds a point-of-sale screen in code: a product search grid on the left and, on the right, a
 * cart panel with a customer picker, cart grid, running total and checkout button. Searching fills
 * the product grid, and double-clicking a product adds it to the in-memory cart. Checkout turns
 * the cart into a cash sales invoice with 14% tax, saved through SalesRepository under the
 * signed-in user and the chosen warehouse. The cart list is the single source of truth; the grid
 * and total text are refreshed from it after each change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using AlriLia.Domain.Models;
using AlriLia.Infrastructure.Data;

namespace AlriLia.Views
{
    public class POSView : UserControl
    {
        private User _user;
        private DataGrid _productsGrid;
        private TextBox _searchBox;
        private DataGrid _cartGrid;
        private TextBlock _totalBlock;
        private ComboBox _customerBox;
        /// <summary>
        /// Cart lines in the order they were first added; a product appears at most once because
        /// AddToCart merges repeats.
        /// </summary>
        private List<SalesItem> _cart = new List<SalesItem>();
        /// <summary>
        /// Warehouse that sales are recorded against; it stays 1 unless LoadWarehouses finds at
        /// least one warehouse.
        /// </summary>
        private int _selectedWarehouse = 1;
        
        public POSView(User user)
        {
            _user = user;
            // Must run before LoadCustomers, because the customer combo box only exists once the
            // cart panel has been built.
            InitializeComponent();
            LoadWarehouses();
            LoadCustomers();
        }
        
        /// <summary>
        /// The cart panel is built before the search side, so _cartGrid, _totalBlock and
        /// _customerBox exist before any handler can fire. Pressing Return in the search box and
        /// clicking the button run the same search, and a double-click adds the selected row as an
        /// Item.
        /// </summary>
        private void InitializeComponent()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            
            var cartPanel = CreateCartPanel();
            Grid.SetColumn(cartPanel, 1);
            grid.Children.Add(cartPanel);
            
            var searchPanel = new StackPanel { Margin = new Thickness(0, 0, 16, 0) };
            
            _searchBox = new TextBox 
            { 
                Style = (Style)FindResource("TextBoxStyle"),
                FontSize = 14,
                Padding = new Thickness(12, 10, 12, 10)
            };
            _searchBox.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Return) SearchProducts(_searchBox.Text); };
            
            var searchButton = new Button 
            { 
                Content = "بحث", 
                Style = (Style)FindResource("PrimaryButtonStyle"),
                Width = 80,
                Margin = new Thickness(8, 0, 0, 0)
            };
            searchButton.Click += (s, e) => SearchProducts(_searchBox.Text);
            
            var searchBar = new StackPanel 
            { 
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 16)
            };
            searchBar.Children.Add(_searchBox);
            searchBar.Children.Add(searchButton);
            
            _productsGrid = new DataGrid
            {
                Style = (Style)FindResource("DataGridStyle"),
                AutoGenerateColumns = false,
                IsReadOnly = true,
                Height = 200
            };
            
            _productsGrid.Columns.Add(new DataGridTextColumn { Header = "الصنف", Binding = new Binding("NameAr"), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
            _productsGrid.Columns.Add(new DataGridTextColumn { Header = "الباركود", Binding = new Binding("Barcode"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _productsGrid.Columns.Add(new DataGridTextColumn { Header = "السعر", Binding = new Binding("SellPrice"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _productsGrid.Columns.Add(new DataGridTextColumn { Header = "المخزون", Binding = new Binding("TotalStock"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            
            _productsGrid.MouseDoubleClick += (s, e) => AddToCart(_productsGrid.SelectedItem as Item);
            
            searchPanel.Children.Add(searchBar);
            searchPanel.Children.Add(_productsGrid);
            Grid.SetColumn(searchPanel, 0);
            grid.Children.Add(searchPanel);
            
            Content = grid;
        }
        
        private void LoadWarehouses()
        {
            var warehouseRepo = new WarehouseRepository();
            var warehouses = warehouseRepo.GetAll();
            // Takes the id of the first row returned, read through its "id" key; with no
            // warehouses the default stays in place.
            if (warehouses.Count > 0)
                _selectedWarehouse = Convert.ToInt32(warehouses[0]["id"]);
        }
        
        private void LoadCustomers()
        {
            // The customer list is loaded once, so customers added later appear only when the view
            // is built again.
            _customerBox.ItemsSource = new CustomerRepository().GetAll();
        }
        
        private void SearchProducts(string search)
        {
            // Blank or whitespace-only text leaves the previous results showing.
            if (string.IsNullOrWhiteSpace(search)) return;
            
            var itemRepo = new ItemRepository();
            var results = itemRepo.Search(search, 20);
            
            _productsGrid.ItemsSource = results;
        }
        
        private void AddToCart(Item item)
        {
            if (item == null) return;
            
            // Matches by item id, so double-clicking the same product again raises its quantity
            // instead of adding a line; a 12.50 item already at quantity 2 becomes quantity 3 with
            // a total of 37.50.
            var existing = _cart.Find(c => c.ItemId == item.Id);
            if (existing != null)
            {
                existing.Quantity += 1;
                existing.Total = existing.Quantity * existing.UnitPrice;
            }
            else
            {
                _cart.Add(new SalesItem
                {
                    ItemId = item.Id,
                    ItemName = item.NameAr,
                    UnitPrice = item.SellPrice,
                    Quantity = 1,
                    Total = item.SellPrice
                });
            }
            
            UpdateCartDisplay();
        }
        
        private void UpdateCartDisplay()
        {
            if (_cartGrid != null)
            {
                // The list instance never changes, so ItemsSource is cleared and set again to make
                // the grid read the list anew.
                _cartGrid.ItemsSource = null;
                _cartGrid.ItemsSource = _cart;
            }
            if (_totalBlock != null)
            {
                // Sums the line totals; lines of 37.50 and 10.00 show as 47.50.
                double total = 0;
                foreach (var item in _cart) total += item.Total;
                _totalBlock.Text = "الإجمالي: " + total.ToString("0.00");
            }
        }
        
        private Border CreateCartPanel()
        {
            // FindResource throws when a key is missing, so these style and brush keys must exist
            // in the application resources.
            var border = new Border { Style = (Style)FindResource("CardStyle"), Background = (Brush)FindResource("WhiteColor") };
            var panel = new StackPanel();
            
            var cartTitle = new TextBlock
            {
                Text = "سلة المشتريات",
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 16)
            };
            panel.Children.Add(cartTitle);

            panel.Children.Add(new TextBlock { Text = "العميل (اتركه فارغاً للبيع النقدي)", Margin = new Thickness(0, 0, 0, 4) });
            // With no selection, CompleteSale stores a null customer id, which the label above
            // presents as a cash sale.
            _customerBox = new ComboBox { DisplayMemberPath = "Name", Margin = new Thickness(0, 0, 0, 12) };
            panel.Children.Add(_customerBox);
            
            var cartGrid = new DataGrid
            {
                Style = (Style)FindResource("DataGridStyle"),
                AutoGenerateColumns = false,
                IsReadOnly = true,
                Height = 200,
                Name = "CartGrid"
            };
            
            cartGrid.Columns.Add(new DataGridTextColumn { Header = "الصنف", Binding = new Binding("ItemName"), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
            cartGrid.Columns.Add(new DataGridTextColumn { Header = "الكمية", Binding = new Binding("Quantity"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            cartGrid.Columns.Add(new DataGridTextColumn { Header = "السعر", Binding = new Binding("UnitPrice"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            cartGrid.Columns.Add(new DataGridTextColumn { Header = "الإجمالي", Binding = new Binding("Total"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _cartGrid = cartGrid;
            
            var totalBlock = new TextBlock
            {
                Name = "TotalBlock",
                Text = "الإجمالي: 0.00",
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("PrimaryColor"),
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 16, 0, 0)
            };
            
            var checkoutButton = new Button
            {
                Content = "إتمام البيع",
                Style = (Style)FindResource("PrimaryButtonStyle"),
                FontSize = 14,
                Padding = new Thickness(20, 12, 20, 12),
                Margin = new Thickness(0, 16, 0, 0)
            };
            
            // The handler receives the same grid and text block that are also held in _cartGrid
            // and _totalBlock.
            checkoutButton.Click += (s, e) => CompleteSale(cartGrid, totalBlock);
            
            _totalBlock = totalBlock;
            
            panel.Children.Add(cartGrid);
            panel.Children.Add(totalBlock);
            panel.Children.Add(checkoutButton);
            
            border.Child = panel;
            return border;
        }
        
        /// <summary>
        /// Rejects an empty cart, computes the invoice totals and saves them. On success it resets
        /// the cart, grid, total and customer; on failure the cart is kept so the sale can be tried
        /// again.
        /// </summary>
        private void CompleteSale(DataGrid cartGrid, TextBlock totalBlock)
        {
            if (_cart.Count == 0)
            {
                MessageBox.Show("السلة فارغة!", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            
            // Create invoice
            var invoice = new SalesInvoice
            {
                InvoiceNumber = new SalesRepository().GenerateInvoiceNumber(),
                CustomerId = (_customerBox.SelectedItem as Customer)?.Id,
                InvoiceDate = DateTime.Now,
                Subtotal = 0,
                DiscountPercent = 0,
                DiscountAmount = 0,
                TaxPercent = 14,
                TaxAmount = 0,
                Total = 0,
                PaidAmount = 0,
                Remaining = 0,
                PaymentMethod = "cash",
                Status = "completed",
                Notes = null
            };
            
            // The subtotal is the sum of line totals; the discount fields stay 0, so tax is
            // charged on the full subtotal.
            foreach (var item in _cart)
                invoice.Subtotal += item.Total;
                
            // The 0.14 here must stay in step with TaxPercent = 14 set above; a 100.00 subtotal
            // gives tax 14.00 and a total of 114.00.
            invoice.TaxAmount = Math.Round(invoice.Subtotal * 0.14, 2);
            invoice.Total = Math.Round(invoice.Subtotal + invoice.TaxAmount, 2);
            // Cash sales are recorded as fully paid, leaving nothing remaining.
            invoice.PaidAmount = invoice.Total;
            invoice.Remaining = 0;
            
            try
            {
                var salesRepo = new SalesRepository();
                // Passes the live cart list with the user and warehouse; the cart is cleared only
                // after this call returns.
                salesRepo.Create(invoice, _cart, _user.Id, _selectedWarehouse);

                MessageBox.Show($"تم حفظ الفاتورة بنجاح\nرقم الفاتورة: {invoice.InvoiceNumber}", "نجاح", MessageBoxButton.OK, MessageBoxImage.Information);
                
                _cart.Clear();
                cartGrid.ItemsSource = null;
                totalBlock.Text = "الإجمالي: 0.00";
                _customerBox.SelectedItem = null;
            }
            catch (Exception ex)
            {
                // Any exception thrown while saving lands here, and its message text is shown as
                // it is.
                MessageBox.Show("خطأ في حفظ الفاتورة: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
