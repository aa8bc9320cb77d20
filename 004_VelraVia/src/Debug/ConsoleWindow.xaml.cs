/*
 * Shows timestamped, coloured log lines in a list with the newest at the top, keeping at most
 * MaxStoredItems of them. UpdateAlarmStatus formats alarm values into a red line through the same
 * path.
 */
namespace VelraVia.Debug
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for ConsoleWindow.xaml
    /// </summary>
    public partial class ConsoleWindow : Window
    {
        private int maxStoredItems = 500;
        public int MaxStoredItems { get { return this.maxStoredItems; } set { this.maxStoredItems = value; } }

        public ConsoleWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The method is async void, so callers return at the first delay instead of waiting for
        /// trimming. Each line goes in at index 0, so the oldest line is always at the bottom,
        /// where removal happens.
        /// </summary>
        public async void AddItemToConsole(string item, Color colour)
        {
            this.lbConsole.Items.Insert(0, new Label() { Content = "[" + DateTime.Now.ToString() + "]\t" + item, Foreground = new SolidColorBrush(colour) });
            if (this.lbConsole.Items.Count > maxStoredItems)
            {
                // The count is checked again on each pass, so lines added during a delay are
                // trimmed as well. Example: after lowering MaxStoredItems from 500 to 400, the
                // next added line starts removing 101 lines, one per 100 ms, over about 10
                // seconds.
                while (this.lbConsole.Items.Count > maxStoredItems)
                {
                    this.lbConsole.Items.RemoveAt(this.lbConsole.Items.Count - 1);
                    await Task.Delay(100);
                }
            }
        }

        /// <summary>
        /// Lists an intercom alarm; -1 is a value the alarm did not give.
        /// </summary>
        public void UpdateAlarmStatus(int zone, int sensor, int state)
        {
            this.AddItemToConsole($"Alarm - Zone: {zone} - Sensor: {sensor} - State: {state}", Colors.Red);
        }
    }
}
