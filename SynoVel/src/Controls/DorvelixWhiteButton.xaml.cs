/*
 * Code-behind for a flat text-and-icon button whose press and hover feedback here changes only its
 * foreground color and the top margin of the panel named sp. Text, a spin flag, the icon, its
 * size, margins and a bottom border brush are dependency properties for the XAML to bind.
 * Mouse-down nudges sp two pixels down. Mouse-up or mouse-enter puts it back and paints the
 * foreground with ColorManager's button background color. Leaving restores the offset and the grey
 * held in ButtonColor. Click is raised from ButtonClicked whenever a handler is attached.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SynoVel.Util;

namespace SynoVel.Controls {
    /// <summary>
    /// Interaction logic for DorvelixWhiteButton.xaml
    /// </summary>
    public partial class DorvelixWhiteButton : UserControl {
        /// <summary>
        /// The resting foreground, applied on mouse leave; SynoVelUtil parses it from a hex string
        /// once per instance.
        /// </summary>
        private System.Windows.Media.Brush ButtonColor = SynoVelUtil.GetColorBrush("#555");

        public DorvelixWhiteButton()
        {
            InitializeComponent();
        }

        #region Dependency Properties

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(DorvelixWhiteButton), new UIPropertyMetadata("ButtonText"));

        public static readonly DependencyProperty SpinProperty =
            DependencyProperty.Register("Spin", typeof(bool), typeof(DorvelixWhiteButton), new UIPropertyMetadata(false));

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(FontAwesome.WPF.FontAwesomeIcon), typeof(DorvelixWhiteButton), new PropertyMetadata(FontAwesome.WPF.FontAwesomeIcon.None));

        public static readonly DependencyProperty IconSizeProperty =
            DependencyProperty.Register("IconSize", typeof(int), typeof(DorvelixWhiteButton), new PropertyMetadata(14));

        /// <summary>
        /// This has no default, and nothing in this class sets it, so it stays null unless a caller
        /// or the XAML assigns it.
        /// </summary>
        public static readonly DependencyProperty BorderBrushBottomProperty =
            DependencyProperty.Register("BorderBrushBottom", typeof(System.Windows.Media.SolidColorBrush), typeof(DorvelixWhiteButton), new PropertyMetadata());

        public static readonly DependencyProperty IconMarginProperty =
            DependencyProperty.Register("IconMargin", typeof(Thickness), typeof(DorvelixWhiteButton), new PropertyMetadata(new Thickness(10, -1, 0, 0)));

        /// <summary>
        /// The label's left margin defaults to 5 here, against 10 on the cancel button.
        /// </summary>
        public static readonly DependencyProperty LabelMarginProperty =
            DependencyProperty.Register("LabelMargin", typeof(Thickness), typeof(DorvelixWhiteButton), new PropertyMetadata(new Thickness(5, 0, 10, 0)));

        #endregion

        #region Properties
        public string Text { 
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool Spin {
            get { return (bool)GetValue(SpinProperty); }
            set { SetValue(SpinProperty, value); }
        }

        public FontAwesome.WPF.FontAwesomeIcon Icon {
            get { return (FontAwesome.WPF.FontAwesomeIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public int IconSize { 
            get { return (int)GetValue(IconSizeProperty); }
            set { SetValue(IconSizeProperty, value); }
        }

        public System.Windows.Media.SolidColorBrush BorderBrushBottom {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(BorderBrushBottomProperty); }
            set { SetValue(BorderBrushBottomProperty, value); }
        }
        
        public Thickness IconMargin {
            get { return (Thickness)GetValue(IconMarginProperty); }
            set { SetValue(IconMarginProperty, value); }
        }

        public Thickness LabelMargin {
            get { return (Thickness)GetValue(LabelMarginProperty); }
            set { SetValue(LabelMarginProperty, value); }
        }
        #endregion

        /// <summary>
        /// Raises Click with this control as sender and the mouse args when a handler is attached.
        /// Unlike the cancel button, this method leaves sp's offset to the other handlers.
        /// </summary>
        private void ButtonClicked(object sender, MouseButtonEventArgs e) {
            if (Click != null) {
                Click(this, e);
            }
        }

        private void ButtonDown(object sender, MouseButtonEventArgs e) {
            // A two-pixel top margin on sp gives the pressed look; the up/enter and leave handlers
            // reset it to zero.
            sp.Margin = new Thickness(0, 2, 0, 0);
        }

        /// <summary>
        /// It takes MouseEventArgs so that one method can serve both mouse-up, whose
        /// MouseButtonEventArgs derives from it, and mouse-enter.
        /// </summary>
        private void MouseUpAndMouseEnterHandler(object sender, MouseEventArgs e) {
            this.Foreground = ColorManager.Instance.ButtonBackgroundColor;
            sp.Margin = new Thickness(0, 0, 0, 0);
        }

        private void MouseLeaveHandler(object sender, MouseEventArgs e) {
            // Leaving also clears a press that was released outside the control, so the content
            // does not stay shifted.
            sp.Margin = new Thickness(0, 0, 0, 0);
            this.Foreground = ButtonColor;
        }

        #region Event Handling

        /// <summary>
        /// Subscribers get the mouse button args from ButtonClicked, typed as RoutedEventArgs.
        /// </summary>
        public event RoutedEventHandler Click;

        #endregion
    }
}
