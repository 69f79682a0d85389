/*
 * Draws the localized "Drop your files here!" hint, tilted by a fixed angle, near the middle of
 * the view. The text is measured in a box of at most 250 by 300 points, centred on the bounds,
 * then moved to make up for the tilt.
 */
using System;
using Foundation;
using AppKit;

namespace Subtitles
{
	[Register ("HintView")]
	public class HintView : NSView
	{
		public HintView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public HintView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		public override void DrawRect (CoreGraphics.CGRect dirtyRect)
		{
			CoreGraphics.CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
			// π/12 is 15 degrees. The turn is about the context's origin, not the view's centre,
			// which is why the draw point is shifted below.
			context.RotateCTM ((float)(Math.PI / 12));
			string text = Localizer.Localize ("Drop your\nfiles here!");
			NSStringAttributes attributes = new NSStringAttributes ();
			attributes.Font = NSFont.FromFontName ("DancingScript-Bold", 30);
			attributes.ForegroundColor = NSColor.FromCalibratedWhite (119f / 255f, 1);
			NSAttributedString attributedText = new NSAttributedString (text, attributes);
			CoreGraphics.CGRect textRect = attributedText.BoundingRectWithSize (new CoreGraphics.CGSize (250, 300), NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.UsesFontLeading);
			CoreGraphics.CGPoint shift = default (CoreGraphics.CGPoint);
			// The shift grows with the text's size. A 200 by 80 box with sin 15° ≈ 0.259 gives X ≈
			// 80 × 0.259 ≈ 20.7 and Y ≈ −200 × 0.259 / 2 ≈ −25.9.
			shift.X = (nfloat)(textRect.Height * Math.Sin (Math.PI / 12));
			shift.Y = -(nfloat)(textRect.Width * Math.Sin (Math.PI / 12)) / 2;
			// Rounding puts the unrotated centre point on whole points.
			nfloat x = (nfloat)Math.Round (Bounds.Width / 2 - textRect.Width / 2);
			nfloat y = (nfloat)Math.Round (Bounds.Height / 2 - textRect.Height / 2);
			attributedText.DrawAtPoint (new CoreGraphics.CGPoint (x + shift.X, y + shift.Y));
		}
	}
}
