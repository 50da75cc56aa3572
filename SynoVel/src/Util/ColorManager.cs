/*
 * Keeps button colors as hex strings in one shared object and turns them into WPF brushes for data
 * binding. Callers reach it only through Instance. A string setter updates the backing field, then
 * raises PropertyChanged under the matching brush property's name, so bound controls re-read that
 * brush. Each brush getter parses the current string into a new SolidColorBrush on every read. The
 * two border brushes are fixed colors.
 */
using log4net;
using System.Windows.Media;
using System.ComponentModel;

namespace SynoVel.Util
{
    public class ColorManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Set on the first read of Instance and returned on every later read.
        /// </summary>
        private static ColorManager instance;

        private string _buttonBackgroundColor = "#e6e8ea";
        private string _buttonForegroundColor = "#fff";

        private string _buttonCancelBackgroundColor = "#ddd";
        private string _buttonCancelForegroundColor = "#222";

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ColorManager()
        {
        }

        public static ColorManager Instance
        {
            get
            {
                // The instance is created lazily here rather than in a static initializer, so it
                // exists only once something asks for it.
                if (instance == null)
                {
                    instance = new ColorManager();
                }
                return instance;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        public string ButtonBackgroundColorString { 
            get
            {
                return _buttonBackgroundColor;
            }
            set
            {
                _buttonBackgroundColor = value;
                // With no subscribers the event is null, so the field still changes but nothing is
                // raised.
                if (PropertyChanged != null)
                {
                    // Both names are raised so bindings to either the brush or the raw string
                    // refresh.
                    PropertyChanged(this, new PropertyChangedEventArgs("ButtonBackgroundColor"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ButtonBackgroundColorString"));
                }

            }
        }

        public SolidColorBrush ButtonBackgroundColor
        {
            get
            {
                // Conversion runs on every read, so a stored string that BrushConverter cannot
                // parse only fails here, not when it was set.
                var bc = new BrushConverter();
                return (SolidColorBrush)bc.ConvertFrom(_buttonBackgroundColor);
            }
        }

        public string ButtonForegroundColorString
        {
            // Only the brush name is announced, because this property has no getter to bind to.
            set
            {
                _buttonForegroundColor = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ButtonForegroundColor"));
                }
            }
        }

        public SolidColorBrush ButtonForegroundColor
        {
            get
            {
                var bc = new BrushConverter();
                return (SolidColorBrush)bc.ConvertFrom(_buttonForegroundColor);
            }
        }



        public string ButtonCancelBackgroundColorString
        {
            get
            {
                return _buttonCancelBackgroundColor;
            }
            set
            {
                _buttonCancelBackgroundColor = value;
                // As with the foreground setters, only the brush name is raised, not the string's
                // own name.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ButtonCancelBackgroundColor"));
                }

            }
        }

        public SolidColorBrush ButtonCancelBackgroundColor
        {
            get
            {
                var bc = new BrushConverter();

                return (SolidColorBrush)bc.ConvertFrom(_buttonCancelBackgroundColor);
            }
        }

        public string ButtonCancelForegroundColorString
        {
            set
            {
                _buttonCancelForegroundColor = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ButtonCancelForegroundColor"));
                }
            }
        }

        public SolidColorBrush ButtonCancelForegroundColor
        {
            get
            {
                var bc = new BrushConverter();
                return (SolidColorBrush)bc.ConvertFrom(_buttonCancelForegroundColor);
            }
        }


        public Brush BorderBrushError
        {
            // Each read returns a fresh brush, so two reads are never the same object.
            get { return new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 50, 50)); }
        }

        public Brush BorderBrushStandard
        {
            get { return new SolidColorBrush(System.Windows.Media.Color.FromRgb(204, 204, 204)); }
        }
    }
}
