using System;
using Foundation;
using AppKit;

namespace Subtitles
{
	[Register ("HintView")]
	public class HintView : NSView
	{
		public HintView (IntPtr aa) : base (aa)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public HintView (NSCoder aa) : base (aa)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		/// <summary>
		/// Rotates the canvas by 15 degrees (pi/12), then shifts the text by the sine of that angle
		/// so the rotated block stays roughly centred.
		/// </summary>
		public override void DrawRect (CoreGraphics.CGRect aa)
		{
			CoreGraphics.CGContext ab = NSGraphicsContext.CurrentContext.GraphicsPort;
			ab.RotateCTM ((float)(Math.PI / 12));
			string ac = Localizer.Localize ("Drop your\nfiles here!");
			NSStringAttributes ad = new NSStringAttributes ();
			ad.Font = NSFont.FromFontName ("DancingScript-Bold", 30);
			ad.ForegroundColor = NSColor.FromCalibratedWhite (119f / 255f, 1);
			NSAttributedString ae = new NSAttributedString (ac, ad);
			// The text is laid out within a box of at most 250 by 300.
			CoreGraphics.CGRect af = ae.BoundingRectWithSize (new CoreGraphics.CGSize (250, 300), NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.UsesFontLeading);
			CoreGraphics.CGPoint ag = default (CoreGraphics.CGPoint);
			ag.X = (nfloat)(af.Height * Math.Sin (Math.PI / 12));
			ag.Y = -(nfloat)(af.Width * Math.Sin (Math.PI / 12)) / 2;
			nfloat ah = (nfloat)Math.Round (Bounds.Width / 2 - af.Width / 2);
			nfloat ai = (nfloat)Math.Round (Bounds.Height / 2 - af.Height / 2);
			ae.DrawAtPoint (new CoreGraphics.CGPoint (ah + ag.X, ai + ag.Y));
		}
	}
}
