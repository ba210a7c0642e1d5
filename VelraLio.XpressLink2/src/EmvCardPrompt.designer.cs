using System;
using Foundation;
using AppKit;

namespace VelraLio.XpressLink2
{
    [Register ("EmvCardPrompt")]
    public class EmvCardPrompt : NSWindow
    {
        public EmvCardPrompt (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public EmvCardPrompt (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }
    }

    [Register ("EmvCardPromptController")]
    public class EmvCardPromptController : NSWindowController
    {
        public EmvCardPromptController (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public EmvCardPromptController (NSCoder coder) : base (coder)
        {
        }

        public EmvCardPromptController () : base ("EmvCardPrompt")
        {
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }

        public new EmvCardPrompt Window
        {
            get { return (EmvCardPrompt)base.Window; }
        }
    }
}
