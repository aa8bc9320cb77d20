namespace VelraVia.Debug
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Writer meant to be installed in place of console output; each instance opens its own console
    /// window.
    /// </summary>
    public class TextBoxStreamWriter : TextWriter
    {
        private ConsoleRedirection _console;

        public TextBoxStreamWriter()
        {
            this._console = new ConsoleRedirection();
            this._console.Show();
        }

        public override void Write(char value)
        {
            this.Write(value.ToString());
        }

        // When the Text is written to the TextWriter, sent it to the console window
        public override void Write(string value)
        {
            this._console.AddItemToConsole(value, Colors.White);
        }

        public override void WriteLine(string value)
        {
            this.Write(value);
        }

        // When asked for the Encoding - just return
        // UTF8 since the console window handles Unicode strings
        public override Encoding Encoding
        {
            get
            {
                return Encoding.UTF8;
            }
        }
    }

    /// <summary>
    /// Interaction logic for ConsoleRedirection.xaml
    /// </summary>
    public partial class ConsoleRedirection : Window
    {
        public ConsoleRedirection()
        {
            this.InitializeComponent();
        }

        public void AddItemToConsole(string item, Color colour)
        {
            this.lbConsole.Items.Insert(0, new Label() { Content = "[" + DateTime.Now.ToString() + "]\t" + item, Foreground = new SolidColorBrush(colour) });
        }

        private void lbConsole_LayoutUpdated(object sender, EventArgs e)
        {
            // Newest items are at index 0, so the oldest is removed, one per layout pass, until
            // 100 remain.
            if (this.lbConsole.Items.Count > 100)
            {
                this.lbConsole.Items.RemoveAt(this.lbConsole.Items.Count - 1);
            }
        }
    }
}
