/*
 * Shows one camera feed as a row that can be switched into edit mode, keeps the feed's settings in
 * a FeedInfo object, and reports saves and removals to its owner through two events carrying the
 * feed ID. Pressing Edit stores the door flag, reveals the door panel and unlocks the name and URL
 * boxes. Save validates the inputs, copies them into Feed and raises EditButtonClicked with the
 * feed ID. Cancel refills the boxes from Feed and raises the same event with -999. The toggle
 * handlers write Feed.isDoor as the toggle changes, before Save is pressed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VelraVia.MessageBox;

namespace VelraVia
{
    /// <summary>
    /// Interaction logic for CameraFeedView.xaml
    /// </summary>
    public partial class CameraFeedView : UserControl
    {
        /// <summary>
        /// Holds the values last saved; while editing, the boxes can differ from it, and Cancel
        /// reads it back.
        /// </summary>
        public FeedInfo Feed { get; private set; }

        /// <summary>
        /// Door flag taken when Edit is pressed, so Cancel can put the toggle back even though the
        /// toggle handlers have already changed Feed.isDoor.
        /// </summary>
        private bool _wasDoor;

        /// <summary>
        /// Raised with the feed ID after a successful save, or with -999 after Cancel, so handlers
        /// must check the value to tell the two apart.
        /// </summary>
        public event EventHandler<int> EditButtonClicked;

        public event EventHandler<int> RemoveButtonClicked;

        protected virtual void OnEditClicked(int e)
        {
            // Copying the delegate into a local before the null check means a handler removed
            // between the check and the call cannot cause a null call.
            EventHandler<int> edit = EditButtonClicked;
            if (edit != null)
            {
                edit.Invoke(this, e);
            }
        }

        protected virtual void OnRemoveClicked(int e)
        {
            EventHandler<int> remove = RemoveButtonClicked;
            if (remove != null)
            {
                remove.Invoke(this, e);
            }
        }

        /// <summary>
        /// With this form, Feed keeps default values (ID 0, null Uri, isDoor false) and no boxes
        /// are filled.
        /// </summary>
        public CameraFeedView()
        {
            InitializeComponent();

            this.Feed = new FeedInfo();
            this.Loaded += new RoutedEventHandler(CameraFeedView_Loaded);
        }

        /// <summary>
        /// Starts in read-only view mode with the door panel and its separator collapsed; the
        /// buttons get their handlers here.
        /// </summary>
        private void CameraFeedView_Loaded(object sender, RoutedEventArgs e)
        {
            this.spExtraInfo.Visibility = Visibility.Collapsed;
            this.sep.Visibility = Visibility.Collapsed;
            this.btnEditFeed.Click += new RoutedEventHandler(this.BtnEditFeed_Click);
            this.btnRemoveFeed.Click += new RoutedEventHandler(this.BtnRemoveFeed_Click);
        }

        /// <summary>
        /// Null door arguments become false and -1, and a -1 port or door number is shown as an
        /// empty box.
        /// </summary>
        public CameraFeedView(int id, Uri uri, string description, bool? isDoor = null, string doorIpAddress = "", int? doorPort = null, int? doorNumber = null)
        {
            InitializeComponent();
            try
            {
                this.Feed = new FeedInfo();
                this.Feed.FeedID = id;
                this.Feed.Uri = uri;
                this.Feed.Description = description;
                this.Feed.isDoor = isDoor ?? false;
                this.Feed.DoorIpAddress = doorIpAddress;
                this.Feed.DoorPort = doorPort ?? -1;
                this.Feed.DoorNumber = doorNumber ?? -1;
                this.tbCameraName.Text = description;
                this.tbFeedUrl.Text = uri.AbsoluteUri;
                this.tgSelected.IsChecked = isDoor;
                this.tbIpAddress.Text = doorIpAddress;
                this.tbPort.Text = Feed.DoorPort != -1 ? Feed.DoorPort.ToString() : "";
                // Door number -1 leaves the combo box text empty, so Save's number check fails
                // until a door is entered.
                this.cbDoor.Text = Feed.DoorNumber != -1 ? Feed.DoorNumber.ToString() : "";

                // The explicit call sets the door inputs to match Feed.isDoor whether or not
                // setting IsChecked raised a toggle event, e.g. when isDoor is null.
                if (Feed.isDoor)
                {
                    // Null sender and args are passed because the handlers use neither.
                    tgSelected_Checked(null, null);
                }
                else
                {
                    tgSelected_Unchecked(null, null);
                }
            }
            catch
            {
            }
            this.Loaded += new RoutedEventHandler(CameraFeedView_Loaded);
        }

        /// <summary>
        /// Enters edit mode: both buttons stay disabled until Save succeeds or Cancel is pressed,
        /// and the white background marks the boxes as editable.
        /// </summary>
        private void BtnEditFeed_Click(object sender, RoutedEventArgs e)
        {
            this._wasDoor = this.Feed.isDoor;
            this.spExtraInfo.Visibility = Visibility.Visible;
            this.sep.Visibility = Visibility.Visible;

            this.btnEditFeed.IsEnabled = false;
            this.btnRemoveFeed.IsEnabled = false;

            this.tbFeedUrl.Background = this.tbCameraName.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            this.tbCameraName.IsReadOnly = this.tbFeedUrl.IsReadOnly = false;
        }

        private void BtnRemoveFeed_Click(object sender, RoutedEventArgs e)
        {
            // Only raises the event with this feed's ID; taking the row away is left to the
            // handler.
            this.OnRemoveClicked(this.Feed.FeedID);
        }

        /// <summary>
        /// Enables the address, port and door inputs, which Save validates only while isDoor is
        /// true.
        /// </summary>
        private void tgSelected_Checked(object sender, RoutedEventArgs e)
        {
            this.Feed.isDoor = true;
            this.tgSelected.Content = "✔";
            this.tbIpAddress.IsEnabled = true;
            this.tbPort.IsEnabled = true;
            this.cbDoor.IsEnabled = true;
        }

        private void tgSelected_Unchecked(object sender, RoutedEventArgs e)
        {
            this.Feed.isDoor = false;
            this.tgSelected.Content = "";
            this.tbIpAddress.IsEnabled = false;
            this.tbPort.IsEnabled = false;
            this.cbDoor.IsEnabled = false;
        }

        /// <summary>
        /// Every entry in the list is evaluated before All runs, so one dialog can appear for each
        /// failing field.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //A list that contains the results of all the input validations that are presented to the user
            //when they return invalid values.
            var validationResults = new System.Collections.Generic.List<bool>()
            {
                Helpers.ValidateText("RTSP URL", tbFeedUrl.Text),
                Helpers.ValidateText("Description", tbCameraName.Text),

                //If field is door check if the required fields have values
                Feed.isDoor ? Helpers.ValidateIPv4("IP Address", tbIpAddress.Text) : true,
                Feed.isDoor ? Helpers.IsNumber("Network Port", tbPort.Text) : true,
                Feed.isDoor ? Helpers.IsNumber("Access Control Door Number", cbDoor.Text) : true
            };

            //Continue only if all inputs have passed validation
            bool isValid = validationResults.All(x => x);
            // ValidateText only checks for non-empty text, so a URL that is not absolute is
            // refused here.
            if (isValid && !Uri.TryCreate(tbFeedUrl.Text, UriKind.Absolute, out _))
            {
                new SoltedexMessageBoxV2("Text Formatting Error", "RTSP URL is not a valid address!", MessageBoxOption.OK, 0.8).ShowDialog();
                isValid = false;
            }
            if (isValid)
            {
                Feed.Uri = new Uri(tbFeedUrl.Text);
                Feed.Description = tbCameraName.Text;
                // A feed that is not a door stores an empty address and -1 for port and number,
                // the same empty values the constructor uses.
                Feed.DoorIpAddress = this.Feed.isDoor ? this.tbIpAddress.Text : "";
                // Convert.ToInt32 cannot throw here because IsNumber has already required
                // int.TryParse to succeed on both boxes when isDoor is true.
                Feed.DoorPort = this.Feed.isDoor ? Convert.ToInt32(this.tbPort.Text) : -1;
                Feed.DoorNumber = this.Feed.isDoor ? Convert.ToInt32(this.cbDoor.Text) : -1;

                tbFeedUrl.Background = tbCameraName.Background = null;
                tbCameraName.IsReadOnly = tbFeedUrl.IsReadOnly = true;

                spExtraInfo.Visibility = Visibility.Collapsed;
                sep.Visibility = Visibility.Collapsed;

                btnEditFeed.IsEnabled = true;
                btnRemoveFeed.IsEnabled = true;

                // Raised only after Feed is updated, so handlers read the new values.
                OnEditClicked(Feed.FeedID);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The edits are put back to the feed as it was when Edit was pressed.
            this.tbFeedUrl.Text = this.Feed.Uri?.AbsoluteUri;
            this.tbCameraName.Text = this.Feed.Description;
            // The toggle goes back to the door state stored when Edit was pressed.
            this.tgSelected.IsChecked = this._wasDoor;

            this.tbFeedUrl.Background = this.tbCameraName.Background = null;
            this.tbCameraName.IsReadOnly = this.tbFeedUrl.IsReadOnly = true;

            this.spExtraInfo.Visibility = Visibility.Collapsed;
            this.sep.Visibility = Visibility.Collapsed;

            this.btnEditFeed.IsEnabled = true;
            this.btnRemoveFeed.IsEnabled = true;

            this.OnEditClicked(-999);
        }

        /// <summary>
        /// Plain settings holder; -1 in DoorPort or DoorNumber and an empty DoorIpAddress mean no
        /// door values.
        /// </summary>
        public class FeedInfo
        {
            public int FeedID { get; set; }

            public Uri Uri { get; set; }

            public string Description { get; set; }

            public string DoorIpAddress { get; set; }

            public int DoorNumber { get; set; }

            public int DoorPort { get; set; }

            public bool isDoor { get; set; }
        }
    } // Class end
}// Namespace end
