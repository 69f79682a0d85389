/*
 * Builds small vector icons as NSImages: 22-point check and alert badges, a 14-point play dot and
 * a 14-point hearing-impaired glyph. Each Create method makes an image and locks focus on it so
 * the current graphics context draws into it. It then flips the y axis so path coordinates grow
 * downward, calls the matching Draw method, and unlocks focus before returning the image. The Draw
 * methods paint into whatever NSGraphicsContext is current, so any other caller must set up its
 * own flip. The last four methods return fixed colors for callers to pass in.
 */
using CoreGraphics;
using System.Drawing;
using AppKit;

namespace Subtitles {
	public static class IconFactory {
		public static NSImage CreateLargeCheckIcon (NSColor color) {
			NSImage image = new NSImage(new CGSize(22, 22));
			// LockFocus must come before reading CurrentContext, or the context belongs to some
			// other destination; UnlockFocus must follow the drawing, or later drawing keeps going
			// into this image.
			image.LockFocus();
			CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
			// Translating by the image height and then scaling y by -1 maps a path point (x, y) to
			// (x, 22 - y), so the ring's point (11, 0) lands on the top edge; swapping the two
			// calls would put every point below the image.
			context.TranslateCTM(0, 22);
			context.ScaleCTM(1, -1);
			DrawCheckBadge(color);
			image.UnlockFocus();
			return image;
		}

		/// <summary>
		/// Draws the alert badge: an exclamation mark inside the same ring as the check badge.
		/// </summary>
		public static NSImage CreateLargeAlertIcon (NSColor color) {
			NSImage image = new NSImage(new CGSize(22, 22));
			image.LockFocus();
			CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
			context.TranslateCTM(0, 22);
			context.ScaleCTM(1, -1);
			DrawAlertBadge(color);
			image.UnlockFocus();
			return image;
		}

		public static NSImage CreateSmallPlayIcon (NSColor backgroundColor, NSColor foregroundColor) {
			NSImage image = new NSImage(new CGSize(14, 14));
			image.LockFocus();
			CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
			// The 14 here must match the image height; the Draw methods assume a 14-point square.
			context.TranslateCTM(0, 14);
			context.ScaleCTM(1, -1);
			DrawPlayDot(backgroundColor, foregroundColor);
			image.UnlockFocus();
			return image;
		}

		/// <summary>
		/// DrawHearingImpairedGlyph saves and restores the context itself, so this flip stays in
		/// effect around its own scaling.
		/// </summary>
		public static NSImage CreateSmallHearingImpairedIcon (NSColor color) {
			NSImage image = new NSImage(new CGSize(14, 14));
			image.LockFocus();
			CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
			context.TranslateCTM(0, 14);
			context.ScaleCTM(1, -1);
			DrawHearingImpairedGlyph(color);
			image.UnlockFocus();
			return image;
		}

		/// <summary>
		/// Builds one path from three closed subpaths and fills it once: the check mark, an outer
		/// circle of radius 11 and an inner circle of radius 9, both centered at (11, 11).
		/// </summary>
		public static void DrawCheckBadge (NSColor color) {
			NSBezierPath path = new NSBezierPath();
			// The check mark's outline is about 2 points thick; after the flip its rounded corner
			// near y = 15 is its lowest point, and the long arm rises to the right.
			path.MoveTo(new PointF(10, 12.59f));
			path.LineTo(new PointF(6.63f, 9.22f));
			path.LineTo(new PointF(5.21f, 10.63f));
			path.LineTo(new PointF(9.37f, 14.79f));
			path.LineTo(new PointF(9.39f, 14.77f));
			// These two curves round the bottom corner where the short and long arms meet.
			path.CurveTo(new PointF(10f, 15), new PointF(9.56f, 14.91f), new PointF(9.77f, 15));
			path.CurveTo(new PointF(10.61f, 14.77f), new PointF(10.23f, 15), new PointF(10.44f, 14.91f));
			path.LineTo(new PointF(10.63f, 14.79f));
			path.LineTo(new PointF(17.29f, 8.13f));
			path.LineTo(new PointF(15.87f, 6.72f));
			path.LineTo(new PointF(10, 12.59f));
			path.LineTo(new PointF(10, 12.59f));
			path.ClosePath();
			// The outer circle is four cubic Béziers; each control point sits 11 × 0.552 ≈ 6.07
			// from its end point, which gives the 4.93 and 17.08 offsets.
			path.MoveTo(new PointF(11, 0));
			path.CurveTo(new PointF(0, 11), new PointF(4.93f, 0), new PointF(0, 4.92f));
			path.CurveTo(new PointF(11, 22), new PointF(0, 17.08f), new PointF(4.93f, 22));
			path.CurveTo(new PointF(22, 11), new PointF(17.08f, 22), new PointF(22, 17.08f));
			path.CurveTo(new PointF(11, 0), new PointF(22, 4.92f), new PointF(17.08f, 0));
			path.LineTo(new PointF(11, 0));
			path.ClosePath();
			// The inner circle uses the same construction: 9 × 0.552 ≈ 4.97, hence the 6.03 and
			// 15.97 offsets.
			path.MoveTo(new PointF(11, 20));
			path.CurveTo(new PointF(2, 11), new PointF(6.03f, 20), new PointF(2, 15.97f));
			path.CurveTo(new PointF(11, 2), new PointF(2, 6.03f), new PointF(6.03f, 2));
			path.CurveTo(new PointF(20, 11), new PointF(15.97f, 2), new PointF(20, 6.03f));
			path.CurveTo(new PointF(11, 20), new PointF(20, 15.97f), new PointF(15.97f, 20));
			path.LineTo(new PointF(11, 20));
			path.ClosePath();
			path.MiterLimit = 4;
			// Even-odd filling counts the subpaths enclosing a point. The band between the circles
			// is inside one and is filled. The inner disk is inside two and stays empty. The check
			// mark is inside three and is filled, so a solid mark sits in the ring's hole.
			path.WindingRule = NSWindingRule.EvenOdd;
			color.SetFill();
			path.Fill();
		}

