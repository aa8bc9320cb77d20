/*
 * Toggle button preset as a 30-by-30 button with centred content, white Calibri text and the
 * ToggleButtonStyleSoltedexBlank style, starting disabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VelraVia
{
    public class SoltedexToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        private char[] _symbols;
        public char[] Symbols
        {
            get { return _symbols; }
            set
            {
                _symbols = value;
            }
        }

        public SoltedexToggleButton()
        {
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
            Width = Height = 30;
            // TryFindResource returns null when the style is absent, so the button falls back to
            // the default look instead of throwing.
            Style = (System.Windows.Style)TryFindResource("ToggleButtonStyleSoltedexBlank");
            Foreground = new SolidColorBrush(Colors.White);
            FontFamily = new FontFamily("Calibri");
            // Starts disabled, so callers must set IsEnabled before the button responds to clicks.
            IsEnabled = false;
            DataContextChanged += SoltedexToggleButton_DataContextChanged;
        }
        /// <summary>
        /// Virtual, so a subclass can override how the button reacts to a new data context.
        /// </summary>
        public virtual void SoltedexToggleButton_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBlock txtBlock = new TextBlock();
            txtBlock.VerticalAlignment = VerticalAlignment.Center;
            txtBlock.HorizontalAlignment = HorizontalAlignment.Center;
            txtBlock.FontSize = 16;
        }
    }
}
