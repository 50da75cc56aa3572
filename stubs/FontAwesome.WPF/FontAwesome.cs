// Plain stand-in for the FontAwesome.WPF icon controls, whose package is not served. There is no icon
// font here: an icon is drawn as its name in small text.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        None,
        AddressBook,
        Check,
        CheckCircle,
        ChevronDown,
        ChevronUp,
        Circle,
        ClockOutline,
        CloudDownload,
        CloudUpload,
        Cog,
        Copy,
        Envelope,
        Exchange,
        ExternalLink,
        FolderOpen,
        HourglassHalf,
        Inbox,
        Link,
        PaperPlane,
        Pause,
        Pencil,
        Play,
        QuestionCircle,
        Refresh,
        SignIn,
        Spinner,
        Tachometer,
        Times,
        ToggleOff,
        ToggleOn,
        Trash
    }

    /// <summary>An icon as an image.</summary>
    public class ImageAwesome : Image
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(FontAwesomeIcon), typeof(ImageAwesome), new PropertyMetadata(FontAwesomeIcon.None, Redraw));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(ImageAwesome), new PropertyMetadata(Brushes.Black, Redraw));
        /// <summary>
        /// Spin has no change callback in this stub, so setting it on either control draws no
        /// motion. The library's controls rotate the icon continuously while Spin is true.
        /// </summary>
        public static readonly DependencyProperty SpinProperty = DependencyProperty.Register("Spin", typeof(bool), typeof(ImageAwesome));

        public FontAwesomeIcon Icon
        {
            get { return (FontAwesomeIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public bool Spin
        {
            get { return (bool)GetValue(SpinProperty); }
            set { SetValue(SpinProperty, value); }
        }

        private static void Redraw(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (ImageAwesome)d;
            if (image.Icon == FontAwesomeIcon.None)
            {
                image.Source = null;
                return;
            }
            var text = new FormattedText(image.Icon.ToString(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, image.Foreground, 1.0);
            image.Source = new DrawingImage(new GeometryDrawing(image.Foreground, null, text.BuildGeometry(new Point(0, 0))));
        }
    }

    /// <summary>An icon as text.</summary>
    public class FontAwesome : TextBlock
    {
        /// <summary>
        /// Unlike the library, Text becomes the enum member's name and no icon font is set. WPF
        /// does not run the callback for the default value, so the text stays empty until Icon is
        /// set to a member other than None.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(FontAwesomeIcon), typeof(FontAwesome), new PropertyMetadata(FontAwesomeIcon.None, (d, e) => ((FontAwesome)d).Text = e.NewValue.ToString()));
        public static readonly DependencyProperty SpinProperty = DependencyProperty.Register("Spin", typeof(bool), typeof(FontAwesome));

        public FontAwesomeIcon Icon
        {
            get { return (FontAwesomeIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public bool Spin
        {
            get { return (bool)GetValue(SpinProperty); }
            set { SetValue(SpinProperty, value); }
        }
    }
}
