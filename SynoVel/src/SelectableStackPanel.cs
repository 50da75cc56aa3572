/*
 * A StackPanel that also carries a public, settable IsSelected flag.
 */
using System.Windows.Controls;

namespace SynoVel
{
    public class SelectableStackPanel : StackPanel
    {
        public bool IsSelected;
    }
}
