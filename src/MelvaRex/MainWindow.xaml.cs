/*
 * Hosts the application shell: its constructor runs a modal login, then shows a greeting with the
 * role label, sets sidebar button visibility by role and swaps one view at a time into
 * ContentPanel. Navigation state is the current page name plus the active sidebar style, and every
 * view is built fresh with the logged-in user. Logout clears the remembered username and closes
 * the window, and the backup button copies the database to a timestamped file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using AlriLia.Domain.Models;
using AlriLia.Infrastructure.Data;
using AlriLia.Views;

namespace AlriLia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set only after a successful login; the greeting, the sidebar rules and every view read
        /// it, so it must be non-null before ShowMainInterface runs.
        /// </summary>
        private User _currentUser;
        /// <summary>
        /// Updated by NavigateTo on every navigation, including page names it does not recognise.
        /// </summary>
        private string _currentPage = "dashboard";

        public MainWindow()
        {
            InitializeComponent();
            CheckAuthentication();
        }

        /// <summary>
        /// Every path ends in the login dialog; a saved username only matters when it no longer
        /// matches a user, in which case it is cleared from settings first so later starts take the
        /// empty branch.
        /// </summary>
        private void CheckAuthentication()
        {
            string savedUser = Properties.Settings.Default.SavedUsername;
            if (string.IsNullOrEmpty(savedUser))
            {
                ShowLogin();
            }
            else
            {
                var userRepo = new UserRepository();
                _currentUser = userRepo.GetByUsername(savedUser);
                if (_currentUser == null)
                {
                    Properties.Settings.Default.SavedUsername = "";
                    Properties.Settings.Default.Save();
                    ShowLogin();
                }
                else
                {
                    ShowLogin();
                }
            }
        }

        private void ShowLogin()
        {
            // ShowDialog blocks the constructor until the dialog closes, so the main interface is
            // filled in before the window is shown; a cancelled or closed dialog shuts the
            // application down instead.
            var login = new LoginWindow();
            var result = login.ShowDialog();
            if (result == true)
            {
                _currentUser = login.LoggedInUser;
                ShowMainInterface();
            }
            else
            {
                Application.Current.Shutdown();
            }
        }

        private void ShowMainInterface()
        {
            LoginStatusText.Text = $"مرحباً، {_currentUser.FullName}  |  {RoleName(_currentUser.Role)}";
            UpdateSidebar();
            NavigateTo("dashboard");
        }

        private static string RoleName(string role)
        {
            // Comparison here is case-insensitive, and an unknown role is returned as given,
            // including null.
            switch ((role ?? "").ToLowerInvariant())
            {
                case "admin": return "مدير النظام";
                case "pharmacist": return "صيدلي";
                case "cashier": return "كاشير";
                case "accountant": return "محاسب";
                default: return role;
            }
        }

        private void UpdateSidebar()
        {
            // Baseline: every item visible except Users and Settings, which only the admin case
            // turns on; a role not listed in the switch keeps this baseline.
            MenuItemDashboard.Visibility = Visibility.Visible;
            MenuItemPOS.Visibility = Visibility.Visible;
            MenuItemItems.Visibility = Visibility.Visible;
            MenuItemBatches.Visibility = Visibility.Visible;
            MenuItemSales.Visibility = Visibility.Visible;
            MenuItemCustomers.Visibility = Visibility.Visible;
            MenuItemPurchases.Visibility = Visibility.Visible;
            MenuItemSuppliers.Visibility = Visibility.Visible;
            MenuItemAccounts.Visibility = Visibility.Visible;
            MenuItemReports.Visibility = Visibility.Visible;
            MenuItemUsers.Visibility = Visibility.Collapsed;
            MenuItemSettings.Visibility = Visibility.Collapsed;

            // Unlike RoleName, this switch is case-sensitive, so a role stored with different
            // casing gets the baseline menu.
            switch (_currentUser.Role)
            {
                case "admin":
                    MenuItemUsers.Visibility = Visibility.Visible;
                    MenuItemSettings.Visibility = Visibility.Visible;
                    break;
                // Pharmacist repeats the baseline and ends with the same ten visible items as any
                // unlisted role.
                case "pharmacist":
                    MenuItemUsers.Visibility = Visibility.Collapsed;
                    MenuItemSettings.Visibility = Visibility.Collapsed;
                    break;
                // Cashier is left with Dashboard and POS only.
                case "cashier":
                    MenuItemItems.Visibility = Visibility.Collapsed;
                    MenuItemBatches.Visibility = Visibility.Collapsed;
                    MenuItemSales.Visibility = Visibility.Collapsed;
                    MenuItemCustomers.Visibility = Visibility.Collapsed;
                    MenuItemPurchases.Visibility = Visibility.Collapsed;
                    MenuItemSuppliers.Visibility = Visibility.Collapsed;
                    MenuItemAccounts.Visibility = Visibility.Collapsed;
                    MenuItemReports.Visibility = Visibility.Collapsed;
                    MenuItemUsers.Visibility = Visibility.Collapsed;
                    MenuItemSettings.Visibility = Visibility.Collapsed;
                    break;
                // Accountant keeps Dashboard, Sales, Purchases, Suppliers, Accounts and Reports.
                case "accountant":
                    MenuItemItems.Visibility = Visibility.Collapsed;
                    MenuItemBatches.Visibility = Visibility.Collapsed;
                    MenuItemPOS.Visibility = Visibility.Collapsed;
                    MenuItemCustomers.Visibility = Visibility.Collapsed;
                    MenuItemUsers.Visibility = Visibility.Collapsed;
                    MenuItemSettings.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// NavigateTo itself does not check the role; hiding a sidebar button is what keeps its
        /// click handler from being raised.
        /// </summary>
        private void NavigateTo(string page)
        {
            _currentPage = page;
            // The old view is removed and all buttons reset to the normal style before the new one
            // is highlighted, so exactly one item is marked active; an unrecognised page name
            // leaves the panel empty with nothing highlighted.
            ContentPanel.Children.Clear();
            ClearMenuActive();

            switch (page)
            {
                case "dashboard":
                    SetMenuActive(MenuItemDashboard);
                    LoadDashboard();
                    break;
                case "pos":
                    SetMenuActive(MenuItemPOS);
                    LoadPOS();
                    break;
                case "items":
                    SetMenuActive(MenuItemItems);
                    LoadItems();
                    break;
                case "batches":
                    SetMenuActive(MenuItemBatches);
                    LoadBatches();
                    break;
                case "sales":
                    SetMenuActive(MenuItemSales);
                    LoadSales();
                    break;
                case "customers":
                    SetMenuActive(MenuItemCustomers);
                    LoadCustomers();
                    break;
                case "purchases":
                    SetMenuActive(MenuItemPurchases);
                    LoadPurchases();
                    break;
                case "suppliers":
                    SetMenuActive(MenuItemSuppliers);
                    LoadSuppliers();
                    break;
                case "accounts":
                    SetMenuActive(MenuItemAccounts);
                    LoadAccounts();
                    break;
                case "reports":
                    SetMenuActive(MenuItemReports);
                    LoadReports();
                    break;
                case "users":
                    SetMenuActive(MenuItemUsers);
                    LoadUsers();
                    break;
                case "settings":
                    SetMenuActive(MenuItemSettings);
                    LoadSettings();
                    break;
            }
        }

        private void ClearMenuActive()
        {
            // Lists all twelve sidebar buttons; a button left out of this array would keep its
            // active style after navigating away.
            foreach (var btn in new[] { MenuItemDashboard, MenuItemPOS, MenuItemItems, MenuItemBatches,
                MenuItemSales, MenuItemCustomers, MenuItemPurchases, MenuItemSuppliers,
                MenuItemAccounts, MenuItemReports, MenuItemUsers, MenuItemSettings })
            {
                // FindResource throws if the style key cannot be found anywhere in the resource
                // lookup chain.
                btn.Style = (Style)FindResource("SidebarItemStyle");
            }
        }

        private void SetMenuActive(Button btn)
        {
            btn.Style = (Style)FindResource("SidebarItemActiveStyle");
        }

        /// <summary>
        /// Each call constructs a new view, so returning to a page rebuilds it rather than
        /// restoring its earlier state.
        /// </summary>
        private void LoadDashboard() { ContentPanel.Children.Add(new DashboardView(_currentUser)); }
        private void LoadPOS() { ContentPanel.Children.Add(new POSView(_currentUser)); }
        private void LoadItems() { ContentPanel.Children.Add(new ItemsView(_currentUser)); }
        private void LoadBatches() { ContentPanel.Children.Add(new BatchesView(_currentUser)); }
        private void LoadSales() { ContentPanel.Children.Add(new SalesView(_currentUser)); }
        private void LoadCustomers() { ContentPanel.Children.Add(new CustomersView(_currentUser)); }
        private void LoadPurchases() { ContentPanel.Children.Add(new PurchasesView(_currentUser)); }
        private void LoadSuppliers() { ContentPanel.Children.Add(new SuppliersView(_currentUser)); }
        private void LoadAccounts() { ContentPanel.Children.Add(new AccountsView(_currentUser)); }
        private void LoadReports() { ContentPanel.Children.Add(new ReportsView(_currentUser)); }
        private void LoadUsers() { ContentPanel.Children.Add(new UsersView(_currentUser)); }
        private void LoadSettings() { ContentPanel.Children.Add(new SettingsView(_currentUser)); }

        /// <summary>
        /// Click handlers wired from XAML; each maps one sidebar button to its page name.
        /// </summary>
        private void OnDashboardClick(object sender, RoutedEventArgs e) { NavigateTo("dashboard"); }
        private void OnPOSClick(object sender, RoutedEventArgs e) { NavigateTo("pos"); }
        private void OnItemsClick(object sender, RoutedEventArgs e) { NavigateTo("items"); }
        private void OnBatchesClick(object sender, RoutedEventArgs e) { NavigateTo("batches"); }
        private void OnSalesClick(object sender, RoutedEventArgs e) { NavigateTo("sales"); }
        private void OnCustomersClick(object sender, RoutedEventArgs e) { NavigateTo("customers"); }
        private void OnPurchasesClick(object sender, RoutedEventArgs e) { NavigateTo("purchases"); }
        private void OnSuppliersClick(object sender, RoutedEventArgs e) { NavigateTo("suppliers"); }
        private void OnAccountsClick(object sender, RoutedEventArgs e) { NavigateTo("accounts"); }
        private void OnReportsClick(object sender, RoutedEventArgs e) { NavigateTo("reports"); }
        private void OnUsersClick(object sender, RoutedEventArgs e) { NavigateTo("users"); }
        private void OnSettingsClick(object sender, RoutedEventArgs e) { NavigateTo("settings"); }

        private void OnLogoutClick(object sender, RoutedEventArgs e)
        {
            // Clearing the saved username makes CheckAuthentication take its empty branch on the
            // next start.
            _currentUser = null;
            Properties.Settings.Default.SavedUsername = "";
            Properties.Settings.Default.Save();
            Close();
        }

        private void OnBackupClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string dir = SQLiteConnection.DefaultBackupDirectory();
                // CreateDirectory does nothing when the folder already exists; the file name
                // carries the time to the second in yyyyMMdd-HHmmss form.
                System.IO.Directory.CreateDirectory(dir);
                string dest = System.IO.Path.Combine(
                    dir, "melvarex-backup-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".db");
                SQLiteConnection.BackupFileTo(dest);
                // The success message gives the backup path and explains that restoring means
                // closing the program and copying this file over data\alrilia.db in the program
                // folder.
                MessageBox.Show(this,
                    "تم إنشاء النسخة الاحتياطية بنجاح:" + Environment.NewLine + dest + Environment.NewLine + Environment.NewLine +
                    "لاستعادة البيانات لاحقاً: أغلق البرنامج ثم انسخ هذا الملف فوق" + Environment.NewLine +
                    "data\\alrilia.db داخل مجلد البرنامج.",
                    "MelvaRex", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Backup errors are shown to the user but are not written to error.log.
                MessageBox.Show(this, "تعذر إنشاء النسخة الاحتياطية:" + Environment.NewLine + ex.Message,
                    "MelvaRex", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
