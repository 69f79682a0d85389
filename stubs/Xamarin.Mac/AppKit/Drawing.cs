// Stand-in for the AppKit drawing types of Xamarin.Mac (headless): colours, fonts, images, paths,
// gradients and the graphics context keep their values, and drawing calls draw nothing.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSColor : NSObject
	{
		public NSColor () { }
		public NSColor (IntPtr handle) : base (handle) { }

		NSColor (nfloat white, nfloat alpha, string name)
		{
			WhiteComponent = white;
			AlphaComponent = alpha;
			Name = name;
		}

		public nfloat WhiteComponent { get; }
		public nfloat AlphaComponent { get; } = 1;
		string Name { get; }

		public static NSColor White { get; } = new NSColor (1, 1, "white");
		public static NSColor Black { get; } = new NSColor (0, 1, "black");
		public static NSColor Clear { get; } = new NSColor (0, 0, "clear");
		public static NSColor LightGray { get; } = new NSColor ((nfloat) (2.0 / 3), 1, "lightGray");

		public static NSColor FromCalibratedWhite (nfloat white, nfloat alpha) => new NSColor (white, alpha, null);
		public static NSColor FromDeviceWhite (nfloat white, nfloat alpha) => new NSColor (white, alpha, null);

		/// <summary>
		/// Set, SetFill and SetStroke change nothing in this stub, unlike AppKit, where they set
		/// the colour that the current graphics context uses for later drawing.
		/// </summary>
		public virtual void Set () { }
		public virtual void SetFill () { }
		public virtual void SetStroke () { }

		public override string Description => Name ?? $"white {WhiteComponent} alpha {AlphaComponent}";
	}

	public class NSFont : NSObject
	{
		public NSFont () { }
		public NSFont (IntPtr handle) : base (handle) { }

		NSFont (string name, nfloat size, NSFontSymbolicTraits traits)
		{
			FontName = name;
			PointSize = size;
			Traits = traits;
		}

		public string FontName { get; }
		public nfloat PointSize { get; }
		internal NSFontSymbolicTraits Traits { get; }
		public NSFontDescriptor FontDescriptor => new NSFontDescriptor (FontName, PointSize, Traits);

		/// <summary>A size of 0 means the system font's size, 13.</summary>
		public static NSFont SystemFontOfSize (nfloat fontSize) => new NSFont (".AppleSystemUIFont", fontSize > 0 ? fontSize : 13, 0);
		public static NSFont BoldSystemFontOfSize (nfloat fontSize) => new NSFont (".AppleSystemUIFontBold", fontSize > 0 ? fontSize : 13, NSFontSymbolicTraits.BoldTrait);

		/// <summary>Any font name is taken: there are no font files to look up here.</summary>
		public static NSFont FromFontName (string fontName, nfloat fontSize) => new NSFont (fontName, fontSize > 0 ? fontSize : 12, 0);

		/// <summary>
		/// The text transform is ignored in this stub, unlike AppKit, which applies it to the font
		/// it makes.
		/// </summary>
		public static NSFont FromDescription (NSFontDescriptor fontDescriptor, NSAffineTransform textTransform) => new NSFont (fontDescriptor.FontName, fontDescriptor.PointSize, fontDescriptor.SymbolicTraits);
		public static NSFont FromDescription (NSFontDescriptor fontDescriptor, nfloat fontSize) => new NSFont (fontDescriptor.FontName, fontSize > 0 ? fontSize : fontDescriptor.PointSize, fontDescriptor.SymbolicTraits);

		public override string Description => FontName + " " + PointSize + "pt";
	}

	public class NSFontDescriptor : NSObject
	{
		internal NSFontDescriptor (string name, nfloat size, NSFontSymbolicTraits traits)
		{
			FontName = name;
			PointSize = size;
			SymbolicTraits = traits;
		}

		public string FontName { get; }
		public nfloat PointSize { get; }
		public NSFontSymbolicTraits SymbolicTraits { get; }

		public NSFontDescriptor FontDescriptorWithSize (nfloat newPointSize) => new NSFontDescriptor (FontName, newPointSize, SymbolicTraits);
		public NSFontDescriptor FontDescriptorWithSymbolicTraits (NSFontSymbolicTraits symbolicTraits) => new NSFontDescriptor (FontName, PointSize, symbolicTraits);
	}

	public static class NSImageName
	{
		public const string Folder = "NSFolder";
	}

	public class NSImage : NSObject
	{
		static readonly Dictionary<string, NSImage> named = new Dictionary<string, NSImage> ();

		public NSImage () { }
		public NSImage (IntPtr handle) : base (handle) { }
		public NSImage (CGSize aSize) { Size = aSize; }
		/// <summary>
		/// The CGImage argument is ignored in this stub: only the size is kept, whereas AppKit
		/// builds the image from that image's pixels.
		/// </summary>
		public NSImage (CGImage cgImage, CGSize size) { Size = size; }

		public CGSize Size { get; set; }
		public string Name { get; set; }
		public bool Template { get; set; }

		/// <summary>A named image (system or the bundle's); every name gives an image here, as nothing is drawn.</summary>
		public static NSImage ImageNamed (string name)
		{
			lock (named) {
				// An unknown name gets a new 32 by 32 image here, which is cached for later calls
				// with the same name, unlike AppKit, which returns null for a name it cannot find.
				if (!named.TryGetValue (name, out var image))
					named [name] = image = new NSImage (new CGSize (32, 32)) { Name = name };
				return image;
			}
		}

		/// <summary>
		/// LockFocus installs an empty context. UnlockFocus then clears it, so the next read of
		/// CurrentContext makes a fresh one. AppKit instead restores the context that was current
		/// before LockFocus.
		/// </summary>
		public void LockFocus () => NSGraphicsContext.CurrentContext = new NSGraphicsContext ();
		public void UnlockFocus () => NSGraphicsContext.CurrentContext = null;
	}

	public class NSGraphicsContext : NSObject
	{
		[ThreadStatic]
		static NSGraphicsContext current;

		/// <summary>Drawing always has a context here, so view and image drawing code can run.</summary>
		public static NSGraphicsContext CurrentContext {
			get => current ??= new NSGraphicsContext ();
			set => current = value;
		}

		public CGContext GraphicsPort { get; } = new CGContext ();
		public CGContext CGContext => GraphicsPort;
	}

	public class NSAffineTransform : NSObject
	{
	}

	/// <summary>A path that counts its elements; filling and stroking draw nothing.</summary>
	public class NSBezierPath : NSObject
	{
		public nint ElementCount { get; private set; }
		public nfloat LineWidth { get; set; } = 1;
		public nfloat MiterLimit { get; set; } = 10;
		public NSWindingRule WindingRule { get; set; }

		public static NSBezierPath FromOvalInRect (CGRect inRect)
		{
			var p = new NSBezierPath ();
			p.ElementCount = 6;
			return p;
		}

		public static void FillRect (CGRect rect) { }
		public static void StrokeRect (CGRect rect) { }

		public void MoveTo (CGPoint point) => ElementCount++;
		public void LineTo (CGPoint point) => ElementCount++;
		public void CurveTo (CGPoint endPoint, CGPoint controlPoint1, CGPoint controlPoint2) => ElementCount++;
		public void AppendPathWithArc (CGPoint point1, CGPoint point2, nfloat radius) => ElementCount += 2;
		public void ClosePath () => ElementCount++;
		public void Fill () { }
		public void Stroke () { }
	}

	public class NSGradient : NSObject
	{
		public NSGradient (NSColor[] colors) { Colors = colors; }

		public NSColor[] Colors { get; }

		public void DrawInBezierPath (NSBezierPath path, nfloat angle) { }
		public void DrawInRect (CGRect rect, nfloat angle) { }
	}
}
