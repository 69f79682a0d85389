// Stand-in for NSResponder, NSView, NSTrackingArea, NSEvent and NSAnimationContext of Xamarin.Mac
// (headless): views keep their geometry, hierarchy and state; nothing is drawn unless Display is
// called, and animations apply their changes at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSResponder : NSObject
	{
		public NSResponder () { }
		protected NSResponder (NSObjectFlag t) : base (t) { }
		public NSResponder (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSResponder (NSCoder coder) : base (coder) { }

		public virtual NSResponder NextResponder { get; set; }

		public virtual void KeyDown (NSEvent theEvent) => NextResponder?.KeyDown (theEvent);
		public virtual void MouseDown (NSEvent theEvent) { }
		public virtual void RightMouseDown (NSEvent theEvent) { }
		public virtual void MouseEntered (NSEvent theEvent) { }
		public virtual void MouseExited (NSEvent theEvent) { }
	}

	[Register ("NSView", true)]
	public class NSView : NSResponder
	{
		CGRect frame;
		readonly List<NSView> subviews = new List<NSView> ();
		readonly List<NSTrackingArea> trackingAreas = new List<NSTrackingArea> ();
		internal NSWindow window;

		public NSView () { }
		public NSView (CGRect frameRect) { frame = frameRect; }
		protected NSView (NSObjectFlag t) : base (t) { }
		public NSView (IntPtr handle) : base (handle) { }

		/// <summary>Decodes the frame, flags and subviews from the .xib element before the subclass constructor runs.</summary>
		[Export ("initWithCoder:")]
		public NSView (NSCoder coder) : base (coder)
		{
			var e = coder?.Element;
			if (e == null)
				return;
			frame = NibLoader.ReadRect (e, "frame");
			Hidden = NibLoader.Flag (e, "hidden");
			ToolTip = (string) e.Attribute ("toolTip");
			Identifier = (string) e.Attribute ("identifier");
			Tag = NibLoader.Int (e, "tag");
			var mask = e.Elements ("autoresizingMask").FirstOrDefault ();
			if (mask != null) {
				var m = NSViewResizingMask.NotSizable;
				if (NibLoader.Flag (mask, "flexibleMinX")) m |= NSViewResizingMask.MinXMargin;
				if (NibLoader.Flag (mask, "widthSizable")) m |= NSViewResizingMask.WidthSizable;
				if (NibLoader.Flag (mask, "flexibleMaxX")) m |= NSViewResizingMask.MaxXMargin;
				if (NibLoader.Flag (mask, "flexibleMinY")) m |= NSViewResizingMask.MinYMargin;
				if (NibLoader.Flag (mask, "heightSizable")) m |= NSViewResizingMask.HeightSizable;
				if (NibLoader.Flag (mask, "flexibleMaxY")) m |= NSViewResizingMask.MaxYMargin;
				AutoresizingMask = m;
			}
			var loader = NibLoader.For (coder);
			foreach (var child in e.Elements ("subviews").Elements ())
				if (loader.Create (child) is NSView v)
					AddSubview (v);
		}

		public virtual CGRect Frame {
			get => frame;
			set => frame = value;
		}

		public virtual CGRect Bounds {
			get => new CGRect (0, 0, frame.Width, frame.Height);
			set => frame.Size = value.Size;
		}

		public virtual NSView[] Subviews => subviews.ToArray ();
		public NSView Superview { get; private set; }
		public virtual bool Hidden { get; set; }
		public virtual nfloat AlphaValue { get; set; } = 1;
		public virtual NSViewResizingMask AutoresizingMask { get; set; }
		public virtual string ToolTip { get; set; }
		public virtual nint Tag { get; set; }
		public virtual string Identifier { get; set; }
		public virtual bool NeedsDisplay { get; set; }
		public virtual bool IsFlipped => false;
		public string[] RegisteredDragTypes { get; private set; } = new string[0];

		public override NSResponder NextResponder {
			get => base.NextResponder ?? (NSResponder) Superview ?? window;
			set => base.NextResponder = value;
		}

		/// <summary>Animations are applied at once, so the animator proxy is the view itself.</summary>
		public virtual NSView Animator => this;

		public virtual NSWindow Window {
			get {
				var v = this;
				while (v.Superview != null)
					v = v.Superview;
				return v.window;
			}
		}

		public virtual void AddSubview (NSView aView)
		{
			if (aView == null)
				return;
			aView.RemoveFromSuperview ();
			subviews.Add (aView);
			aView.Superview = this;
		}

		public virtual void RemoveFromSuperview ()
		{
			if (Superview == null)
				return;
			Superview.subviews.Remove (this);
			Superview = null;
		}

		public NSView ViewWithTag (nint aTag)
		{
			if (Tag == aTag)
				return this;
			foreach (var v in subviews) {
				var found = v.ViewWithTag (aTag);
				if (found != null)
					return found;
			}
			return null;
		}

		public virtual NSTrackingArea[] TrackingAreas () => trackingAreas.ToArray ();
		public virtual void AddTrackingArea (NSTrackingArea trackingArea) => trackingAreas.Add (trackingArea);
		public virtual void RemoveTrackingArea (NSTrackingArea trackingArea) => trackingAreas.Remove (trackingArea);
		public virtual void UpdateTrackingAreas () { }

		public virtual void DrawRect (CGRect dirtyRect) { }

		/// <summary>Runs DrawRect on this view and its visible subviews against the headless context.</summary>
		public virtual void Display ()
		{
			if (Hidden)
				return;
			DrawRect (Bounds);
			foreach (var v in Subviews)
				v.Display ();
		}

		public void RegisterForDraggedTypes (string[] newTypes) => RegisteredDragTypes = newTypes ?? new string[0];

		public bool IsMouseInRect (CGPoint aPoint, CGRect aRect) => aRect.Contains (aPoint);

		// Coordinates: a view's origin in its window is the sum of its and its ancestors' frame
		// origins (no flipping); null means window coordinates.
		CGPoint OriginInWindow ()
		{
			nfloat x = 0, y = 0;
			for (var v = this; v != null; v = v.Superview) {
				x += v.frame.X;
				y += v.frame.Y;
			}
			return new CGPoint (x, y);
		}

		public CGPoint ConvertPointToView (CGPoint aPoint, NSView aView)
		{
			var from = OriginInWindow ();
			var to = aView != null ? aView.OriginInWindow () : CGPoint.Empty;
			return new CGPoint (aPoint.X + from.X - to.X, aPoint.Y + from.Y - to.Y);
		}

		public CGPoint ConvertPointFromView (CGPoint aPoint, NSView aView)
		{
			if (aView != null)
				return aView.ConvertPointToView (aPoint, this);
			var o = OriginInWindow ();
			return new CGPoint (aPoint.X - o.X, aPoint.Y - o.Y);
		}

		public CGRect ConvertRectToView (CGRect aRect, NSView aView) => new CGRect (ConvertPointToView (aRect.Location, aView), aRect.Size);
		public CGRect ConvertRectFromView (CGRect aRect, NSView aView) => new CGRect (ConvertPointFromView (aRect.Location, aView), aRect.Size);

		// Drag destination, with a hook for a test acting as the user dropping something.
		public virtual NSDragOperation DraggingEntered (NSDraggingInfo sender) => NSDragOperation.None;
		public virtual NSDragOperation DraggingUpdated (NSDraggingInfo sender) => DraggingEntered (sender);
		public virtual void DraggingExited (NSDraggingInfo sender) { }
		public virtual bool PrepareForDragOperation (NSDraggingInfo sender) => true;
		public virtual bool PerformDragOperation (NSDraggingInfo sender) => false;
		public virtual void ConcludeDragOperation (NSDraggingInfo sender) { }

		/// <summary>Test hook: drops the dragged data on this view as a user would; true when the view took it.</summary>
		public bool DropAsUser (NSDraggingInfo info)
		{
			if (DraggingEntered (info) == NSDragOperation.None) {
				DraggingExited (info);
				return false;
			}
			if (!PrepareForDragOperation (info) || !PerformDragOperation (info))
				return false;
			ConcludeDragOperation (info);
			return true;
		}
	}

	public class NSTrackingArea : NSObject
	{
		public NSTrackingArea (CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo)
		{
			Rect = rect;
			Options = options;
			Owner = owner;
			UserInfo = userInfo;
		}

		public CGRect Rect { get; }
		public NSTrackingAreaOptions Options { get; }
		public NSObject Owner { get; }
		public NSDictionary UserInfo { get; }
	}

	/// <summary>An input event; a test acting as the user builds one and hands it to a responder.</summary>
	public class NSEvent : NSObject
	{
		public NSEvent () { }
		public NSEvent (IntPtr handle) : base (handle) { }

		public ushort KeyCode { get; set; }
		public string Characters { get; set; }
		public CGPoint LocationInWindow { get; set; }
		public NSTrackingArea TrackingArea { get; set; }
		public nint ClickCount { get; set; } = 1;
	}

	/// <summary>Animations finish at once: the changes run now and the completion right after (queued on the main loop when it runs).</summary>
	public class NSAnimationContext : NSObject
	{
		public double Duration { get; set; }
		public bool AllowsImplicitAnimation { get; set; }

		public static void RunAnimation (Action<NSAnimationContext> changes, Action completionHandler)
		{
			changes?.Invoke (new NSAnimationContext ());
			if (completionHandler == null)
				return;
			if (MainLoop.IsRunning)
				MainLoop.Post (completionHandler);
			else
				completionHandler ();
		}

		public static void RunAnimation (Action<NSAnimationContext> changes) => RunAnimation (changes, null);
	}
}
