/*
 * An on-screen keyboard that edits a working copy of a TextBox or PasswordBox's content and writes
 * it back only when Done is pressed. The Display methods load the target's text into tbVisualText
 * (and pwbVisualText for passwords) and start the repeat timer. Key buttons pass their Tag to
 * KeyInput, which edits tbVisualText at the caret and mirrors the result into pwbVisualText. A
 * held button is recorded on mouse-down and repeated by the timer. Hiding stops the timer and
 * closes the hosting window when one was given.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace VelraVia.Keyboard
{
    /// <summary>
    /// Interaction logic for SoltedexKeyboard.xaml
    /// </summary>
    public partial class SoltedexKeyboard : UserControl
    {
        /// <summary>
        /// Last button to get a left mouse-down; the repeat timer polls its IsPressed state and
        /// never clears it.
        /// </summary>
        private Button pressedButton;
        /// <summary>
        /// Count of ticks the pressed button has been held, used to delay auto-repeat.
        /// </summary>
        private int delay;
        private readonly DispatcherTimer keyRepeatTimer;
        private Window _window = null;

        public bool isShift { get; set; }

        /// <summary>
        /// Start as detached boxes, so Done has something to write to even before a Display method
        /// has set a real target.
        /// </summary>
        private TextBox _targetTextBox = new TextBox();
        private PasswordBox _targetPasswordBox = new PasswordBox();
    
        public SoltedexKeyboard()
        {   
            InitializeComponent();
            // A 100 ms tick sets both the hold delay and the repeat rate.
            keyRepeatTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 100) };
            keyRepeatTimer.Tick += KeyRepeatTimer_Tick;

        }

            public SoltedexKeyboard(Window window)
            {
                // Kept so HideKeyboard can close this window when the keyboard is hosted in its
                // own window.
                _window = window;
                InitializeComponent();
                keyRepeatTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 100) };
                keyRepeatTimer.Tick += KeyRepeatTimer_Tick;
            }

        public void DisplayKeyboard(TextBox tb)
        {
            Visibility = Visibility.Visible;
            tbVisualText.Visibility = Visibility.Visible;
            pwbVisualText.Visibility = Visibility.Hidden;
            _targetTextBox = tb;
            tbVisualText.Text = _targetTextBox.Text;
            tbVisualText.ScrollToEnd();
            // Caret goes to the end so typing appends to the loaded text.
            tbVisualText.SelectionStart = tbVisualText.Text.Length;
            keyRepeatTimer.Start();
            tbVisualText.Focus();
        }

        public void DisplayPasswordKeyboard(PasswordBox pwdb)
        {
            Visibility = Visibility.Visible;
            pwbVisualText.Visibility = Visibility.Visible;
            tbVisualText.Visibility = Visibility.Hidden;
            _targetPasswordBox = pwdb;
            // Both boxes get the password, because KeyInput always edits the hidden tbVisualText
            // and copies it into pwbVisualText.
            pwbVisualText.Password = tbVisualText.Text = pwdb.Password;
            tbVisualText.SelectionStart = tbVisualText.Text.Length;
        
            keyRepeatTimer.Start();
            pwbVisualText.Focus();
        }

        public void HideKeyboard()
        {
            Visibility = Visibility.Hidden;
            keyRepeatTimer.Stop();

            if (_window != null)
            {
                _window.Close();
            }
        }

        private void btnHide_Click(object sender, RoutedEventArgs e)
        {
            HideKeyboard();
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            // Only the target of the keyboard shown is written back.
            if (this.tbVisualText.Visibility == Visibility.Visible)
            {
                // Done decides the target from which box is visible, so the last Display call
                // picks where text goes.
                _targetTextBox.Text = this.tbVisualText.Text;
            }
            else
            {
                _targetPasswordBox.Password = this.pwbVisualText.Password;
            }
            HideKeyboard();
        }

        private void tgShift_Checked(object sender, RoutedEventArgs e)
        {
            // Keeps the left and right shift toggles in step with each other and with isShift.
            tgShiftLeft.IsChecked = tgShiftRight.IsChecked = isShift = true;
        }

        private void tgShift_Unchecked(object sender, RoutedEventArgs e)
        {
            tgShiftLeft.IsChecked = tgShiftRight.IsChecked = isShift = false;
        }

        private void tgShift_Click(object sender, RoutedEventArgs e)
        {
        }

    
        private void KeyInput(string key, bool focusAfter)
        {
            // Cursor position
            int cursorPosition = tbVisualText.SelectionStart;

            switch (key)
            {
                // space
                case "space":
                    if (tbVisualText.SelectionLength > 0)
                    {
                        tbVisualText.Text = tbVisualText.Text.Remove(tbVisualText.SelectionStart, tbVisualText.SelectionLength);
                        tbVisualText.SelectionStart = cursorPosition;
                    }

                    tbVisualText.Text = tbVisualText.Text.Insert(cursorPosition, " ");
                    tbVisualText.SelectionStart = cursorPosition + 1;

                    if (focusAfter)
                        tbVisualText.Focus();
                    break;

                case "del":
                    // If there is text in textbox
                    if (tbVisualText.Text.Length > 0)
                    {
                        // If there is a selection
                        if (tbVisualText.SelectionLength > 0)
                        {
                            tbVisualText.Text = tbVisualText.Text.Remove(tbVisualText.SelectionStart, tbVisualText.SelectionLength);
                            tbVisualText.SelectionStart = cursorPosition;
                            
                            if (focusAfter)
                                tbVisualText.Focus();
                        }
                        // If there is no selection but cursor follows text
                        else if (cursorPosition > 0)
                        {
                            // Behaves as backspace. With "abc" and the caret at 3, the result is
                            // "ab" and the caret is at 2. At position 0 with no selection nothing
                            // changes.
                            tbVisualText.Text = tbVisualText.Text.Remove(tbVisualText.SelectionStart - 1, 1);
                            tbVisualText.SelectionStart = cursorPosition - 1;
                            
                            if (focusAfter)
                                tbVisualText.Focus();
                        }
                    }
                    break;

                // normal button
                default:
                    // Selection exist => REMOVE
                    if (tbVisualText.SelectionLength > 0)
                    {
                        // A selection is replaced by the typed key. With "abcd", selection start 1
                        // and length 2, typing "x" gives "ad", then "axd", with the caret at 2.
                        tbVisualText.Text = tbVisualText.Text.Remove(tbVisualText.SelectionStart, tbVisualText.SelectionLength);
                        tbVisualText.SelectionStart = cursorPosition;
                    }

                    if (isShift)
                    {
                        // Shift applies to one key only and is released right after.
                        key = key.ToUpper();
                        // Set shift to false
                        tgShiftLeft.IsChecked = tgShiftRight.IsChecked = isShift = false;
                    }
                
                    tbVisualText.Text = tbVisualText.Text.Insert(cursorPosition, key);
                    tbVisualText.SelectionStart = cursorPosition + 1;

                    if (focusAfter)
                        tbVisualText.Focus();
                    break;
            }

            // Keeps the password view in step after every edit, whichever mode is showing.
            pwbVisualText.Password = tbVisualText.Text;
        }

        private void ButtonPressToText_Click(object sender, RoutedEventArgs e)
        {
            // A button's Tag is the text it types; "space" and "del" are handled specially.
            KeyInput((sender as Button).Tag.ToString(), true);
        }

        private void TrackPressedButton(Button sender)
        {
            pressedButton = sender;
        }

        private void KeyRepeatTimer_Tick(object sender, EventArgs e)
        {
            if (pressedButton != null)
            {
                if (pressedButton.IsPressed)
                {

                    // With delay at 0, the first two held ticks only count up, and each later tick
                    // types the key. The first repeat comes about 300 ms after the first tick,
                    // then one every 100 ms.
                    if (delay > 1)
                    {
                        // false keeps keyboard focus from being moved on every repeat.
                        KeyInput(pressedButton.Tag.ToString(), false);
                    }
                    else
                    {
                        delay++;
                    }
                }
                else
                {
                    // Releasing the button resets the count, so the next hold waits again.
                    delay = 0;
                }
            }
        }

        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Preview fires on mouse-down before Click, so the timer sees the button while it is
            // still held.
            TrackPressedButton((Button)sender);
        }
    }
}
