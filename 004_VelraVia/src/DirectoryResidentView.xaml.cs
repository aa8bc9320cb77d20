/*
 * Displays one directory row for a resident: plot, first name and surname, a coloured status
 * marker, a do-not-disturb icon, an optional selection toggle and per-row action buttons (call,
 * message, elevator, open door, set). Callers build a row with the four-argument constructor,
 * switch parts on or off through the Show/Hide and Enable/Disable methods, and push live state
 * through MonitorStatus and DoNotDisturb. The set button, the selection toggle and every other
 * button's Show/Hide method all write one width to stack2, so whichever of those methods runs last
 * decides that width. Each button's Tag carries the data that identifies the resident.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace VelraVia
{
    public partial class DirectoryResidentView : UserControl
    {
        /// <summary>
        /// Full width for stack2 when neither the set button nor the selection toggle is shown;
        /// ShowSingleSelection subtracts 200 (giving 1150) and ShowCheckbox subtracts 95 (giving
        /// 1255) to make room.
        /// </summary>
        private int _width = 1350;
        /// <summary>
        /// None (-1) means no marker. The other values start at 0 with NoConnection and each maps
        /// to one fill colour in MonitorStatus; the names the program sets stand for the same states.
        /// </summary>
        public enum MonitorStatusType
        {
            None = -1, NoConnection = 0, ServiceCommand, Connected, Ringing, InCall, MonitoringDoor,
            Unknown = None, Offline = NoConnection, Inactive = NoConnection, Pending = ServiceCommand,
            Idle = Connected, Active = Connected, Talking = InCall, Monitoring = MonitoringDoor
        };
        /// <summary>
        /// Kept for callers to record an earlier state; the MonitorStatus setter never updates it.
        /// </summary>
        public MonitorStatusType PreviousMonitorStatus { get; set; } = MonitorStatusType.NoConnection;
        /// <summary>
        /// Storing a value also repaints the monitorStatus shape with a new brush. Aliases share
        /// the underlying numbers, so setting Idle or Active lands in the Connected case and paints
        /// LimeGreen.
        /// </summary>
        public MonitorStatusType MonitorStatus
        {
            get
            {
                return _monitorStatus;
            }
            set
            {
                // A value outside the seven numbers listed (for example an integer such as 9 cast
                // to the enum) matches no case, so both the stored status and the current fill
                // stay as they were.
                switch (value)
                {
                    case MonitorStatusType.None:
                        _monitorStatus = value;
                        // Transparent rather than hidden, so the marker keeps its place in the
                        // layout.
                        monitorStatus.Fill = new SolidColorBrush(Colors.Transparent);
                        break;
                    case MonitorStatusType.NoConnection:
                        _monitorStatus = value;
                        monitorStatus.Fill = new SolidColorBrush(Colors.Red);
                        break;
                    case MonitorStatusType.ServiceCommand:
                        _monitorStatus = value;
                        monitorStatus.Fill = new SolidColorBrush(Colors.Orange);
                        break;
                    case MonitorStatusType.Connected:
                        _monitorStatus = value;
                        monitorStatus.Fill = new SolidColorBrush(Colors.LimeGreen);
                        break;
                    case MonitorStatusType.Ringing:
                        _monitorStatus = value;
                        monitorStatus.Fill = new SolidColorBrush(Colors.BlueViolet);
                        break;
                    case MonitorStatusType.InCall:
                        _monitorStatus = value;
                        monitorStatus.Fill = new SolidColorBrush(Colors.DeepSkyBlue);
                        break;
                    case MonitorStatusType.MonitoringDoor:
                        _monitorStatus = value;
                        monitorStatus.Fill = new SolidColorBrush(Colors.Goldenrod);
                        break;
                }
            }
        }

        public bool DoNotDisturb
        {
            get { return _DoNotDisturb; }
            set
            {
                _DoNotDisturb = value;
                // Hidden rather than Collapsed, so the row keeps the icon's space and does not
                // shift when the flag changes.
                imgDnd.Visibility = _DoNotDisturb ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// This and the four properties below expose the named XAML buttons; a setter only rebinds
        /// the field, and the button already in the visual tree stays in place with its handlers.
        /// </summary>
        public Button ButtonElevator
        {
            get { return btnCallElevator; }
            set { btnCallElevator = value; }
        }
        public Button ButtonCall
        {
            get { return btnCallResident; }
            set { btnCallResident = value; }
        }
        public Button ButtonOpenDoor
        {
            get { return btnOpenDoor; }
            set { btnOpenDoor = value; }
        }
        public Button ButtonMessage
        {
            get { return btnMessageResident; }
            set { btnMessageResident = value; }
        }
        public Button ButtonSet
        {
            get { return btnSet; }
            set { btnSet = value; }
        }
        /// <summary>
        /// Copied into btnSet.Tag only when ShowSingleSelection runs, so a later change here
        /// reaches the button only after that method is called again.
        /// </summary>
        public object storedData { get; set; } = null;
        /// <summary>
        /// Reads IsChecked.Value, so the toggle must hold true or false; a null (indeterminate)
        /// state would make the getter throw InvalidOperationException.
        /// </summary>
        public bool isSelected
        {
            get { return tgSelected.IsChecked.Value; }
            set { tgSelected.IsChecked = value; }
        }
        /// <summary>
        /// Starts at 0, which is NoConnection; the parameterless constructor does not paint the
        /// marker, because only the setter does that.
        /// </summary>
        private MonitorStatusType _monitorStatus;

        private bool _DoNotDisturb = false;

        public DirectoryResidentView()
        {
            InitializeComponent();
        }
        public DirectoryResidentView(string plot, string firstname, string surname, object tag)
        {
            InitializeComponent();
            lblPlot.Content = plot;
            // The call, message, elevator and open-door buttons all receive the same tag, so
            // whichever is clicked, its Tag identifies the same resident; btnSet gets its tag from
            // storedData instead.
            btnOpenDoor.Tag = btnCallElevator.Tag = btnCallResident.Tag = btnMessageResident.Tag = tag;
            lblFirstname.Text = firstname;
            lblSurname.Text = surname;
            imgDnd.Visibility = Visibility.Hidden;
            // Goes through the setter so the marker is painted red at once.
            MonitorStatus = MonitorStatusType.NoConnection;
        }
        public void ShowSingleSelection()
        {
            btnSet.Visibility = Visibility.Visible;
            stack2.Width = _width-200;
            btnSet.Tag = storedData;
        }
        public void HideSingleSelection()
        {
            btnSet.Visibility = Visibility.Hidden;
            stack2.Width = _width;
        }
        /// <summary>
        /// Like every button Show/Hide method below, this resets stack2 to the full width and
        /// undoes any narrowing from ShowSingleSelection or ShowCheckbox.
        /// </summary>
        public void ShowCallButton()
        {
            gridCall.Visibility = sepCall.Visibility = Visibility.Visible;
            stack2.Width = _width;
        }
        public void HideCallButton()
        {
            gridCall.Visibility = sepCall.Visibility = Visibility.Hidden;
            stack2.Width = _width;

        }
        public void ShowMessageButton()
        {
            gridMessage.Visibility = sepMessage.Visibility = Visibility.Visible;
            stack2.Width = _width;

        }
        public void HideMessageButton()
        {
            gridMessage.Visibility = sepMessage.Visibility = Visibility.Hidden;
            stack2.Width = _width;
        }
        public void ShowElevatorButton()
        {
            gridElevator.Visibility = sepElevator.Visibility = Visibility.Visible;
            stack2.Width = _width;
        }
        public void HideElevatorButton()
        {
            gridElevator.Visibility = sepElevator.Visibility = Visibility.Hidden;
            stack2.Width = _width;
        }
        public void ShowOpenDoorButton()
        {
            gridOpenDoor.Visibility = sepOpenDoor.Visibility = Visibility.Visible;
            stack2.Width = _width;
        }
        public void HideOpenDoorButton()
        {
            gridOpenDoor.Visibility = sepOpenDoor.Visibility = Visibility.Hidden;
            stack2.Width = _width;
        }
        /// <summary>
        /// Enables only the call button and disables messaging; none of the Enable/Disable methods
        /// touch the elevator, open-door or set buttons.
        /// </summary>
        public void EnableCallQuickButtons()
        {
            btnCallResident.IsEnabled = true;
            btnMessageResident.IsEnabled = false;
        }
        public void EnableMessageQuickButtons()
        {
            btnCallResident.IsEnabled = false;
            btnMessageResident.IsEnabled = true;
        }
        public void EnableQuickButtons()
        {
            btnCallResident.IsEnabled = btnMessageResident.IsEnabled = true;
        }
        public void DisableQuickButtons()
        {
            btnCallResident.IsEnabled = btnMessageResident.IsEnabled = false;
        }
        /// <summary>
        /// Resetting IsChecked to false fires Unchecked if the toggle was ticked, which clears the
        /// tick mark, so a shown or hidden toggle always starts unselected.
        /// </summary>
        public void ShowCheckbox()
        {
            tgSelected.IsChecked = false;
            tgSelected.Visibility = Visibility.Visible;
            stack2.Width = _width - 95;
        }
        public void HideCheckbox()
        {
            tgSelected.IsChecked = false;
            tgSelected.Visibility = Visibility.Hidden;
            stack2.Width = _width;
        }

        /// <summary>
        /// Shows the tick as the toggle's content; together with the Unchecked handler this keeps
        /// the label in step with IsChecked.
        /// </summary>
        private void tgSelected_Checked(object sender, RoutedEventArgs e)
        {
            tgSelected.Content = "✔";
        }
        private void tgSelected_Unchecked(object sender, RoutedEventArgs e)
        {
            tgSelected.Content = "";
        }

    }
}
