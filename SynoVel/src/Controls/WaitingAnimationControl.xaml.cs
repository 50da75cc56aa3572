using System.Windows.Controls;

namespace SynoVel.Controls
{
    /// <summary>
    /// A busy indicator, shown while a login runs.
    /// </summary>
    public partial class WaitingAnimationControl : UserControl
    {
        public WaitingAnimationControl()
        {
            InitializeComponent();
        }
    }
}