		/// <summary>
		/// Uses the same two circles as DrawCheckBadge with two 2-point-wide rectangles in the
		/// hole, a bar from y 6 to 12 and a square from y 14 to 16; three subpaths enclose each, so
		/// even-odd filling paints them.
		/// </summary>
		public static void DrawAlertBadge (NSColor color) {
			NSBezierPath path = new NSBezierPath();
			path.MoveTo(new PointF(10, 12));
			path.LineTo(new PointF(12, 12));
			path.LineTo(new PointF(12, 6));
			path.LineTo(new PointF(10, 6));
			path.LineTo(new PointF(10, 12));
			path.LineTo(new PointF(10, 12));
			path.ClosePath();
			path.MoveTo(new PointF(10, 16));
			path.LineTo(new PointF(12, 16));
			path.LineTo(new PointF(12, 14));
			path.LineTo(new PointF(10, 14));
			path.LineTo(new PointF(10, 16));
			path.LineTo(new PointF(10, 16));
			path.ClosePath();
			path.MoveTo(new PointF(11, 0));
			path.CurveTo(new PointF(0, 11), new PointF(4.93f, 0), new PointF(0, 4.92f));
			path.CurveTo(new PointF(11, 22), new PointF(0, 17.08f), new PointF(4.93f, 22));
			path.CurveTo(new PointF(22, 11), new PointF(17.08f, 22), new PointF(22, 17.08f));
			path.CurveTo(new PointF(11, 0), new PointF(22, 4.92f), new PointF(17.08f, 0));
			path.LineTo(new PointF(11, 0));
			path.ClosePath();
			path.MoveTo(new PointF(11, 20));
			path.CurveTo(new PointF(2, 11), new PointF(6.03f, 20), new PointF(2, 15.97f));
			path.CurveTo(new PointF(11, 2), new PointF(2, 6.03f), new PointF(6.03f, 2));
			path.CurveTo(new PointF(20, 11), new PointF(15.97f, 2), new PointF(20, 6.03f));
			path.CurveTo(new PointF(11, 20), new PointF(20, 15.97f), new PointF(15.97f, 20));
			path.LineTo(new PointF(11, 20));
			path.ClosePath();
			path.MiterLimit = 4f;
			path.WindingRule = NSWindingRule.EvenOdd;
			color.SetFill();
			path.Fill();
		}

		/// <summary>
		/// Fills the circle inscribed in the 14-point square with backgroundColor, then the
		/// triangle with foregroundColor; the triangle must be filled second or the circle would
		/// cover it.
		/// </summary>
		public static void DrawPlayDot (NSColor backgroundColor, NSColor foregroundColor) {
			NSBezierPath circle = NSBezierPath.FromOvalInRect(new CGRect(0, 0, 14, 14));
			backgroundColor.SetFill();
			circle.Fill();
			NSBezierPath triangle = new NSBezierPath();
			// The vertices (4, 3), (4, 11) and (12, 7) form a right-pointing triangle symmetric
			// about y = 7, so the flip in CreateSmallPlayIcon leaves it unchanged.
			triangle.MoveTo(new CGPoint(4, 3));
			triangle.LineTo(new CGPoint(4, 11));
			triangle.LineTo(new CGPoint(12, 7));
			triangle.ClosePath();
			foregroundColor.SetFill();
			triangle.Fill();
		}

