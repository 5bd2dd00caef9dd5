/*
 * Registers an empty AppKit view subclass under the Objective-C class name CustomNSView.
 */
using Foundation;
using AppKit;
using CoreGraphics;

namespace WaveEditor.WaveIntegration
{
    [Register("CustomNSView")]
    public class CustomNSView : NSView
    {
        /// <summary>
        /// Lets native code create this view through initWithFrame:.
        /// </summary>
        [Export("initWithFrame:")]
        public CustomNSView(CGRect frame) : base(frame)
        {
        }
    }
}
