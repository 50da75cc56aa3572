/*
 * Code-behind for a text box that shows a border only while hovered and reports an edit only when
 * focus leaves. It stores the text when focus arrives. On focus loss it raises TextChangedYes if
 * the text differs from the stored copy, so typing and then restoring the original text raises
 * nothing. Text, accepting return and the loading icon's visibility are dependency properties for
 * the XAML to bind.
 */
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SynoVel.Controls {
    /// <summary>
    /// Interaction logic for EditableTextControl.xaml
    /// </summary>
    public partial class EditableTextControl : UserControl {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditableTextControl), new UIPropertyMetadata("ButtonText"));

        
        public static readonly DependencyProperty AcceptsReturnProperty =
            DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(EditableTextControl), new UIPropertyMetadata(false));
        
        /// <summary>
        /// Typed as Visibility rather than bool so it can bind straight to an element's Visibility.
        /// It defaults to Hidden, which keeps the element's layout space.
        /// </summary>
        public static readonly DependencyProperty ShowLoadingIconProperty =
            DependencyProperty.Register("ShowLoadingIcon", typeof(Visibility), typeof(EditableTextControl), new UIPropertyMetadata(Visibility.Hidden));

        public EditableTextControl() {
            InitializeComponent();
        }


        #region Event Handling

        /// <summary>
        /// Raised only from the lost-focus handler, with the focus event args.
        /// </summary>
        public event RoutedEventHandler TextChangedYes;

        #endregion

        #region Properties
        public string Text {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        
        public bool AcceptsReturn {
            get { return (bool)GetValue(AcceptsReturnProperty); }
            set { SetValue(AcceptsReturnProperty, value); }
        }

        public Visibility ShowLoadingIcon {
            get { return (Visibility)GetValue(ShowLoadingIconProperty); }
            set { SetValue(ShowLoadingIconProperty, value); }
        }
        #endregion

        /// <summary>
        /// A snapshot of textBox.Text taken when focus arrives and compared when focus leaves; it
        /// is null until the control first gains focus.
        /// </summary>
        string tmpTextWhenFocusWasGained = null;

        private void UIElement_OnMouseEnter(object sender, MouseEventArgs e) {
            textBox.BorderBrush = Brushes.CornflowerBlue;
        }

        private void UIElement_OnMouseLeave(object sender, MouseEventArgs e) {
            textBox.BorderBrush = Brushes.Transparent;
        }

        private void UIElement_OnLostFocus(object sender, RoutedEventArgs e) {
            textBox.BorderBrush = Brushes.Transparent;
            // String != compares by value, so the event fires only when the text differs from the
            // snapshot, and only if someone subscribed.
            if (tmpTextWhenFocusWasGained != textBox.Text && TextChangedYes != null) {
                TextChangedYes(this, e);
            }
        }

        private void UIElement_OnGotFocus(object sender, RoutedEventArgs e) {
            tmpTextWhenFocusWasGained = textBox.Text;
        }
    }
}
