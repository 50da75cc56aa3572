/*
 * Code-behind for a cancel-styled button built as a UserControl. It exposes text, icon, size,
 * margins and colors as dependency properties for the XAML to bind, and raises its own Click event
 * from its mouse handlers. Its shades come from ColorManager.Instance's cancel background color,
 * made darker on each ScRGB channel: 0.05 on hover, 0.1 while pressed and 0.15 for the bottom
 * border. Pressing moves the outer border down one pixel, and releasing or leaving moves it back.
 * Leaving also rebinds the background to the shared color, so later ColorManager changes show
 * through.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using SynoVel.Util;

namespace SynoVel.Controls {
    /// <summary>
    /// Interaction logic for DorvelixCancelButton.xaml
    /// </summary>
    public partial class DorvelixCancelButton : UserControl {
        public DorvelixCancelButton() {
            InitializeComponent();
            // The bottom border starts 0.15 darker per channel than the shared cancel color, so
            // channels 0.8/0.5/0.4 become 0.65/0.35/0.25. The BackgroundColor callback recomputes
            // it only when that property changes, so this line covers the default case.
            BorderBrushBottom = new SolidColorBrush(Color.FromScRgb(255, ColorManager.Instance.ButtonCancelBackgroundColor.Color.ScR-0.15f, ColorManager.Instance.ButtonCancelBackgroundColor.Color.ScG - 0.15f, ColorManager.Instance.ButtonCancelBackgroundColor.Color.ScB - 0.15f));
        }

        #region Dependency Properties

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof (string), typeof(DorvelixCancelButton), new UIPropertyMetadata("ButtonText"));

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof (FontAwesome.WPF.FontAwesomeIcon), typeof(DorvelixCancelButton), new PropertyMetadata(FontAwesome.WPF.FontAwesomeIcon.None));

        public static readonly DependencyProperty IconSizeProperty =
            DependencyProperty.Register("IconSize", typeof(int), typeof(DorvelixCancelButton), new PropertyMetadata(16));

        /// <summary>
        /// This has no default in its metadata. The constructor and the BackgroundColor change
        /// callback fill it in.
        /// </summary>
        public static readonly DependencyProperty BorderBrushBottomProperty =
            DependencyProperty.Register("BorderBrushBottom", typeof(SolidColorBrush), typeof(DorvelixCancelButton), new PropertyMetadata());

        /// <summary>
        /// The default comes from parsing ColorManager's color string once, when this type's static
        /// fields are initialized. Later changes to that string do not change the default.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyProperty.Register(
                "BackgroundColor", 
                typeof(SolidColorBrush), 
                typeof(DorvelixCancelButton), 
                new PropertyMetadata(new BrushConverter().ConvertFrom(ColorManager.Instance.ButtonCancelBackgroundColorString) as SolidColorBrush, (DependencyObject o, DependencyPropertyChangedEventArgs args) => {
                    // This runs on each new BackgroundColor value and rebuilds the bottom border
                    // 0.15 darker per channel from the new brush's color, so the two stay in step
                    // when a caller overrides the background.
                    Color c = (args.NewValue as SolidColorBrush).Color;
                    (o as DorvelixCancelButton).BorderBrushBottom = new SolidColorBrush(Color.FromScRgb(255, c.ScR-0.15f, c.ScG-0.15f, c.ScB-0.15f));
                }));

        public static readonly DependencyProperty IconMarginProperty =
            DependencyProperty.Register("IconMargin", typeof(Thickness), typeof(DorvelixCancelButton), new PropertyMetadata(new Thickness(10, -1, 0, 0)));

        public static readonly DependencyProperty LabelMarginProperty =
            DependencyProperty.Register("LabelMargin", typeof(Thickness), typeof(DorvelixCancelButton), new PropertyMetadata(new Thickness(10, 0, 10, 0)));

        #endregion

        #region Properties
        /// <summary>
        /// Exposes the shared singleton as an instance property, so bindings whose source is this
        /// control can reach ColorManager through it.
        /// </summary>
        public ColorManager ColorManager {
            get { return ColorManager.Instance; }
        }

        public string Text {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public FontAwesome.WPF.FontAwesomeIcon Icon {
            get { return (FontAwesome.WPF.FontAwesomeIcon) GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public int IconSize {
            get { return (int)GetValue(IconSizeProperty); }
            set { SetValue(IconSizeProperty, value); }
        }

        public SolidColorBrush BorderBrushBottom {
            get { return (SolidColorBrush) GetValue(BorderBrushBottomProperty); }
            set { SetValue(BorderBrushBottomProperty, value); }
        }

        public SolidColorBrush BackgroundColor {
            get { return (SolidColorBrush) GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public Thickness IconMargin {
            get { return (Thickness) GetValue(IconMarginProperty); }
            set { SetValue(IconMarginProperty, value); }
        }

        public Thickness LabelMargin {
            get { return (Thickness) GetValue(LabelMarginProperty); }
            set { SetValue(LabelMarginProperty, value); }
        }
        #endregion

        /// <summary>
        /// Undoes the one-pixel pressed offset, then raises Click with this control as sender and
        /// the mouse args, but only if a handler is attached.
        /// </summary>
        private void ButtonClicked(object sender, MouseButtonEventArgs e) {
            borderOuter.Margin = new Thickness(0, 0, 0, 0);
            if (Click != null) {
                Click(this, e);
            }
        }

        private void ButtonDown(object sender, MouseButtonEventArgs e) {

            // Hover and press shades are taken from ColorManager, not from the BackgroundColor
            // property. A BackgroundColor set on one instance changes its bottom border but not
            // these shades.
            Color c = ColorManager.Instance.ButtonCancelBackgroundColor.Color;

            // The pressed shade is 0.1 darker per channel, so a channel of 0.8 becomes 0.7.
            borderOuter.Background = new SolidColorBrush(Color.FromScRgb(255, c.ScR - 0.1f, c.ScG - 0.1f, c.ScB - 0.1f));

            // A 1-pixel top margin shifts the face down while pressed, and ButtonClicked or
            // MouseLeaveHandler puts it back.
            borderOuter.Margin = new Thickness(0, 1, 0, 0);
        }

        private void MouseEnterHandler(object sender, MouseEventArgs e) {

            Color c = ColorManager.Instance.ButtonCancelBackgroundColor.Color;

            // The hover shade is 0.05 darker per channel, which puts it between the normal color
            // and the pressed shade.
            borderOuter.Background = new SolidColorBrush(Color.FromScRgb(255, c.ScR - 0.05f, c.ScG - 0.05f, c.ScB - 0.05f));
        }

        private void MouseLeaveHandler(object sender, MouseEventArgs e) {
            borderOuter.Background = (ColorManager.Instance.ButtonCancelBackgroundColor);
            // Also undoes the pressed offset, for a press released outside the button.
            borderOuter.Margin = new Thickness(0, 0, 0, 0);
            // Restores a binding to ColorManager.Instance.ButtonCancelBackgroundColor. The direct
            // brush assignments in the hover, press and leave handlers replace the background's
            // value and would otherwise leave it fixed.
            borderOuter.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("ButtonCancelBackgroundColor") {
                Source = ColorManager.Instance
            });
        }

        #region Event Handling

        /// <summary>
        /// Raised only from ButtonClicked; handlers receive the mouse button args typed as
        /// RoutedEventArgs.
        /// </summary>
        public event RoutedEventHandler Click;

        #endregion
    }
}
