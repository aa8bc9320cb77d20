namespace VelraVia.MessageBox
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SoltedexTextEntryBoxV2.xaml
    /// </summary>
    public partial class SoltedexTextEntryBoxV2 : Window
    {
        /// <summary>
        /// The text typed in each field, keyed by the field's label; filled when OK is pressed.
        /// </summary>
        public Dictionary<string, string> ReturnedTextEntryValues { get; } = new Dictionary<string, string>();

        public SoltedexTextEntryBoxV2(string title, string message, bool cancellable, string[] fields)
            : this(title, title, message, cancellable, fields)
        {
        }

        public SoltedexTextEntryBoxV2(string title, string message, bool cancellable, string[] fields, double opacity)
            : this(title, title, message, cancellable, fields)
        {
            this.Opacity = opacity;
        }

        /// <summary>
        /// One labelled text box per field; without cancellable only OK closes the box.
        /// </summary>
        public SoltedexTextEntryBoxV2(string windowTitle, string title, string message, bool cancellable, string[] fields)
        {
            this.InitializeComponent();

            this.Title = windowTitle;
            this.txtMbTitle.Text = title;
            this.txtMbContent.Text = message;
            this.btnCancel.Visibility = cancellable ? Visibility.Visible : Visibility.Collapsed;
            foreach (string field in fields)
            {
                this.spFields.Children.Add(new Label { Content = field });
                this.spFields.Children.Add(new TextBox { Tag = field });
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            foreach (TextBox box in this.spFields.Children.OfType<TextBox>())
            {
                this.ReturnedTextEntryValues[(string)box.Tag] = box.Text;
            }
            this.DialogResult = true;
        }
    }
}
