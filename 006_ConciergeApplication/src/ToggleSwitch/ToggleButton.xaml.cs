/*
 * A two-state switch drawn as a background shape and a dot. A click on either part flips
 * IsChecked, whose setter changes the background fill, moves the dot to one side and raises
 * ToggleState with the new value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ToggleSwitch
{
    public partial class ToggleButton : UserControl
    {
        /// <summary>
        /// Raised on every IsChecked assignment, even one that repeats the current value, but not
        /// by the constructor, which writes the field directly.
        /// </summary>
        public event EventHandler<bool> ToggleState;

        protected virtual void OnToggleState(bool e)
        {
            var handler = ToggleState;
            handler?.Invoke(this, e);
        }

        private bool _toggled;
        /// <summary>
        /// A negative margin of 39 units pushes the dot toward the left or right edge.
        /// </summary>
        private Thickness LeftSide = new Thickness(-39, 0, 0, 0);
        private Thickness RightSide = new Thickness(0, 0, -39, 0);
        private SolidColorBrush Off = new SolidColorBrush(Color.FromRgb(160, 160, 160));
        private SolidColorBrush On = new SolidColorBrush(Color.FromRgb(130, 190, 125));

        public ToggleButton()
        {
            InitializeComponent();
            Back.Fill = Off;
            _toggled = false;
            Dot.Margin = LeftSide;
        }

        public bool IsChecked
        {
            get => _toggled;
            set
            {
                // Setting IsChecked from code also sets the colour and the dot position.
                _toggled = value;
                Back.Fill = value ? On : Off;
                Dot.Margin = value ? RightSide : LeftSide;
                OnToggleState(value);
            }
        }

        private void Dot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Flips the current state through IsChecked, so a click on the dot also raises
            // ToggleState.
            if (!_toggled)
            {
                Back.Fill = On;
                IsChecked = true;
                Dot.Margin = RightSide;
            }
            else
            {
                Back.Fill = Off;
                IsChecked = false;
                Dot.Margin = LeftSide;
            }
        }

        private void Back_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Does the same as a click on the dot, so either part of the switch toggles it.
            if (!_toggled)
            {
                Back.Fill = On;
                IsChecked = true;
                Dot.Margin = RightSide;
            }
            else
            {
                Back.Fill = Off;
                IsChecked = false;
                Dot.Margin = LeftSide;
            }
        }
    }
}
