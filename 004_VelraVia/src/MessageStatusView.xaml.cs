/*
 * Shows one sent message as a row: send time, recipient name and plot, the message text, and three
 * icons whose opacity marks whether it was sent, received and read. The constructor fills
 * everything once, and UpdateMessageStatusView later changes only the three icons. After the
 * control loads, the Loaded handler measures the rendered text. When the text is taller than 64,
 * it clips the text to a 74-high box with an expand indicator, which the mouse handler toggles.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelraVia
{
    public partial class MessageStatusView : UserControl
    {
        /// <summary>
        /// Set from messageId in the full constructor; the parameterless constructor leaves it at
        /// 0.
        /// </summary>
        private int _id = 0;
        public object Data { get; set; }
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public MessageStatusView()
        {
            InitializeComponent();
        }
        public MessageStatusView(DateTime sentOn, string room, bool sent, bool received, bool read, string message, DateTime? readOn, Dictionary<string, Dictionary<string, string>> residentList, int messageId)
        {
            InitializeComponent();
            // Any exception, such as a resident entry lacking a FirstName or Surname key, ends
            // this block early and is swallowed, so the fields after that point stay unset.
            try
            {
                ID = messageId;
                // Hour without a leading zero, minutes and AM/PM, then day, abbreviated month and
                // two-digit year.
                lblTime.Content = sentOn.ToString("h:mm tt d/MMM/yy");
                // residentList is keyed by room, and each entry holds name fields; a null list or
                // an unknown room shows the bare room text with an empty name.
                if (residentList != null && residentList.ContainsKey(room))
                {
                    lblName.Content = string.Format("{0} {1}", residentList[room]["FirstName"], residentList[room]["Surname"]);
                    lblPlot.Content = string.Format("({0})", room);
                }
                else
                {
                    lblName.Content = string.Empty;
                    lblPlot.Content = room;
                }

                // Full opacity marks a state as reached; 0.3 leaves the icon dimmed but still
                // visible.
                imgSent.Opacity = sent ? 1 : 0.3;
                imgReceived.Opacity = received ? 1 : 0.3;
                imgRead.Opacity = read ? 1 : 0.3;

                txtMessage.Text = message;

                // The tooltip gains the read date and time only when a read time is given and the
                // message is also marked read.
                if (readOn != null)
                {
                    if (read)
                    {
                        imgRead.ToolTip = read ? "Read Status (Read On " + readOn.Value.ToString("d/MMM/yy") + " at " + readOn.Value.ToString("h:mm tt") + ")" : "Read Status";
                    }
                }
            }
            catch (Exception) { }

            // Subscribed outside the try, so the height check still runs if filling the fields
            // failed.
            this.Loaded += MessageStatusView_Loaded;
        }
        public void UpdateMessageStatusView(bool sent, bool received, bool read)
        {
            try
            {
                imgSent.Opacity = sent ? 1 : 0.3;
                imgReceived.Opacity = received ? 1 : 0.3;
                imgRead.Opacity = read ? 1 : 0.3;
            }
            catch (Exception) { }

            this.Loaded += MessageStatusView_Loaded;
        }
        private void MessageStatusView_Loaded(object sender, RoutedEventArgs e)
        {
            // ActualHeight only has a value after layout, which is why this check waits for
            // Loaded; a NaN height below means automatic height.
            if (txtMessage.ActualHeight > 64)
            {
                gridMessage.Height = 74;
                expandMessage.Visibility = Visibility.Visible;
                gridMessage.VerticalAlignment = VerticalAlignment.Top;
                gridMessage.Margin = new Thickness(10, 5, 5, 0);
            }
            else
            {
                gridMessage.Height = double.NaN;
                expandMessage.Visibility = Visibility.Hidden;
                gridMessage.VerticalAlignment = VerticalAlignment.Center;
                gridMessage.Margin = new Thickness(10, 5, 5, 0);
            }
        }
        private void ExpandMessageText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Three cases: clipped text (indicator visible) expands to full height; long text that
            // is already expanded clips back to 74; short text stays at automatic height.
            if (txtMessage.ActualHeight > 64 && expandMessage.Visibility == Visibility.Visible)
            {
                gridMessage.Height = double.NaN;
                expandMessage.Visibility = Visibility.Hidden;
                return;
            }
            else if (txtMessage.ActualHeight > 64)
            {
                gridMessage.Height = 74;
                expandMessage.Visibility = Visibility.Visible;
                gridMessage.Margin = new Thickness(10, 5, 5, 0);
            }
            else
            {
                gridMessage.Height = double.NaN;
                gridMessage.Margin = new Thickness(10, 5, 5, 0);
            }
        }
    }
}
