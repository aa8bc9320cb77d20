/*
 * Shows event logs newest first in a data grid, filtered by event type and coloured by severity.
 * LoadList sorts on a worker thread, then on the UI thread it binds the list, reapplies the
 * current filter, scrolls to the top and recolours. Colouring reaches only rows whose containers
 * exist, so it runs again on every scroll. The toggle buttons pick the filter, and currentFilter
 * remembers it between loads, with -1 meaning all types.
 */
using ConciergeDatabase.v2.Events;
using VelraVia;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace ConciergeApplication
{
    /// <summary>
    /// Interaction logic for EventViewer.xaml
    /// </summary>
    public partial class EventViewer : UserControl
    {
        /// <summary>
        /// Last list handed to the grid as its DataContext; it is replaced on each load.
        /// </summary>
        List<EventLog> listLogs = new List<EventLog>();

        EventType currentFilter;
        public EventViewer()
        {
            InitializeComponent();
            // -1 is the marker for no filter. ApplyFilterForEvents and the All button both test
            // for it.
            currentFilter = (EventType)(-1);
        }
        /// <summary>
        /// Loads the application event logs for viewing by operators
        /// </summary>
        public async void LoadList(List<EventLog> eventLogs)
        {
            // A null list is ignored, and the grid keeps what it already shows.
            if (eventLogs != null)
            {
                await Task.Run(() =>
                {
                    listLogs = eventLogs;
                    // Ordering ascending and then reversing gives newest first. Entries with equal
                    // DateOccurred end up in the reverse of their input order.
                    listLogs = listLogs.OrderBy(x => x.DateOccurred).Reverse().ToList();

                    // Grid members may only be touched on the UI thread, so binding and styling go
                    // back through the dispatcher. Invoke blocks the worker until they finish.
                    this.Dispatcher.Invoke(() =>
                    {
                        dgEvents.DataContext = listLogs;

                        if (listLogs != null && listLogs.Count > 0)
                        {
                            if (dgEvents.Items.Count > 0)
                            {
                                try
                                {
                                    // The new list gets its own default view, so the remembered
                                    // filter has to be applied again. Any exception from
                                    // filtering, scrolling or colouring is swallowed.
                                    ApplyFilterForEvents(currentFilter);

                                    dgEvents.ScrollIntoView(dgEvents.Items[0]);

                                    ChangeRowColour();
                                }
                                catch (System.Exception)
                                {
                                }
                            }
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Yields the row container for each item in the grid's DataContext. Items whose row has
        /// not been generated, such as rows scrolled out of view under virtualisation, are skipped
        /// because ContainerFromItem returns null for them.
        /// </summary>
        public IEnumerable<DataGridRow> GetDataGridRows(DataGrid grid)
        {
            System.Collections.IEnumerable itemsSource = grid.DataContext as System.Collections.IEnumerable;
            if (null == itemsSource) yield break;
            foreach (var item in itemsSource)
            {
                if (grid.ItemContainerGenerator.ContainerFromItem(item) is DataGridRow row)
                    yield return row;
            }
        }

        /// <summary>
        /// Rows created or reused while scrolling need colouring, so every scroll change recolours
        /// the realised rows.
        /// </summary>
        private void dgRecentEvents_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ChangeRowColour();
        }

        /// <summary>
        /// changes the color of the datagrid row based on the severity level
        /// </summary>
        private void ChangeRowColour()
        {
            try
            {
                // ToList evaluates the lazy row sequence once, before any row is changed.
                var dataGridRows = GetDataGridRows(dgEvents).ToList();

                if (dataGridRows != null && dataGridRows.Count > 0)
                {
                    foreach (var dataGridRow in dataGridRows)
                    {
                        if (dataGridRow != null)
                        {
                            // A missing severity matches no case. Severities not listed keep the
                            // row's current colours.
                            switch ((dataGridRow.DataContext as EventLog).Severity)
                            {
                                case (int)SeverityLevel.Debug:
                                    dataGridRow.Foreground = Brushes.Black;
                                    dataGridRow.Background = new SolidColorBrush(Colors.Transparent);
                                    break;
                                case (int)SeverityLevel.Information:

                                    dataGridRow.Foreground = Brushes.Black;
                                    // Alpha 128 of 255 draws these backgrounds at about half
                                    // opacity, so what lies behind the row shows through.
                                    dataGridRow.Background = new SolidColorBrush(SetTransparency(128, Colors.LightBlue));

                                    break;
                                case (int)SeverityLevel.GeneralMessage:
                                    dataGridRow.Foreground = Brushes.Black;
                                    dataGridRow.Background = new SolidColorBrush(SetTransparency(128, Colors.LightGreen));
                                    break;
                                case (int)SeverityLevel.CallEvent:

                                    dataGridRow.Foreground = Brushes.Black;
                                    dataGridRow.Background = new SolidColorBrush(SetTransparency(128, Colors.YellowGreen));
                                    break;
                                case (int)SeverityLevel.GuardCall:

                                    dataGridRow.Foreground = Brushes.Black;
                                    dataGridRow.Background = new SolidColorBrush(SetTransparency(128, Colors.Yellow));
                                    break;
                                case (int)SeverityLevel.EmergencyResponse:

                                    dataGridRow.Foreground = Brushes.Black;
                                    dataGridRow.Background = new SolidColorBrush(SetTransparency(128, Colors.Orange));
                                    break;
                                case (int)SeverityLevel.SystemEvent:

                                    dataGridRow.Foreground = Brushes.Black;
                                    dataGridRow.Background = new SolidColorBrush(SetTransparency(128, Colors.OrangeRed));
                                    break;

                                case (int)SeverityLevel.Warning:

                                    // Warning, Alert and Error switch to white text for contrast
                                    // with the darker red and black backgrounds.
                                    dataGridRow.Foreground = Brushes.White;
                                    dataGridRow.Background = new SolidColorBrush(SetTransparency(128, Colors.Red));

                                    break;
                                case (int)SeverityLevel.Alert:
                                    dataGridRow.Foreground = Brushes.White;
                                    dataGridRow.Background = new SolidColorBrush(SetTransparency(128, Colors.DarkRed));

                                    break;

                                case (int)SeverityLevel.Error:

                                    dataGridRow.Foreground = Brushes.White;
                                    dataGridRow.Background = new SolidColorBrush(SetTransparency(128, Colors.Black));

                                    break;
                            }
                        }
                    }
                }
            }
            catch { }

        }
        /// <summary>
        /// Returns the colour with its alpha replaced by A and its red, green and blue kept.
        /// </summary>
        private static Color SetTransparency(byte A, Color color)
        {
            return Color.FromArgb(A, color.R, color.G, color.B);
        }
        /// <summary>
        /// Sets a predicate on the default view of the grid's ItemsSource; if that view is null,
        /// nothing happens. The predicate captures type, and assigning Filter replaces any earlier
        /// predicate rather than combining with it.
        /// </summary>
        public void ApplyFilterForEvents(EventType type)
        {
            ICollectionView defaultView = CollectionViewSource.GetDefaultView(dgEvents.ItemsSource);

            if (defaultView != null)
            {
                defaultView.Filter = (object e) =>
                {
                    var item = e as EventLog;

                    // -1 lets every item through. Otherwise an item passes only when its integer
                    // EventType equals the chosen type.
                    if ((int) type == -1)
                        return true;

                    if (item.EventType == (int)type)
                        return true;

                    return false;
                };
            }
        }

        /// <summary>
        /// Makes the six toggle buttons act as one group: all are cleared and the clicked one is
        /// checked. Its Tag then picks the filter.
        /// </summary>
        private void SortEventsByEventType_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //sort for events
            tgbAccessControlEvents.IsChecked = tgbAllEvents.IsChecked = tgbCallEvents.IsChecked = tgbMessageEvents.IsChecked = tgbResidentPanelEvents.IsChecked = tgbSystemEvents.IsChecked = false;

            (sender as ToggleButton).IsChecked = true;

            // The Tag "All" maps to the -1 marker. The filter is reapplied only when it differs
            // from the current one.
            if ((sender as ToggleButton).Tag.ToString() == "All")
            {
                if (currentFilter != (EventType)(-1))
                {
                    ApplyFilterForEvents((EventType)(-1));
                    currentFilter = (EventType)(-1);
                }

            }
            else
            {
                // Any other Tag must be an EventType member name, or Enum.Parse throws.
                var enumFilter = (EventType)System.Enum.Parse(typeof(EventType), (sender as ToggleButton).Tag.ToString());

                if (currentFilter != enumFilter)
                {
                    ApplyFilterForEvents(enumFilter);
                    currentFilter = enumFilter;
                }
            }
        }


    }
}
