/*
 * Shows the stored camera feeds as a list of feed views and sends add, edit and remove requests to
 * the settings database. LoadFeeds fetches the feeds into the shared
 * ConciergeStateManager.SecurityFeeds list and builds one view per feed. It is called again after
 * every successful change, so the list always shows the database's current contents. Each handler
 * turns a false result from the database into an exception, so a failed call and a thrown call are
 * handled the same way: the error is logged and a message box is shown.
 */
using ConciergeDatabase.v2.Settings;
using VelraVia.MessageBox;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace ConciergeApplication.Windows
{
    /// <summary>
    /// Interaction logic for CameraFeeds.xaml
    /// </summary>
    public partial class CameraFeeds : Window
    {
        string selectAddOrEdit_User = string.Empty;

        public CameraFeeds()
        {
            InitializeComponent();
            LoadFeeds();
        }

        /// <summary>
        /// Declared async void so the constructor can start it without waiting. The list is cleared
        /// first, then filled in once the database call finishes.
        /// </summary>
        private async void LoadFeeds()
        {
            lbCamera.Items.Clear();

            ConciergeStateManager.SecurityFeeds = await SettingsManager.ListCameraFeeds();
            // A database error gives no list, and so no feeds.
            for (int i = 0; i < (ConciergeStateManager.SecurityFeeds?.Count ?? 0); i++)
            {
                // A feed URI that does not parse as an absolute Uri is skipped.
                if (!Uri.TryCreate(ConciergeStateManager.SecurityFeeds[i].Uri, UriKind.Absolute, out Uri uri))
                {
                    continue;
                }
                // A new view is created on every reload, and its edit and remove events are
                // connected to this window.
                var feed = new VelraVia.CameraFeedView(ConciergeStateManager.SecurityFeeds[i].CameraId, uri, ConciergeStateManager.SecurityFeeds[i].Description, ConciergeStateManager.SecurityFeeds[i].isDoor, ConciergeStateManager.SecurityFeeds[i].DoorIpAddress, ConciergeStateManager.SecurityFeeds[i].DoorPort, ConciergeStateManager.SecurityFeeds[i].DoorNumber);
                lbCamera.Items.Add(feed);
                feed.EditButtonClicked += Feed_EditButtonClicked;
                feed.RemoveButtonClicked += Feed_RemoveButtonClicked;
            }

        }

        /// <summary>
        /// The int argument comes from the feed view. A value of -999 only reloads the list and
        /// writes nothing to the database.
        /// </summary>
        private async void Feed_EditButtonClicked(object sender, int e)
        {
            if (e == -999)
            {
                LoadFeeds();
            }
            else
            {
                var feedControl = sender as VelraVia.CameraFeedView;
                try
                {
                    // The record is built from the values currently held in the view's Feed. The
                    // Uri is saved in AbsoluteUri form.
                    if (await SettingsManager.EditCameraFeed(
                    new CameraFeed { CameraId = feedControl.Feed.FeedID, Uri = feedControl.Feed.Uri.AbsoluteUri, Description = feedControl.Feed.Description, DoorIpAddress = feedControl.Feed.DoorIpAddress, DoorNumber = feedControl.Feed.DoorNumber, DoorPort = feedControl.Feed.DoorPort, isDoor = feedControl.Feed.isDoor }
                    ))
                    {
                        LoadFeeds();
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                catch (Exception ex)
                {
                    VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                    new SoltedexMessageBoxV2("Edit Feed", "Error editing feed.").ShowDialog();
                }

            }

        }

        /// <summary>
        /// The int argument is passed directly to RemoveCameraFeed as the id to delete. Nothing is
        /// deleted unless the user clicks OK.
        /// </summary>
        private async void Feed_RemoveButtonClicked(object sender, int e)
        {
            var deleteCheck = new SoltedexMessageBoxV2("Delete Feed", "Are you sure you want to delete this feed?", MessageBoxOption.OkayCancel).ShowDialog();
            if (deleteCheck == true)
            {
                try
                {
                    if (await SettingsManager.RemoveCameraFeed(e))
                    {
                        LoadFeeds();
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                catch (Exception ex)
                {
                    VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                    new SoltedexMessageBoxV2("Delete Feed", "Error deleting feed.").ShowDialog();
                }
            }
        }

        private async void btnAddCamera_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The new feed's description uses the last listed feed's CameraId. For example, if
                // the last feed has CameraId 7, the new one is called "Camera 7", and an empty
                // list gives "Camera 0". The door number and port are set to -1, and isDoor is
                // false.
                if (await SettingsManager.AddCameraFeed(
                new CameraFeed { Uri = "rtsp://", Description = ConciergeStateManager.SecurityFeeds.Count > 0 ? $"Camera {ConciergeStateManager.SecurityFeeds.Last().CameraId}" : $"Camera 0", DoorIpAddress = string.Empty, DoorNumber = -1, DoorPort = -1, isDoor = false }
                ))
                {
                    LoadFeeds();
                }
                else
                {
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                new SoltedexMessageBoxV2("Add Feed", "Error adding feed.").ShowDialog();
            }
        }
    }
}
