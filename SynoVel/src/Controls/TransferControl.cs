/*
 * Abstract user control base that exposes a public transfer status field and requires subclasses
 * to implement StartIdleTransfer.
 */
using SynoVel.Util;

namespace SynoVel.Controls
{
    public abstract class TransferControl : System.Windows.Controls.UserControl
    {
        #region Fields
        public TransferStatusEnum TransferStatus;
        #endregion

        #region Methods
        public abstract void StartIdleTransfer();
        #endregion
    }
}
