/*
 * Declares the field descriptions and the modal form that turns them into input boxes, collects
 * their text and passes it to the caller's save callback.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace AlriLia.Views
{
    public class FieldDef
    {
        public string Label { get; set; }
        public string Name { get; set; }
        public bool Required { get; set; }
        public bool IsPassword { get; set; }
    }

    /// <summary>
    /// A modal form: a label and a box for each field. OK hands every field's text, keyed by its name,
    /// to the callback, and closes when the callback returns true.
    /// </summary>
    public class SimpleDialog : Window
    {
        private readonly FieldDef[] _fields;
        private readonly Func<Dictionary<string, string>, bool> _onSave;
        /// <summary>
        /// Maps each field's Name to its TextBox or PasswordBox. If two fields share a name, only
        /// the last box is kept here, although both still appear on screen.
        /// </summary>
        private readonly Dictionary<string, Control> _boxes = new Dictionary<string, Control>();

        public SimpleDialog(string title, FieldDef[] fields, Func<Dictionary<string, string>, bool> onSave)
        {
            _fields = fields;
            _onSave = onSave;
            Title = title;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            FlowDirection = FlowDirection.RightToLeft;
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var panel = new StackPanel { Margin = new Thickness(20) };
            foreach (var field in _fields)
            {
                panel.Children.Add(new TextBlock { Text = field.Label, Margin = new Thickness(0, 0, 0, 4) });
                Control box = field.IsPassword
                    ? (Control)new PasswordBox { Style = (Style)FindResource("PasswordBoxStyle") }
                    : new TextBox { Style = (Style)FindResource("TextBoxStyle") };
                box.Margin = new Thickness(0, 0, 0, 10);
                _boxes[field.Name] = box;
                panel.Children.Add(box);
            }

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
            var okBtn = new Button { Content = "حفظ", Style = (Style)FindResource("PrimaryButtonStyle"), IsDefault = true, Margin = new Thickness(0, 0, 8, 0) };
            okBtn.Click += (s, e) => Save();
            var cancelBtn = new Button { Content = "إلغاء", Style = (Style)FindResource("SecondaryButtonStyle"), IsCancel = true };
            buttons.Children.Add(okBtn);
            buttons.Children.Add(cancelBtn);
            panel.Children.Add(buttons);

            Content = panel;
        }

        private void Save()
        {
            var values = new Dictionary<string, string>();
            foreach (var field in _fields)
            {
                var box = _boxes[field.Name];
                string text = box is PasswordBox ? ((PasswordBox)box).Password : ((TextBox)box).Text;
                // Whitespace-only text fails a required field. Text that passes goes into values
                // unchanged, with any surrounding spaces kept.
                if (field.Required && string.IsNullOrWhiteSpace(text))
                {
                    MessageBox.Show("يرجى ملء الحقل: " + field.Label, "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    box.Focus();
                    return;
                }
                values[field.Name] = text;
            }
            // The dialog closes only when the callback returns true. Setting DialogResult ends
            // ShowDialog, which then returns true to the caller.
            if (_onSave(values))
                DialogResult = true;
        }
    }
}
