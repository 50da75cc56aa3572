/*
 * Wraps a FontAwesome icon as a clickable glyph button whose Icon and Spin settings are dependency
 * properties for use in markup. Hovering tints the icon with ColorManager's shared button color.
 * Pressing shifts it two pixels down until mouse-up or leave.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SynoVel.Util;
using FontAwesome.WPF;

namespace SynoVel.Controls
{
	/// <summary>
	/// Interaction logic for FontAwesomeButton.xaml
	/// </summary>
	public partial class FontAwesomeButton : UserControl
	{
		#region Bindings

		public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(FontAwesomeIcon), typeof(FontAwesomeButton), new PropertyMetadata(FontAwesomeIcon.None));
		public static readonly DependencyProperty SpinProperty = DependencyProperty.Register("Spin", typeof(bool), typeof(FontAwesomeButton), new UIPropertyMetadata(false));
		

		public FontAwesomeIcon Icon
		{
			get => (FontAwesomeIcon)GetValue(IconProperty);
			set => SetValue(IconProperty, value);
		}

		public bool Spin
		{
			get => (bool)GetValue(SpinProperty);
			set => SetValue(SpinProperty, value);
		}
		#endregion
		public FontAwesomeButton()
		{
			this.InitializeComponent();
		}
		
		private void FontAwesomeButton_OnMouseEnter(object sender, MouseEventArgs e)
		{
			this.faIcon.Foreground = ColorManager.Instance.ButtonBackgroundColor;
		}

		private void FontAwesomeButton_OnMouseLeave(object sender, MouseEventArgs e)
		{
			// Restores the control's own Foreground and clears the press offset, so a press that
			// ends outside the button still resets.
			this.faIcon.Foreground = this.Foreground;
			this.faIcon.Margin = new Thickness(0, 0, 0, 0);
		}

		private void FontAwesomeButton_OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			// The two-pixel drop is this control's pressed cue, larger than the one pixel used by
			// the other buttons.
			this.faIcon.Margin = new Thickness(0, 2, 0, 0);
		}

		private void FontAwesomeButton_OnMouseUp(object sender, MouseButtonEventArgs e)
		{
			this.faIcon.Margin = new Thickness(0, 0, 0, 0);
		}
	}
}
