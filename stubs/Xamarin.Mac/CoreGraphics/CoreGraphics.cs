// Stand-in for CoreGraphics of Xamarin.Mac (headless): the geometry structs, and a drawing context
// and image that draw nothing, since nothing is rendered here.
using System;
using ObjCRuntime;

namespace CoreGraphics
{
	public struct CGPoint : IEquatable<CGPoint>
	{
		public nfloat X;
		public nfloat Y;

		public static readonly CGPoint Empty;

		public CGPoint (nfloat x, nfloat y)
		{
			X = x;
			Y = y;
		}

		public static implicit operator CGPoint (System.Drawing.PointF p) => new CGPoint (p.X, p.Y);

		public static bool operator == (CGPoint a, CGPoint b) => a.X == b.X && a.Y == b.Y;
		public static bool operator != (CGPoint a, CGPoint b) => !(a == b);
		public bool Equals (CGPoint other) => this == other;
		public override bool Equals (object obj) => obj is CGPoint p && this == p;
		public override int GetHashCode () => HashCode.Combine (X, Y);
		public override string ToString () => $"{{X={X}, Y={Y}}}";
	}

	public struct CGSize : IEquatable<CGSize>
	{
		public nfloat Width;
		public nfloat Height;

		public static readonly CGSize Empty;

		public CGSize (nfloat width, nfloat height)
		{
			Width = width;
			Height = height;
		}

		public static bool operator == (CGSize a, CGSize b) => a.Width == b.Width && a.Height == b.Height;
		public static bool operator != (CGSize a, CGSize b) => !(a == b);
		public bool Equals (CGSize other) => this == other;
		public override bool Equals (object obj) => obj is CGSize s && this == s;
		public override int GetHashCode () => HashCode.Combine (Width, Height);
		public override string ToString () => $"{{Width={Width}, Height={Height}}}";
	}

	public struct CGRect : IEquatable<CGRect>
	{
		public nfloat X;
		public nfloat Y;
		public nfloat Width;
		public nfloat Height;

		public static readonly CGRect Empty;

		public CGRect (nfloat x, nfloat y, nfloat width, nfloat height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public CGRect (CGPoint location, CGSize size) : this (location.X, location.Y, size.Width, size.Height)
		{
		}

		public CGPoint Location {
			get => new CGPoint (X, Y);
			set { X = value.X; Y = value.Y; }
		}

		public CGSize Size {
			get => new CGSize (Width, Height);
			set { Width = value.Width; Height = value.Height; }
		}

		public nfloat Left => X;
		public nfloat Right => X + Width;
		public nfloat Top => Y;
		public nfloat Bottom => Y + Height;
		public bool IsEmpty => Width <= 0 || Height <= 0;

		public nfloat GetMinX () => X;
		public nfloat GetMaxX () => X + Width;
		public nfloat GetMidX () => X + Width / 2;
		public nfloat GetMinY () => Y;
		public nfloat GetMaxY () => Y + Height;
		public nfloat GetMidY () => Y + Height / 2;

		public bool Contains (CGPoint p) => p.X >= X && p.X < X + Width && p.Y >= Y && p.Y < Y + Height;

		public static bool operator == (CGRect a, CGRect b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
		public static bool operator != (CGRect a, CGRect b) => !(a == b);
		public bool Equals (CGRect other) => this == other;
		public override bool Equals (object obj) => obj is CGRect r && this == r;
		public override int GetHashCode () => HashCode.Combine (X, Y, Width, Height);
		public override string ToString () => $"{{X={X},Y={Y},Width={Width},Height={Height}}}";
	}

	/// <summary>A drawing context that keeps no pixels: transforms and states are accepted and dropped.</summary>
	public class CGContext : INativeObject
	{
		public IntPtr Handle { get; } = new IntPtr (1);

		public void TranslateCTM (nfloat tx, nfloat ty) { }
		public void ScaleCTM (nfloat sx, nfloat sy) { }
		public void RotateCTM (nfloat angle) { }
		public void SaveState () { }
		public void RestoreState () { }
	}

	/// <summary>
	/// Width and Height are settable and stand for no pixel data, while a CoreGraphics image fixes
	/// its size when it is made.
	/// </summary>
	public class CGImage : INativeObject
	{
		/// <summary>
		/// Every context and image here shares the same non-zero handle, so handles cannot tell two
		/// instances apart.
		/// </summary>
		public IntPtr Handle { get; } = new IntPtr (1);
		public nint Width { get; set; }
		public nint Height { get; set; }
	}
}
