/*
 * Wraps a TextBox as a search field with a placeholder label and a clear icon. Every text change,
 * whether typed or made through SearchText, Clear or Search, passes through
 * TxtSearchBox_TextChanged. That handler records the text, raises SearchTextChanged and then
 * updates the icon and placeholder. The clear icon behaves like a button: the press and the
 * release must both happen on it, which _isClearSearchFieldButtonPressed tracks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace VelraVia
{
    public partial class SearchTextBox : UserControl
    {
        private string _placeholder;
        private string _searchText = string.Empty;
        private bool _isClearSearchFieldButtonPressed;
        private double _fontSize;

        /// <summary>
        /// Writing a non-null value into the box raises TextChanged, which stores the box text back
        /// here and fires SearchTextChanged; a null value is stored here but leaves the box
        /// unchanged and raises no event.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                if (value != null)
                    txtSearchBox.Text = value;
            }
        }

        public string Placeholder
        {
            get => _placeholder;
            set
            {
                _placeholder = value;
                placeholder.Content = value;
            }
        }

        public event EventHandler<string> SearchTextChanged;

        protected virtual void OnSearchTextChanged(string e)
        {
            SearchTextChanged?.Invoke(this, e);
        }

        public SearchTextBox()
        {
            InitializeComponent();

            // Starts hidden because the box starts empty.
            imgClearSearch.Visibility = Visibility.Hidden;
            this.Loaded += SearchTextBox_Loaded;
            // FontSize is copied here and again on Loaded, because a FontSize set on this control
            // in XAML is applied after the constructor finishes.
            if (txtSearchBox != null)
                txtSearchBox.FontSize = FontSize;

        }

        private void SearchTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (txtSearchBox != null)
                txtSearchBox.FontSize = FontSize;
        }

        private void TxtSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Stored first, so SearchText already returns the new value when subscribers handle
            // SearchTextChanged.
            _searchText = txtSearchBox.Text;
            OnSearchTextChanged(txtSearchBox.Text);

            if (txtSearchBox != null)
            {
                if (imgClearSearch != null)
                {
                    imgClearSearch.Opacity = 0.5;
                    // Shown at half opacity whenever there is text; MouseEnter raises it to full
                    // opacity.
                    imgClearSearch.Visibility = txtSearchBox.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
                }

                if (placeholder != null)
                    placeholder.Visibility = txtSearchBox.Text.Length > 0 ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (imgClearSearch != null)
            {
                imgClearSearch.Visibility = (Visibility.Hidden);
            }
        }

        private void TxtSearchBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Same rule as in TextChanged: the placeholder shows only while the box is empty,
            // whether or not it has focus.
            if (txtSearchBox != null)
                placeholder.Visibility = txtSearchBox.Text.Length > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        private void TxtSearchBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtSearchBox != null)
                placeholder.Visibility = txtSearchBox.Text.Length > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        private void BtnClearSearchField_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isClearSearchFieldButtonPressed = true;
        }

        /// <summary>
        /// Leaving cancels a pending press, so pressing on the icon and releasing elsewhere does
        /// not clear the box.
        /// </summary>
        private void BtnClearSearchField_MouseLeave(object sender, MouseEventArgs e)
        {
            _isClearSearchFieldButtonPressed = false;
            imgClearSearch.Opacity = 0.5;
        }

        private void BtnClearSearchField_MouseEnter(object sender, MouseEventArgs e)
        {
            imgClearSearch.Opacity = 1;  
        }

        private void BtnClearSearchField_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isClearSearchFieldButtonPressed)
            {
                Clear();
            }

            _isClearSearchFieldButtonPressed = false;
        }

        /// <summary>
        /// Emptying the box raises TextChanged, so subscribers receive an empty string and the
        /// clear icon collapses.
        /// </summary>
        public void Clear()
        {
            txtSearchBox.Text = string.Empty;
        }

        /// <summary>
        /// Sets the text the same way typing would, raising SearchTextChanged with searchText.
        /// </summary>
        public void Search(string searchText)
        {
            txtSearchBox.Text = searchText;
        }
    }
}
