/*
 * Implements an on/off switch drawn as a FontAwesome toggle icon, whose glyph and tooltip track a
 * private checked flag. Setting IsChecked from code updates the flag and visuals without raising
 * Click. A mouse-up on the icon flips them and then raises Click. Hovering recolors the icon, and
 * a press shifts it down a pixel until release or leave.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SynoVel.Util;
using FontAwesome.WPF;

namespace SynoVel.Controls
{
    /// <summary>
    /// Interaction logic for DorvelixToggleButton.xaml
    /// </summary>
    public partial class DorvelixToggleButton : UserControl
    {
		public event RoutedEventHandler Click;
		private bool _isChecked;
		/// <summary>
		/// The setter keeps faIcon and the tooltip in step with the flag, but it raises no event.
		/// </summary>
		public bool IsChecked
		{
			get => _isChecked;
			set
			{
				_isChecked = value;
				if (_isChecked)
				{
					this.faIcon.Icon = FontAwesomeIcon.ToggleOn;
					this.ToolTip = "On";
				}
				else
				{
					this.faIcon.Icon = FontAwesomeIcon.ToggleOff;
					this.ToolTip = "Off";
				}
			}
		}

		public DorvelixToggleButton()
		{
			this.InitializeComponent();
		}

		private void DorvelixToggleButton_OnMouseUp(object sender, MouseButtonEventArgs e)
		{
		}

		private void DorvelixToggleButton_OnMouseEnter(object sender, MouseEventArgs e)
		{
			this.faIcon.Foreground = ColorManager.Instance.ButtonBackgroundColor;
		}

		private void DorvelixToggleButton_OnMouseLeave(object sender, MouseEventArgs e)
		{
			this.faIcon.Foreground = this.Foreground;
			// Also undoes the pressed offset, for a press released outside the button.
			this.faIcon.Margin = new Thickness(0, 0, 0, 0);
		}

		private void FaIcon_OnMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (this.IsChecked)
			{
				this.faIcon.Icon = FontAwesomeIcon.ToggleOff;
				this.ToolTip = "Off";
			}
			else
			{
				this.faIcon.Icon = FontAwesomeIcon.ToggleOn;
				this.ToolTip = "On";
			}
			// The visuals above are chosen from the old value before the flag flips, so they end
			// up matching the new state.
			_isChecked = !_isChecked;
			this.Click?.Invoke(this, e);
		}

		private void DorvelixToggleButton_OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Pins Width to the current rendered width, replacing automatic sizing from here on.
			this.Width = this.ActualWidth;
			this.faIcon.Margin = new Thickness(0, 1, 0, 0);
		}

		private void DorvelixToggleButton_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.faIcon.Margin = new Thickness(0, 0, 0, 0);
		}
	}
}
