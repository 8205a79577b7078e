/*
 * Shows a column of six report buttons. Each click passes that button's caption to GenerateReport,
 * which only shows an information message naming it.
 */
using System.Windows;
using System.Windows.Controls;
using AlriLia.Infrastructure.Data;
using AlriLia.Domain.Models;

namespace AlriLia.Views
{
    public class ReportsView : UserControl
    {
        private User _user;

        public ReportsView(User user)
        {
            _user = user;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var panel = new StackPanel { Margin = new Thickness(20) };
            var title = new TextBlock { Text = "التقارير", FontSize = 20, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 20) };
            panel.Children.Add(title);

            var reports = new[]
            {
                "تقرير المبيعات اليومي",
                "تقرير المبيعات الشهري",
                "تقرير المشتريات",
                "تقرير المخزون",
                "تقرير الصلاحية",
                "التقرير المالي"
            };

            foreach (var report in reports)
            {
                var btn = new Button
                {
                    Content = report,
                    Style = (Style)FindResource("SecondaryButtonStyle"),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(0, 4, 0, 4),
                    Padding = new Thickness(20, 10, 20, 10),
                    HorizontalContentAlignment = HorizontalAlignment.Right
                };
                btn.Click += (s, e) => GenerateReport(report);
                panel.Children.Add(btn);
            }

            this.Content = panel;
        }

        private void GenerateReport(string reportType)
        {
            MessageBox.Show($"سيتم إنشاء تقرير: {reportType}\n(في النسخة الكاملة)", "قريباً", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
