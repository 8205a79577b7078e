/*
 * Builds a dashboard of three figure cards above a grid of batches expiring within 30 days. The
 * cards are today's invoice count, today's sales total and the number of items. Each card hands
 * its value TextBlock back through an out parameter into a field. LoadData fills those fields and
 * the grid, and only the constructor calls it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using AlriLia.Infrastructure.Data;
using AlriLia.Domain.Models;

namespace AlriLia.Views
{
    public class DashboardView : UserControl
    {
        private User _user;
        private TextBlock _salesCountBlock;
        private TextBlock _salesTotalBlock;
        private TextBlock _itemsCountBlock;
        private DataGrid _expiringGrid;

        public DashboardView(User user)
        {
            _user = user;
            InitializeComponent();
            LoadData();
        }

        private void InitializeComponent()
        {
            var panel = new StackPanel();

            var cards = new UniformGrid { Columns = 3, Margin = new Thickness(0, 0, 0, 20) };
            cards.Children.Add(CreateCard("فواتير اليوم", out _salesCountBlock));
            cards.Children.Add(CreateCard("مبيعات اليوم", out _salesTotalBlock));
            cards.Children.Add(CreateCard("عدد الأصناف", out _itemsCountBlock));
            panel.Children.Add(cards);

            panel.Children.Add(new TextBlock { Text = "تشغيلات تنتهي صلاحيتها خلال 30 يوماً", FontSize = 16, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 12) });
            _expiringGrid = BatchesView.CreateBatchesGrid(this);
            panel.Children.Add(_expiringGrid);

            Content = panel;
        }

        /// <summary>
        /// Returns a styled card with the title above a large value block that starts empty. The
        /// caller keeps valueBlock so it can set the text later.
        /// </summary>
        private Border CreateCard(string title, out TextBlock valueBlock)
        {
            var border = new Border { Style = (Style)FindResource("CardStyle"), Background = (Brush)FindResource("WhiteColor"), Margin = new Thickness(0, 0, 12, 0) };
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = title, FontSize = 14 });
            valueBlock = new TextBlock { FontSize = 24, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("PrimaryColor"), Margin = new Thickness(0, 8, 0, 0) };
            panel.Children.Add(valueBlock);
            border.Child = panel;
            return border;
        }

        private void LoadData()
        {
            try
            {
                var todaysInvoices = new SalesRepository().GetForDay(DateTime.Today);
                _salesCountBlock.Text = todaysInvoices.Count.ToString();
                // Adds up the Total of each of today's invoices and formats the sum with two
                // decimals. For example, totals of 12.5 and 7 give "19.50", and a day with no
                // invoices gives "0.00".
                _salesTotalBlock.Text = todaysInvoices.Sum(i => i.Total).ToString("0.00");
                _itemsCountBlock.Text = new ItemRepository().GetAll().Count.ToString();
                _expiringGrid.ItemsSource = new BatchRepository().GetExpiringWithin(30);
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
