using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// DebitUpdate Transaction Class
    /// </summary>
    public abstract class DebitUpdate : UpdateTransaction
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected DebitUpdate()
        {
            TranType = XWebTranType.DebitUpdateTransaction;
        }
    }
}
