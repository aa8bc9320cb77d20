/*
 * Edits an IPv4 address as four octet boxes, txtNetworkIp0 to txtNetworkIp3, whose Tag values "1"
 * to "4" the code reads as their position. Entering a box saves and clears its text.
 * PreviewTextInput filters typed characters and records whether any got through. Losing keyboard
 * focus then normalizes that box, rebuilds the address from all four boxes and raises
 * IpAddressUpdated. The key handlers move focus between neighbouring boxes on '.', carriage
 * return, arrows and Backspace. The two public setters write the boxes directly and never raise
 * the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net;

namespace VelraVia
{
    public partial class IpAddressControl : UserControl
    {
        /// <summary>
        /// Raised after each commit where something was typed, even if the rebuilt address equals
        /// the old one.
        /// </summary>
        public event EventHandler<IpAddressEventArgs> IpAddressUpdated;

        public class IpAddressEventArgs : EventArgs
        {
            public IpAddressEventArgs(IPAddress ip)
            {
                this.IP = ip;
            }
            public IPAddress IP { get; set; }
        }
        protected virtual void OnIpAddressUpdated(IpAddressEventArgs e)
        {
            // The delegate is copied to a local so an unsubscribe between the null check and the
            // call cannot leave a null to invoke.
            EventHandler<IpAddressEventArgs> handler = IpAddressUpdated;
            if (null != handler) handler(this, e);
        }

        /// <summary>
        /// Built from four zero bytes; replaced by either setter or by each commit in
        /// IpAddressLostFocus.
        /// </summary>
        private IPAddress _ipAddress = new IPAddress(new byte[4]);
        public IPAddress IpAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                _ipAddress = value;
                // Reads exactly four bytes, so an IPv6 address throws after _ipAddress has already
                // been replaced. A null value throws here as well.
                var bytes = value.GetAddressBytes();
                txtNetworkIp0.Text = bytes[0].ToString();
                txtNetworkIp1.Text = bytes[1].ToString();
                txtNetworkIp2.Text = bytes[2].ToString();
                txtNetworkIp3.Text = bytes[3].ToString();
            }
        }

        /// <summary>
        /// The setter ignores null, blank and unparsable text, leaving _ipAddress and the boxes
        /// unchanged. A parsed address fills them like IpAddress does.
        /// </summary>
        public string IpAddress_ToString
        {
            get
            {
                return _ipAddress.ToString();
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                IPAddress ipAddress;
                if (IPAddress.TryParse(value, out ipAddress))
                {
                    if (ipAddress != null)
                    {
                        _ipAddress = ipAddress;
                        var bytes = ipAddress.GetAddressBytes();
                        txtNetworkIp0.Text = bytes[0].ToString();
                        txtNetworkIp1.Text = bytes[1].ToString();
                        txtNetworkIp2.Text = bytes[2].ToString();
                        txtNetworkIp3.Text = bytes[3].ToString();
                    }
                }
            }
        }

        public IpAddressControl()
        {
            InitializeComponent();
        }

        private void IpAddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // '.' and carriage return mean "next box": the box with Tag n focuses and selects box
            // n+1, and Tag "4" stays put. Either way the character is swallowed.
            if (e.Text == "." || e.Text=="\r")
            {
                switch ((sender as TextBox).Tag.ToString())
                {
                    case "1": 
                        txtNetworkIp1.Focus();
                        txtNetworkIp1.SelectAll();
                        break;
                    case "2": 
                        txtNetworkIp2.Focus();
                        txtNetworkIp2.SelectAll();
                        break;
                    case "3": 
                        txtNetworkIp3.Focus();
                        txtNetworkIp3.SelectAll();
                        break;
                    case "4": 
                        break;
                    default: 
                        break;
                }
                e.Handled = true;
            }
            else
            {
                // Helpers.IsIpAddressTextAllowed decides per box; Handled = true drops the
                // character.
                e.Handled = !Helpers.IsIpAddressTextAllowed(sender as TextBox, e.Text);
                // Latches true on the first accepted character until GotFocus resets it, so later
                // rejected characters cannot clear it.
                if (!textChanged)
                    textChanged = (!e.Handled);
            }
        }

        private void IpAddress_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Text the focused box held on entry. One field serves all four boxes, since GotFocus
        /// overwrites it for whichever box is entered.
        /// </summary>
        string _textBeforeEdit;

        /// <summary>
        /// Chooses, in IpAddressLostFocus, between restoring the saved text and committing.
        /// </summary>
        bool textChanged;

        /// <summary>
        /// Fires for tabbing, clicking away and the Focus() jumps made by the key handlers.
        /// </summary>
        private void IpAddress_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IpAddressLostFocus(sender);
        }

        private void IpAddressLostFocus(object sender)
        {
            if (sender is TextBox)
            {
                TextBox textbox = (TextBox)sender;

                // When nothing was typed, the saved text returns and no event is raised, so
                // clicking through a box leaves the address as it was.
                if (!textChanged)
                {
                    textbox.Text = _textBeforeEdit;
                    return;
                }
                // An empty box commits as "0"; a value over 255, such as "300", which MaxLength 3
                // still allows, puts back the text saved on focus.
                textbox.Text = textbox.Text.Length > 0
                    ? (byte.TryParse(textbox.Text, out byte octet) ? octet.ToString() : _textBeforeEdit)
                    : "0";

                // Example: "007" commits as "7" via byte.TryParse. The address is rebuilt from
                // every box's text, so each must hold 0 to 255 for Convert.ToByte.
                _ipAddress = new IPAddress(new byte[]
                {
                    Convert.ToByte(txtNetworkIp0.Text),
                    Convert.ToByte(txtNetworkIp1.Text),
                    Convert.ToByte(txtNetworkIp2.Text),
                    Convert.ToByte(txtNetworkIp3.Text)
                });

                OnIpAddressUpdated(new IpAddressEventArgs(_ipAddress));
            }
        }

        /// <summary>
        /// Space is marked handled on key-down here and on key-up below, so the box does not
        /// process it.
        /// </summary>
        private void IpAddress_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs on key-up, after the key-down has moved the caret. Backspace or Left at index 0 go
        /// to the previous box, and Right at the end goes to the next. The first and last boxes
        /// fall to default.
        /// </summary>
        private void IpAddress_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Back)
            {
                TextBox textBox = sender as TextBox;
                if (e.Key == Key.Back)
                {
                    // Unlike Left, Backspace puts the caret at the end of the previous box rather
                    // than selecting it.
                    if (textBox.CaretIndex == 0)
                    {
                        switch ((sender as TextBox).Tag.ToString())
                        {
                            case "2":
                                txtNetworkIp0.Focus();
                                txtNetworkIp0.CaretIndex = txtNetworkIp0.Text.Length; break;
                            case "3":
                                txtNetworkIp1.Focus();
                                txtNetworkIp1.CaretIndex = txtNetworkIp1.Text.Length; break;
                            case "4":
                                txtNetworkIp2.Focus();
                                txtNetworkIp2.CaretIndex = txtNetworkIp2.Text.Length; break;
                            default: break;
                        }
                    }
                }
                else if (e.Key == Key.Left)
                {
                    if (textBox.CaretIndex == 0)
                    {
                        switch ((sender as TextBox).Tag.ToString())
                        {
                            case "2":
                                txtNetworkIp0.Focus();
                                txtNetworkIp0.SelectAll(); break;
                            case "3":
                                txtNetworkIp1.Focus();
                                txtNetworkIp1.SelectAll(); break;
                            case "4":
                                txtNetworkIp2.Focus();
                                txtNetworkIp2.SelectAll(); break;
                            default: break;
                        }
                    }
                }
                else
                {
                    if (e.Key == Key.Right)
                    {
                        if (textBox.CaretIndex == textBox.Text.Length)
                        {
                            switch ((sender as TextBox).Tag.ToString())
                            {
                                case "1":
                                    txtNetworkIp1.Focus();
                                    txtNetworkIp1.SelectAll(); break;
                                case "2":
                                    txtNetworkIp2.Focus();
                                    txtNetworkIp2.SelectAll(); break;
                                case "3":
                                    txtNetworkIp3.Focus();
                                    txtNetworkIp3.SelectAll(); break;
                                default: break;
                            }
                        }
                    }
                }
            }
        }

        private void IpAddress_GotFocus(object sender, RoutedEventArgs e)
        {
            // Reset per box so a commit decision never carries over from the previous box.
            textChanged = false;
            // Clears the box on entry so a new value replaces the old one; _textBeforeEdit keeps the
            // old text so it can be restored if nothing is typed.
            _textBeforeEdit = (sender as TextBox).Text;
            (sender as TextBox).Text = string.Empty;
        }
    }
}