		public static void DrawHearingImpairedGlyph (NSColor color) {
			CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
			// SaveState pairs with RestoreState at the end so the offset and scales below do not
			// stay in the caller's context.
			context.SaveState();
			// The translation comes before the scales, so it is in unscaled points. The two scales
			// combine to 0.078, so path x from about -5.4 to 124.3 maps to about 1.9 to 12.0, and
			// y from about -3.2 to 174.7 maps to about 0 to 13.8.
			context.TranslateCTM(2.32f, 0.2f);
			context.ScaleCTM(0.78f, 0.78f);
			context.ScaleCTM(0.1f, 0.1f);
			NSBezierPath path = new NSBezierPath();
			// One closed outline; WindingRule is left at the default nonzero rule.
			path.MoveTo(new PointF(114.99f, 29.7f));
			path.CurveTo(new PointF(80.95f, 2.6f), new PointF(107.43f, 13.34f), new PointF(92.45f, 4.97f));
			path.CurveTo(new PointF(18.23f, 13.89f), new PointF(53.24f, -3.16f), new PointF(32.16f, 0.67f));
			path.CurveTo(new PointF(0.86f, 78.87f), new PointF(-5.36f, 36.3f), new PointF(0.59f, 77.15f));
			path.CurveTo(new PointF(4.41f, 81.48f), new PointF(1.12f, 80.57f), new PointF(2.75f, 81.76f));
			path.CurveTo(new PointF(7.02f, 77.93f), new PointF(6.11f, 81.22f), new PointF(7.28f, 79.63f));
			path.CurveTo(new PointF(22.54f, 18.39f), new PointF(6.95f, 77.54f), new PointF(1.31f, 38.54f));
			path.CurveTo(new PointF(79.68f, 8.7f), new PointF(34.9f, 6.68f), new PointF(54.14f, 3.42f));
			path.CurveTo(new PointF(109.32f, 32.32f), new PointF(89.69f, 10.77f), new PointF(102.74f, 18.07f));
			path.CurveTo(new PointF(97.46f, 104.69f), new PointF(117.64f, 50.31f), new PointF(113.54f, 75.33f));
			path.CurveTo(new PointF(89.67f, 126.52f), new PointF(93.07f, 112.72f), new PointF(91.41f, 119.42f));
			path.CurveTo(new PointF(79.1f, 156.24f), new PointF(87.74f, 134.39f), new PointF(85.56f, 143.3f));
			path.CurveTo(new PointF(49.33f, 168.34f), new PointF(75.27f, 163.89f), new PointF(62.22f, 169.22f));
			path.CurveTo(new PointF(23.8f, 150.62f), new PointF(43.36f, 167.94f), new PointF(28.94f, 165.45f));
			path.CurveTo(new PointF(15.3f, 113.85f), new PointF(17.79f, 140.08f), new PointF(10.16f, 120.77f));
			path.CurveTo(new PointF(31.2f, 111.79f), new PointF(18.26f, 109.85f), new PointF(25.65f, 110.56f));
			path.CurveTo(new PointF(35.14f, 122.36f), new PointF(32.55f, 112.6f), new PointF(34.17f, 118.7f));
			path.CurveTo(new PointF(47.32f, 140.34f), new PointF(37.45f, 131.09f), new PointF(40.18f, 140.88f));
			path.CurveTo(new PointF(62.52f, 134.1f), new PointF(47.76f, 140.37f), new PointF(58.29f, 141.24f));
			path.CurveTo(new PointF(57.12f, 109.3f), new PointF(65.85f, 128.48f), new PointF(64.08f, 120.34f));
			path.CurveTo(new PointF(69.89f, 75.46f), new PointF(62.57f, 104.06f), new PointF(76.47f, 88.86f));
			path.CurveTo(new PointF(52.88f, 65.47f), new PointF(67.85f, 71.28f), new PointF(61.23f, 65.47f));
			path.LineTo(new PointF(52.66f, 65.47f));
			path.CurveTo(new PointF(36.07f, 75.79f), new PointF(47.95f, 65.53f), new PointF(41.61f, 67.53f));
			path.CurveTo(new PointF(34.9f, 45.09f), new PointF(33.59f, 68.19f), new PointF(30.52f, 55.01f));
			path.CurveTo(new PointF(48.54f, 33.55f), new PointF(37.37f, 39.48f), new PointF(41.83f, 35.7f));
			path.CurveTo(new PointF(79.98f, 39.37f), new PointF(53.53f, 31.93f), new PointF(70.25f, 30.34f));
			path.CurveTo(new PointF(85.48f, 77.4f), new PointF(87.91f, 46.72f), new PointF(89.75f, 59.51f));
			path.CurveTo(new PointF(87.78f, 81.16f), new PointF(85.08f, 79.08f), new PointF(86.12f, 80.75f));
			path.CurveTo(new PointF(91.55f, 78.86f), new PointF(89.47f, 81.58f), new PointF(91.13f, 80.52f));
			path.CurveTo(new PointF(84.24f, 34.81f), new PointF(96.38f, 58.62f), new PointF(93.93f, 43.8f));
			path.CurveTo(new PointF(46.65f, 27.62f), new PointF(71.41f, 22.94f), new PointF(51.33f, 26.13f));
			path.CurveTo(new PointF(29.18f, 42.6f), new PointF(38.25f, 30.32f), new PointF(32.38f, 35.36f));
			path.CurveTo(new PointF(32.69f, 84.5f), new PointF(21.56f, 59.88f), new PointF(32.22f, 83.51f));
			path.CurveTo(new PointF(35.52f, 86.32f), new PointF(33.19f, 85.61f), new PointF(34.3f, 86.32f));
			path.CurveTo(new PointF(38.35f, 84.51f), new PointF(36.73f, 86.32f), new PointF(37.84f, 85.61f));
			path.CurveTo(new PointF(52.74f, 71.71f), new PointF(42.16f, 76.21f), new PointF(47.13f, 71.79f));
			path.LineTo(new PointF(52.87f, 71.71f));
			path.CurveTo(new PointF(64.28f, 78.21f), new PointF(58.17f, 71.71f), new PointF(62.98f, 75.53f));
			path.CurveTo(new PointF(51.03f, 106.42f), new PointF(69.09f, 88.01f), new PointF(56.35f, 101.89f));
			path.CurveTo(new PointF(50.46f, 110.52f), new PointF(49.83f, 107.44f), new PointF(49.58f, 109.2f));
			path.CurveTo(new PointF(57.14f, 130.92f), new PointF(59.13f, 123.43f), new PointF(58.37f, 128.84f));
			path.CurveTo(new PointF(47.33f, 134.13f), new PointF(54.97f, 134.6f), new PointF(47.94f, 134.13f));
			path.CurveTo(new PointF(41.15f, 120.76f), new PointF(44.72f, 134.08f), new PointF(42.51f, 125.85f));
			path.CurveTo(new PointF(32.7f, 105.75f), new PointF(39.18f, 113.28f), new PointF(37.46f, 106.82f));
			path.CurveTo(new PointF(10.29f, 110.14f), new PointF(21.81f, 103.28f), new PointF(14.26f, 104.77f));
			path.CurveTo(new PointF(18.15f, 153.18f), new PointF(1.09f, 122.56f), new PointF(16.59f, 150.56f));
			path.CurveTo(new PointF(48.93f, 174.55f), new PointF(22.46f, 165.75f), new PointF(33.67f, 173.53f));
			path.CurveTo(new PointF(52.23f, 174.66f), new PointF(50.04f, 174.63f), new PointF(51.14f, 174.67f));
			path.CurveTo(new PointF(84.69f, 159.02f), new PointF(66.69f, 174.66f), new PointF(80.02f, 168.36f));
			path.CurveTo(new PointF(95.75f, 128f), new PointF(91.46f, 145.46f), new PointF(93.74f, 136.19f));
			path.CurveTo(new PointF(102.94f, 107.68f), new PointF(97.45f, 121.03f), new PointF(98.94f, 115f));
			path.CurveTo(new PointF(114.99f, 29.7f), new PointF(120.24f, 76.08f), new PointF(124.3f, 49.84f));
			path.ClosePath();
			path.MiterLimit = 4f;
			// LineWidth is in path units and is scaled by the transform, so 7 becomes about 0.55
			// points; stroking after the fill widens the shape by about 0.27 points on each side.
			path.LineWidth = 7f;
			// Set, unlike SetFill, sets both the fill and the stroke color, and the Fill and
			// Stroke calls below need both.
			color.Set();
			path.Fill();
			path.Stroke();
			context.RestoreState();
		}

		public static NSColor WhiteColor () {
			return NSColor.White;
		}

		/// <summary>
		/// Black at 25% opacity in device space, so it darkens whatever lies beneath instead of
		/// painting a fixed gray.
		/// </summary>
		public static NSColor DarkGrayColor () {
			return NSColor.FromDeviceWhite(0, 0.25f);
		}

		/// <summary>
		/// An opaque gray at about 70% white in calibrated space, unlike the two translucent
		/// device-space colors.
		/// </summary>
		public static NSColor LightGrayColor () {
			return NSColor.FromCalibratedWhite(0.7019608f, 1f);
		}

		/// <summary>
		/// Black at 50% opacity in device space.
		/// </summary>
		public static NSColor MidGrayColor () {
			return NSColor.FromDeviceWhite(0f, 0.5f);
		}
	}
}
