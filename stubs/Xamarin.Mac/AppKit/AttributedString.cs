// Stand-in for Foundation's NSAttributedString, NSMutableAttributedString, NSStringAttributes and
// NSStringAttributeKey as Xamarin.Mac's AppKit uses them (headless): text in runs of attribute
// dictionaries; sizes come from a fixed-width estimate (0.6 × point size per character, 1.2 ×
// point size per line) and drawing draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;

namespace Foundation
{
	public static class NSStringAttributeKey
	{
		public static readonly NSString Font = new NSString ("NSFont");
		public static readonly NSString ForegroundColor = new NSString ("NSColor");
		public static readonly NSString BackgroundColor = new NSString ("NSBackgroundColor");
		public static readonly NSString StrokeColor = new NSString ("NSStrokeColor");
		public static readonly NSString ParagraphStyle = new NSString ("NSParagraphStyle");
	}

	public class NSStringAttributes
	{
		public NSStringAttributes () : this (new NSMutableDictionary ()) { }
		public NSStringAttributes (NSDictionary dictionary) { Dictionary = dictionary; }

		public NSDictionary Dictionary { get; }

		NSObject Get (NSString key) => Dictionary.ObjectForKey (key);

		void Set (NSString key, NSObject value)
		{
			// A null value is ignored here, so the key keeps its old value. Xamarin.Mac's
			// attribute containers remove the key when given null.
			if (value != null)
				((NSMutableDictionary) Dictionary).SetValueForKey (value, key);
		}

		public NSFont Font { get => Get (NSStringAttributeKey.Font) as NSFont; set => Set (NSStringAttributeKey.Font, value); }
		public NSColor ForegroundColor { get => Get (NSStringAttributeKey.ForegroundColor) as NSColor; set => Set (NSStringAttributeKey.ForegroundColor, value); }
		public NSColor BackgroundColor { get => Get (NSStringAttributeKey.BackgroundColor) as NSColor; set => Set (NSStringAttributeKey.BackgroundColor, value); }
		public NSColor StrokeColor { get => Get (NSStringAttributeKey.StrokeColor) as NSColor; set => Set (NSStringAttributeKey.StrokeColor, value); }
	}

	public class NSAttributedString : NSObject
	{
		internal string text = string.Empty;
		// Runs cover the text in order: start, length and their attributes.
		internal List<(int start, int length, NSDictionary attrs)> runs = new List<(int, int, NSDictionary)> ();

		public NSAttributedString () { }
		public NSAttributedString (IntPtr handle) : base (handle) { }
		public NSAttributedString (string str) : this (str, (NSDictionary) null) { }
		public NSAttributedString (string str, NSStringAttributes attributes) : this (str, attributes?.Dictionary) { }

		public NSAttributedString (string str, NSDictionary attributes)
		{
			text = str ?? string.Empty;
			runs.Add ((0, text.Length, attributes ?? new NSMutableDictionary ()));
		}

		public string Value => text;
		public nint Length => text.Length;

		public NSDictionary GetAttributes (nint location, out NSRange effectiveRange)
		{
			foreach (var r in runs)
				if (location >= r.start && location < r.start + r.length || r.length == 0 && location == r.start) {
					effectiveRange = new NSRange (r.start, r.length);
					return r.attrs;
				}
			// A location past the text throws ArgumentOutOfRangeException in this stub, where
			// AppKit raises NSRangeException. On empty text, location 0 still matches the single
			// zero-length run and returns its attributes, while the real class raises there too.
			throw new ArgumentOutOfRangeException (nameof (location));
		}

		public override NSObject MutableCopy ()
		{
			var copy = new NSMutableAttributedString ();
			copy.text = text;
			copy.runs = runs.ToList ();
			return copy;
		}

		/// <summary>The estimated size of the text on one line per paragraph.</summary>
		public CGSize Size => Estimate (this, nfloat.MaxValue);

		public CGRect BoundingRectWithSize (CGSize size, NSStringDrawingOptions options)
		{
			var s = Estimate (this, size.Width);
			return new CGRect (0, 0, s.Width, (nfloat) Math.Min (s.Height, size.Height));
		}

		public void DrawInRect (CGRect rect) { }
		public void DrawAtPoint (CGPoint point) { }

		internal static nfloat PointSize (NSDictionary attrs) => (attrs?.ObjectForKey (NSStringAttributeKey.Font) as NSFont)?.PointSize ?? 12;

		/// <summary>Fixed-width estimate, wrapping lines at maxWidth: 0.6 × size per character, 1.2 × size per line.</summary>
		internal static CGSize Estimate (NSAttributedString s, nfloat maxWidth)
		{
			double width = 0, height = 0, line = 0, lineSize = 0;
			void EndLine ()
			{
				height += 1.2 * (lineSize > 0 ? lineSize : 12);
				line = lineSize = 0;
			}
			foreach (var r in s.runs) {
				var size = (double) PointSize (r.attrs);
				for (int i = r.start; i < r.start + r.length; i++) {
					if (s.text [i] == '\n') {
						EndLine ();
						continue;
					}
					// Wrapping happens at any character, not at word boundaries as the AppKit text
					// system wraps. Estimated heights can therefore differ from real ones for
					// wrapped text.
					if (line > 0 && line + 0.6 * size > (double) maxWidth)
						EndLine ();
					line += 0.6 * size;
					lineSize = Math.Max (lineSize, size);
					width = Math.Max (width, line);
				}
			}
			if (lineSize > 0 || height == 0)
				EndLine ();
			return new CGSize ((nfloat) width, (nfloat) height);
		}
	}

	public class NSMutableAttributedString : NSAttributedString
	{
		public NSMutableAttributedString () { }
		public NSMutableAttributedString (IntPtr handle) : base (handle) { }
		public NSMutableAttributedString (string str) : base (str) { }
		public NSMutableAttributedString (string str, NSDictionary attributes) : base (str, attributes) { }
		public NSMutableAttributedString (string str, NSStringAttributes attributes) : base (str, attributes) { }

		public void Append (NSAttributedString attrString)
		{
			foreach (var r in attrString.runs)
				runs.Add ((r.start + text.Length, r.length, r.attrs));
			text += attrString.text;
		}

		/// <summary>Sets the attributes of the range, splitting the runs at its ends.</summary>
		public void SetAttributes (NSDictionary attrs, NSRange range) => Update (range, _ => attrs);

		public void AddAttribute (NSString attributeName, NSObject value, NSRange range)
		{
			Update (range, old => {
				var d = (NSMutableDictionary) old.MutableCopy ();
				d.SetValueForKey (value, attributeName);
				return d;
			});
		}

		void Update (NSRange range, Func<NSDictionary, NSDictionary> change)
		{
			// A range that runs past the text is clipped to the existing runs, where the real
			// class raises NSRangeException. Adjacent runs with equal attributes are never merged
			// here.
			int from = (int) range.Location, to = (int) (range.Location + range.Length);
			var result = new List<(int, int, NSDictionary)> ();
			foreach (var (start, length, attrs) in runs) {
				int end = start + length;
				int a = Math.Max (start, from), b = Math.Min (end, to);
				if (a >= b) {
					result.Add ((start, length, attrs));
					continue;
				}
				if (start < a)
					result.Add ((start, a - start, attrs));
				result.Add ((a, b - a, change (attrs)));
				if (b < end)
					result.Add ((b, end - b, attrs));
			}
			runs = result;
		}
	}
}
