using System;
using Foundation;
using AppKit;

using PinPadDevice2.BELTELORPinpadLib.Classes;

using VelraLio.Hardware.PinPad.Classes;

namespace VelraLio.Hardware.PinPad
{
    public partial class FormSetup : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public FormSetup(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public FormSetup(NSCoder coder) : base(coder)
        {
        }

        #endregion

        #region Overrides



        /// <summary>
        /// No window setup happens here; the controller builds the content view in its own
        /// AwakeFromNib.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        #endregion
    }
}
