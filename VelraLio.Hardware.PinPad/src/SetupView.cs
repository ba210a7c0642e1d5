/*
 * Backs the SetupView nib view. Both constructors run the empty Initialize, so setup added there
 * applies however the view is created.
 */
using System;

using AppKit;

using Foundation;

namespace VelraLio.Hardware.PinPad
{
    public partial class SetupView : NSView
    {
        #region Constructors

        public SetupView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public SetupView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        #endregion

        private void Initialize()
        {
        }
    }
}
