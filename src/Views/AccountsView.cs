/*
 * Shows cashboxes in a left grid and, in a wider right grid, the transactions of one cashbox. On
 * load it picks the first cashbox returned, and each later row selection reloads the right grid
 * for the chosen cashbox. Every load creates a fresh CashboxRepository. A data error shows a
 * message box and leaves the grids as they were.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AlriLia.Infrastructure.Data;
using AlriLia.Domain.Models;

namespace AlriLia.Views
{
    public class AccountsView : UserControl
    {
        private User _user;
        private DataGrid _dataGrid;
        private DataGrid _transactionsGrid;
        /// <summary>
        /// Id of the cashbox whose transactions were last requested, set on load and on each
        /// selection.
        /// </summary>
        private int _selectedCashboxId;

        public AccountsView(User user)
        {
            _user = user;
            InitializeComponent();
            // Runs after InitializeComponent because it fills the grids that method creates.
            LoadData();
        }

        private void InitializeComponent()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            // Cashboxes
            var leftPanel = new StackPanel { Margin = new Thickness(0, 0, 16, 0) };
            var cashboxTitle = new TextBlock { Text = "الصناديق", FontSize = 16, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 12) };
            _dataGrid = new DataGrid
            {
                Style = (Style)FindResource("DataGridStyle"),
                AutoGenerateColumns = false,
                IsReadOnly = true,
                Height = 300
            };
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "اسم الصندوق", Binding = new System.Windows.Data.Binding("Name"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "النوع", Binding = new System.Windows.Data.Binding("Type"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dataGrid.Columns.Add(new DataGridTextColumn { Header = "الرصيد", Binding = new System.Windows.Data.Binding("CurrentBalance"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dataGrid.SelectionChanged += OnCashboxSelected;
            leftPanel.Children.Add(cashboxTitle);
            leftPanel.Children.Add(_dataGrid);

            // Transactions
            var rightPanel = new StackPanel();
            var transTitle = new TextBlock { Text = "الحركات المالية", FontSize = 16, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 12) };
            _transactionsGrid = new DataGrid { Style = (Style)FindResource("DataGridStyle"), AutoGenerateColumns = false, IsReadOnly = true };
            _transactionsGrid.Columns.Add(new DataGridTextColumn { Header = "النوع", Binding = new System.Windows.Data.Binding("Type"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _transactionsGrid.Columns.Add(new DataGridTextColumn { Header = "المبلغ", Binding = new System.Windows.Data.Binding("Amount"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _transactionsGrid.Columns.Add(new DataGridTextColumn { Header = "الوصف", Binding = new System.Windows.Data.Binding("Description"), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
            _transactionsGrid.Columns.Add(new DataGridTextColumn { Header = "التاريخ", Binding = new System.Windows.Data.Binding("TransactionDate"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            rightPanel.Children.Add(transTitle);
            rightPanel.Children.Add(_transactionsGrid);

            Grid.SetColumn(leftPanel, 0);
            Grid.SetColumn(rightPanel, 1);
            grid.Children.Add(leftPanel);
            grid.Children.Add(rightPanel);
            this.Content = grid;
        }

        private void LoadData()
        {
            try
            {
                var repo = new CashboxRepository();
                var cashboxes = repo.GetAll();
                _dataGrid.ItemsSource = cashboxes;
                // With no cashboxes, no transactions are requested and the right grid stays empty.
                if (cashboxes.Count > 0)
                {
                    _selectedCashboxId = cashboxes[0].Id;
                    LoadTransactions(_selectedCashboxId);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OnCashboxSelected(object sender, SelectionChangedEventArgs e)
        {
            var cashbox = _dataGrid.SelectedItem as Cashbox;
            // Null when the selection is cleared, so the right grid keeps its last list.
            if (cashbox != null)
            {
                _selectedCashboxId = cashbox.Id;
                LoadTransactions(cashbox.Id);
            }
        }

        private void LoadTransactions(int cashboxId)
        {
            try
            {
                var repo = new CashboxRepository();
                _transactionsGrid.ItemsSource = repo.GetTransactions(cashboxId, 50);
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
