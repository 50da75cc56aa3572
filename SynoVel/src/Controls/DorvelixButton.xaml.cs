/*
 * Implements a flat, themed push button that exposes its text, icon, margins and colors as
 * dependency properties and gives hover and press feedback through mouse handlers on the
 * borderOuter element. Setting BackgroundColor derives a darker BorderBrushBottom through a
 * property-changed callback, and the constructor performs the same derivation for the default
 * color. Hover and press tint the border by fixed scRGB offsets, and a press also nudges it down
 * one pixel. ButtonClicked clears that offset and raises Click, while leaving the control restores
 * both and rebinds the background to ColorManager's shared button color.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using SynoVel.Util;
using FontAwesome.WPF;

namespace SynoVel.Controls
{
    /// <summary>
    /// Interaction logic for DorvelixButton.xaml
    /// </summary>
    public partial class DorvelixButton : UserControl
    {
        /// <summary>
        /// Exposes the shared ColorManager singleton as an instance member, so bindings whose
        /// source is this control can reach it.
        /// </summary>
        public ColorManager ColorManager => ColorManager.Instance;

        #region Bindings
        /// <summary>
        /// A button with no Text set shows the literal "ButtonText".
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(DorvelixButton), new UIPropertyMetadata("ButtonText"));
		
		
		public event RoutedEventHandler Click;


		public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(FontAwesomeIcon), typeof(DorvelixButton), new PropertyMetadata(FontAwesomeIcon.None));
		public static readonly DependencyProperty IconSizeProperty = DependencyProperty.Register("IconSize", typeof(int), typeof(DorvelixButton), new PropertyMetadata(16));

		public static readonly DependencyProperty BorderBrushBottomProperty =
			DependencyProperty.Register("BorderBrushBottom", typeof(SolidColorBrush), typeof(DorvelixButton), new PropertyMetadata());
		/// <summary>
		/// The callback keeps BorderBrushBottom 0.15 darker per scRGB channel than the new
		/// background, so a channel at 0.80 yields 0.65. It assumes the new value is a
		/// SolidColorBrush.
		/// </summary>
		public static readonly DependencyProperty BackgroundColorProperty =
			DependencyProperty.Register("BackgroundColor", typeof(SolidColorBrush), typeof(DorvelixButton), new PropertyMetadata((SolidColorBrush)new BrushConverter().ConvertFrom("#e6e8ea"), (o, args) =>
			{
				var color = (args.NewValue as SolidColorBrush).Color;
				(o as DorvelixButton).BorderBrushBottom = new SolidColorBrush(Color.FromScRgb(255, color.ScR - 0.15f, color.ScG - 0.15f, color.ScB - 0.15f));
			}));

		public static readonly DependencyProperty IconMarginProperty =
			DependencyProperty.Register("IconMargin", typeof(Thickness), typeof(DorvelixButton), new PropertyMetadata(new Thickness(10,-1,0,0)));
		public static readonly DependencyProperty LabelMarginProperty =
			DependencyProperty.Register("LabelMargin", typeof(Thickness), typeof(DorvelixButton), new PropertyMetadata(new Thickness(10,0,10,0)));

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}
		public FontAwesomeIcon Icon
		{
			get => (FontAwesomeIcon)GetValue(IconProperty);
			set => SetValue(IconProperty, value);
		}
		public int IconSize
		{
			get => (int)GetValue(IconSizeProperty);
			set => SetValue(IconSizeProperty, value);
		}

		public SolidColorBrush BorderBrushBottom
		{
			get => (SolidColorBrush)GetValue(BorderBrushBottomProperty);
			set => SetValue(BorderBrushBottomProperty, value);
		}
		public SolidColorBrush BackgroundColor
		{
			get => (SolidColorBrush)GetValue(BackgroundColorProperty);
			set => SetValue(BackgroundColorProperty, value);
		}
		public Thickness IconMargin
		{
			get => (Thickness)GetValue(IconMarginProperty);
			set => SetValue(IconMarginProperty, value);
		}
		public Thickness LabelMargin
		{
			get => (Thickness)GetValue(LabelMarginProperty);
			set => SetValue(LabelMarginProperty, value);
		}
		#endregion

		public DorvelixButton()
		{
			this.InitializeComponent();

			// WPF does not run a property-changed callback for a metadata default, so the bottom
			// border for the default BackgroundColor is computed here. A later BackgroundColor
			// assignment runs the callback and replaces this brush.
			this.BorderBrushBottom = new SolidColorBrush(Color.FromScRgb(255, this.BackgroundColor.Color.ScR - 0.15f, this.BackgroundColor.Color.ScG - 0.15f, this.BackgroundColor.Color.ScB - 0.15f));
		}

		private void ButtonClicked(object sender, MouseButtonEventArgs e)
		{
			this.borderOuter.Margin = new Thickness(0, 0, 0, 0);
			// The mouse event args are passed on as the RoutedEventArgs of Click, with this
			// control as sender.
			Click?.Invoke(this, e);
		}

		private void ButtonDown(object sender, MouseButtonEventArgs e)
		{
			var origColor = this.BackgroundColor.Color;

			// The pressed shade is 0.1 darker per channel than BackgroundColor, deeper than the
			// 0.05 hover tint. The one-pixel top margin makes the button appear pushed in.
			this.borderOuter.Background = new SolidColorBrush(Color.FromScRgb(255, origColor.ScR - 0.1f, origColor.ScG - 0.1f, origColor.ScB - 0.1f));
			this.borderOuter.Margin = new Thickness(0, 1, 0, 0);
		}

		private void MouseEnterHandler(object sender, MouseEventArgs e)
		{
			// The hover tint starts from ColorManager's shared button color, not from this
			// control's BackgroundColor.
			var origColor = ColorManager.Instance.ButtonBackgroundColor.Color;

			this.borderOuter.Background = new SolidColorBrush(Color.FromScRgb(255, origColor.ScR - 0.05f, origColor.ScG - 0.05f, origColor.ScB - 0.05f));
		}

		private void MouseLeaveHandler(object sender, MouseEventArgs e)
		{
			this.borderOuter.Background = ColorManager.Instance.ButtonBackgroundColor;
			// Also undoes the pressed offset, for a press released outside the button.
			this.borderOuter.Margin = new Thickness(0, 0, 0, 0);
			
			// The local Background assignments in MouseEnterHandler and ButtonDown replace any
			// binding on the border. Rebinding here lets the border follow later changes to
			// ColorManager's ButtonBackgroundColor, and the binding takes over from the local
			// value set just above.
			Binding bg = new Binding("ButtonBackgroundColor");
			bg.Source = ColorManager.Instance;
			BindingOperations.SetBinding(this.borderOuter, Border.BackgroundProperty, bg);
		}
	}
}
