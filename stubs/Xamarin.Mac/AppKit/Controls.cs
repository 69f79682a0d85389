// Stand-in for the AppKit controls of Xamarin.Mac (headless): cells and controls keep their state
// (values, titles, states, items, selection) and raise their events; the *AsUser methods and
// PerformClick let a test act as the user. Sizes are estimated from a fixed-width font.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSCell : NSObject
	{
		string stringValue = string.Empty;
		NSAttributedString attributed;

		public NSCell () { }
		public NSCell (string aString) { stringValue = aString ?? string.Empty; }
		public NSCell (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSCell (NSCoder coder) : base (coder)
		{
			var e = coder?.Element;
			if (e == null)
				return;
			stringValue = (string) e.Attribute ("title") ?? string.Empty;
			var state = (string) e.Attribute ("state");
			State = state == "on" ? NSCellStateValue.On : state == "mixed" ? NSCellStateValue.Mixed : NSCellStateValue.Off;
			Font = NibLoader.ReadFont (e) ?? Font;
			if (NibLoader.Flag (e, "enabled", true) == false)
				Enabled = false;
		}

		public virtual string StringValue {
			get => attributed != null ? attributed.Value : stringValue;
			set {
				stringValue = value ?? string.Empty;
				attributed = null;
			}
		}

		public virtual NSAttributedString AttributedStringValue {
			get {
				if (attributed != null)
					return attributed;
				var attrs = new NSStringAttributes { Font = Font, ForegroundColor = NSColor.Black };
				return new NSAttributedString (StringValue, attrs);
			}
			set {
				attributed = value;
				stringValue = value?.Value ?? string.Empty;
			}
		}

		public virtual string Title { get => StringValue; set => StringValue = value; }
		public virtual NSFont Font { get; set; } = NSFont.SystemFontOfSize (0);
		public virtual NSCellStateValue State { get; set; }
		public virtual bool Enabled { get; set; } = true;
		public virtual nint Tag { get; set; }
		public virtual NSImage Image { get; set; }
		public NSView ControlView { get; set; }

		/// <summary>Natural size of the content: the text estimate plus the cell's margins.</summary>
		public virtual CGSize CellSize {
			get {
				var s = AttributedStringValue.Size;
				return new CGSize (s.Width + 4, s.Height + 2);
			}
		}

		/// <summary>Size of the content wrapped to the width of the rect.</summary>
		public virtual CGSize CellSizeForBounds (CGRect bounds)
		{
			var s = NSAttributedString.Estimate (AttributedStringValue, bounds.Width - 4);
			return new CGSize ((nfloat) Math.Min (s.Width + 4, bounds.Width), s.Height + 2);
		}

		public virtual CGRect TitleRectForBounds (CGRect theRect) => new CGRect (theRect.X + 2, theRect.Y, theRect.Width - 4, theRect.Height);
		/// <summary>
		/// Nothing is drawn in this stub, while a real cell draws its title and image into the
		/// view.
		/// </summary>
		public virtual void DrawInteriorWithFrame (CGRect cellFrame, NSView inView) { }
		public virtual void DrawWithFrame (CGRect cellFrame, NSView inView) => DrawInteriorWithFrame (cellFrame, inView);
	}

	public class NSTextFieldCell : NSCell
	{
		public NSTextFieldCell () { }
		public NSTextFieldCell (string aString) : base (aString) { }
		public NSTextFieldCell (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSTextFieldCell (NSCoder coder) : base (coder)
		{
			PlaceholderString = (string) coder?.Element?.Attribute ("placeholderString");
		}

		public virtual bool DrawsBackground { get; set; }
		public virtual NSColor BackgroundColor { get; set; } = NSColor.White;
		public virtual NSColor TextColor { get; set; } = NSColor.Black;
		public virtual string PlaceholderString { get; set; }
	}

	public class NSButtonCell : NSCell
	{
		public NSButtonCell () { }
		public NSButtonCell (string aString) : base (aString) { }
		public NSButtonCell (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSButtonCell (NSCoder coder) : base (coder)
		{
			switch ((string) coder?.Element?.Attribute ("type")) {
			case "check": ButtonType = NSButtonType.Switch; break;
			case "radio": ButtonType = NSButtonType.Radio; break;
			case "push": ButtonType = NSButtonType.MomentaryPushIn; break;
			case "toggle": case "pushOnPushOff": ButtonType = NSButtonType.PushOnPushOff; break;
			case "onOff": ButtonType = NSButtonType.OnOff; break;
			}
		}

		public NSButtonType ButtonType { get; set; } = NSButtonType.MomentaryPushIn;
		public NSImage AlternateImage { get; set; }

		internal bool Toggles => ButtonType == NSButtonType.Switch || ButtonType == NSButtonType.Radio || ButtonType == NSButtonType.PushOnPushOff || ButtonType == NSButtonType.OnOff || ButtonType == NSButtonType.Toggle;

		public override CGSize CellSize {
			get {
				var s = AttributedStringValue.Size;
				// A check box or radio button adds its box; a push button its bezel margins.
				var extra = ButtonType == NSButtonType.Switch || ButtonType == NSButtonType.Radio ? 22 : 24;
				var imageWidth = Image != null ? Image.Size.Width : 0;
				return new CGSize (s.Width + extra + imageWidth, (nfloat) Math.Max ((double) s.Height + 4, 18));
			}
		}
	}

	public class NSControl : NSView
	{
		NSCell cell;

		public NSControl () { }
		public NSControl (CGRect frameRect) : base (frameRect) { }
		protected NSControl (NSObjectFlag t) : base (t) { }
		public NSControl (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSControl (NSCoder coder) : base (coder)
		{
			var e = coder?.Element;
			if (e == null)
				return;
			var cellElement = e.Elements ().FirstOrDefault (c => (string) c.Attribute ("key") == "cell");
			if (cellElement != null && NibLoader.For (coder).Create (cellElement) is NSCell c)
				Cell = c;
			if (!NibLoader.Flag (e, "enabled", true))
				Enabled = false;
		}

		protected virtual NSCell CreateCell () => new NSCell ();

		public virtual NSCell Cell {
			get {
				if (cell == null)
					Cell = CreateCell ();
				return cell;
			}
			set {
				cell = value;
				if (cell != null)
					cell.ControlView = this;
			}
		}

		public event EventHandler Activated;
		public virtual NSObject Target { get; set; }
		public virtual Selector Action { get; set; }

		public virtual string StringValue { get => Cell.StringValue; set => Cell.StringValue = value; }
		public virtual NSAttributedString AttributedStringValue { get => Cell.AttributedStringValue; set => Cell.AttributedStringValue = value; }
		public virtual int IntValue { get => int.TryParse (StringValue, out var i) ? i : (int) DoubleValue; set => StringValue = value.ToString (); }
		public virtual double DoubleValue { get => double.TryParse (StringValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0; set => StringValue = value.ToString (System.Globalization.CultureInfo.InvariantCulture); }
		public virtual bool Enabled { get => Cell.Enabled; set => Cell.Enabled = value; }
		public virtual NSFont Font { get => Cell.Font; set => Cell.Font = value; }

		public virtual void SizeToFit ()
		{
			var f = Frame;
			f.Size = Cell.CellSize;
			Frame = f;
		}

		/// <summary>Raises Activated and sends the nib's action, as a click or a choice does.</summary>
		protected void SendAction ()
		{
			// Both the Activated handlers and the nib's action run here. In Xamarin.Mac, adding an
			// Activated handler replaces the control's Target and Action, so only the handler
			// would run.
			Activated?.Invoke (this, EventArgs.Empty);
			if (Action != null)
				NSApplication.SharedApplication.SendAction (Action, Target, this);
		}

		/// <summary>Clicks the control as the user would: nothing when disabled.</summary>
		public virtual void PerformClick (NSObject sender)
		{
			if (!Enabled)
				return;
			SendAction ();
		}
	}

	[Register ("NSTextField", true)]
	public class NSTextField : NSControl
	{
		public NSTextField () { }
		public NSTextField (CGRect frameRect) : base (frameRect) { }
		protected NSTextField (NSObjectFlag t) : base (t) { }
		public NSTextField (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSTextField (NSCoder coder) : base (coder) { }

		protected override NSCell CreateCell () => new NSTextFieldCell ();

		NSTextFieldCell TextCell => Cell as NSTextFieldCell;

		public event EventHandler Changed;

		public virtual NSColor TextColor { get => TextCell?.TextColor ?? NSColor.Black; set { if (TextCell != null) TextCell.TextColor = value; } }
		public virtual NSColor BackgroundColor { get => TextCell?.BackgroundColor; set { if (TextCell != null) TextCell.BackgroundColor = value; } }
		public virtual bool DrawsBackground { get => TextCell?.DrawsBackground ?? false; set { if (TextCell != null) TextCell.DrawsBackground = value; } }
		public virtual string PlaceholderString { get => TextCell?.PlaceholderString; set { if (TextCell != null) TextCell.PlaceholderString = value; } }
		public virtual bool Editable { get; set; } = true;

		/// <summary>Test hook: the user types the text; Changed is raised as on each edit.</summary>
		public void SetStringValueAsUser (string value)
		{
			StringValue = value;
			Changed?.Invoke (this, EventArgs.Empty);
		}
	}

	public class NSSecureTextField : NSTextField
	{
		public NSSecureTextField () { }
		public NSSecureTextField (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSSecureTextField (NSCoder coder) : base (coder) { }
	}

	[Register ("NSButton", true)]
	public class NSButton : NSControl
	{
		public NSButton () { }
		public NSButton (CGRect frameRect) : base (frameRect) { }
		protected NSButton (NSObjectFlag t) : base (t) { }
		public NSButton (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSButton (NSCoder coder) : base (coder) { }

		protected override NSCell CreateCell () => new NSButtonCell ();

		NSButtonCell ButtonCell => Cell as NSButtonCell;

		public virtual string Title { get => Cell.Title; set => Cell.Title = value; }
		public virtual NSCellStateValue State { get => Cell.State; set => Cell.State = value; }
		public virtual NSImage Image { get => Cell.Image; set => Cell.Image = value; }
		public virtual NSImage AlternateImage { get => ButtonCell?.AlternateImage; set { if (ButtonCell != null) ButtonCell.AlternateImage = value; } }
		public virtual NSBezelStyle BezelStyle { get; set; } = NSBezelStyle.Rounded;
		public virtual bool ShowsBorderOnlyWhileMouseInside { get; set; }
		public virtual string KeyEquivalent { get; set; } = string.Empty;

		public virtual void SetButtonType (NSButtonType aType)
		{
			if (ButtonCell != null)
				ButtonCell.ButtonType = aType;
		}

		/// <summary>A check box, radio or toggle button flips its state before its action is sent.</summary>
		public override void PerformClick (NSObject sender)
		{
			if (!Enabled)
				return;
			if (ButtonCell != null && ButtonCell.Toggles)
				State = ButtonCell.ButtonType == NSButtonType.Radio || State != NSCellStateValue.On ? NSCellStateValue.On : NSCellStateValue.Off;
			SendAction ();
		}
	}

	public class NSPopUpButton : NSButton
	{
		NSMenu menu = new NSMenu ();
		int selectedIndex = -1;

		public NSPopUpButton () { }
		public NSPopUpButton (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSPopUpButton (NSCoder coder) : base (coder)
		{
			var cellElement = coder?.Element?.Elements ().FirstOrDefault (c => (string) c.Attribute ("key") == "cell");
			var menuElement = cellElement?.Elements ("menu").FirstOrDefault ();
			if (menuElement == null)
				return;
			var loader = NibLoader.For (coder);
			menu = loader.Create (menuElement) as NSMenu ?? new NSMenu ();
			var selected = (string) cellElement.Attribute ("selectedItem");
			var items = menu.Items;
			selectedIndex = items.Length > 0 ? 0 : -1;
			for (int i = 0; i < items.Length; i++)
				if (selected != null && loader.Lookup (selected) == items [i])
					selectedIndex = i;
		}

		public virtual NSMenu Menu { get => menu; set => menu = value ?? new NSMenu (); }
		public virtual nint ItemCount => menu.Count;
		public virtual NSMenuItem[] Items () => menu.Items;
		public virtual NSMenuItem ItemAtIndex (nint index) => index >= 0 && index < menu.Count ? menu.ItemAt (index) : null;
		public virtual nint IndexOfSelectedItem => selectedIndex;
		public virtual NSMenuItem SelectedItem => ItemAtIndex (selectedIndex);
		public virtual string TitleOfSelectedItem => SelectedItem?.Title;
		/// <summary>
		/// Setting the title does nothing in this stub. The real pop-up button selects the item
		/// with that title and adds one if no item has it.
		/// </summary>
		public override string Title { get => TitleOfSelectedItem ?? string.Empty; set { } }

		public virtual void AddItem (string title)
		{
			// A duplicate title adds a second item here. AppKit's addItemWithTitle: first removes
			// an existing item with the same title, so its titles stay unique.
			menu.AddItem (new NSMenuItem (title));
			if (selectedIndex < 0)
				selectedIndex = 0;
		}

		public virtual void AddItems (string[] titles)
		{
			foreach (var t in titles)
				AddItem (t);
		}

		public virtual void RemoveAllItems ()
		{
			menu.RemoveAllItems ();
			selectedIndex = -1;
		}

		public virtual void SelectItem (nint index) => selectedIndex = index >= 0 && index < menu.Count ? (int) index : -1;
		public virtual void SelectItem (NSMenuItem item) => selectedIndex = Array.IndexOf (menu.Items, item);
		public virtual void SelectItem (string title) => selectedIndex = Array.FindIndex (menu.Items, i => i.Title == title);

		public virtual bool SelectItemWithTag (nint tag)
		{
			var i = Array.FindIndex (menu.Items, m => m.Tag == tag);
			if (i < 0)
				return false;
			selectedIndex = i;
			return true;
		}

		/// <summary>Test hook: the user chooses the item at the index; Activated and the action follow.</summary>
		public void SelectItemAsUser (nint index)
		{
			if (!Enabled || ItemAtIndex (index) == null || !ItemAtIndex (index).Enabled)
				return;
			SelectItem (index);
			SendAction ();
		}

		public override void PerformClick (NSObject sender)
		{
			// No menu opens in this stub. The action is sent with the current selection unchanged,
			// whereas AppKit pops up the menu for the user to choose from.
			if (Enabled)
				SendAction ();
		}
	}

	public class NSSegmentedControl : NSControl
	{
		readonly List<(string label, bool enabled)> segments = new List<(string, bool)> ();

		public NSSegmentedControl () { }
		public NSSegmentedControl (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSSegmentedControl (NSCoder coder) : base (coder)
		{
			var cellElement = coder?.Element?.Elements ().FirstOrDefault (c => (string) c.Attribute ("key") == "cell");
			if (cellElement == null)
				return;
			foreach (var s in cellElement.Elements ("segments").Elements ("segment")) {
				if (NibLoader.Flag (s, "selected"))
					SelectedSegment = segments.Count;
				segments.Add (((string) s.Attribute ("label") ?? string.Empty, NibLoader.Flag (s, "enabled", true)));
			}
		}

		public virtual nint SelectedSegment { get; set; } = -1;
		public virtual nint SegmentCount {
			get => segments.Count;
			set {
				while (segments.Count < value) segments.Add ((string.Empty, true));
				while (segments.Count > value) segments.RemoveAt (segments.Count - 1);
			}
		}

		public virtual void SetLabel (string label, nint segment) => segments [(int) segment] = (label, segments [(int) segment].enabled);
		public virtual string GetLabel (nint segment) => segments [(int) segment].label;
		public virtual void SetEnabled (bool enabled, nint segment) => segments [(int) segment] = (segments [(int) segment].label, enabled);
		public virtual bool IsEnabled (nint segment) => segments [(int) segment].enabled;

		/// <summary>Test hook: the user clicks the segment; nothing happens when it or the control is disabled.</summary>
		public void ClickSegmentAsUser (nint segment)
		{
			if (!Enabled || segment < 0 || segment >= segments.Count || !segments [(int) segment].enabled)
				return;
			SelectedSegment = segment;
			SendAction ();
		}
	}

	public class NSProgressIndicator : NSView
	{
		public NSProgressIndicator () { }
		public NSProgressIndicator (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSProgressIndicator (NSCoder coder) : base (coder)
		{
			var e = coder?.Element;
			if (e == null)
				return;
			Indeterminate = NibLoader.Flag (e, "indeterminate");
			MaxValue = NibLoader.Double (e, "maxValue", 100);
			MinValue = NibLoader.Double (e, "minValue", 0);
			DoubleValue = NibLoader.Double (e, "doubleValue", 0);
		}

		public virtual bool Indeterminate { get; set; } = true;
		public virtual double DoubleValue { get; set; }
		public virtual double MinValue { get; set; }
		public virtual double MaxValue { get; set; } = 100;
		public bool IsAnimating { get; private set; }

		public virtual void StartAnimation (NSObject sender) => IsAnimating = true;
		public virtual void StopAnimation (NSObject sender) => IsAnimating = false;
	}

	public class NSImageView : NSControl
	{
		public NSImageView () { }
		public NSImageView (CGRect frameRect) : base (frameRect) { }
		public NSImageView (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSImageView (NSCoder coder) : base (coder)
		{
			var name = (string) coder?.Element?.Elements ().FirstOrDefault (c => (string) c.Attribute ("key") == "cell")?.Attribute ("image");
			if (name != null)
				Image = NSImage.ImageNamed (name);
		}

		public virtual NSImage Image { get; set; }
	}

	public class NSBox : NSView
	{
		public NSBox () { }
		public NSBox (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSBox (NSCoder coder) : base (coder)
		{
			var e = coder?.Element;
			if (e == null)
				return;
			Title = (string) e.Attribute ("title") ?? string.Empty;
			var content = e.Elements ().FirstOrDefault (c => (string) c.Attribute ("key") == "contentView");
			if (content != null)
				ContentView = NibLoader.For (coder).Create (content) as NSView;
		}

		NSView contentView;

		public virtual string Title { get; set; } = string.Empty;
		public virtual NSView ContentView {
			get => contentView;
			set {
				contentView?.RemoveFromSuperview ();
				contentView = value;
				AddSubview (value);
			}
		}
	}

	public class NSClipView : NSView
	{
		public NSClipView () { }
		public NSClipView (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSClipView (NSCoder coder) : base (coder) { }

		public virtual NSView DocumentView {
			get => Subviews.FirstOrDefault ();
			set {
				foreach (var v in Subviews)
					v.RemoveFromSuperview ();
				AddSubview (value);
			}
		}
	}

	public class NSScrollView : NSView
	{
		NSClipView contentView;

		public NSScrollView () { }
		public NSScrollView (CGRect frameRect) : base (frameRect) { }
		public NSScrollView (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSScrollView (NSCoder coder) : base (coder)
		{
			var content = coder?.Element?.Elements ().FirstOrDefault (c => (string) c.Attribute ("key") == "contentView");
			if (content != null)
				ContentView = NibLoader.For (coder).Create (content) as NSClipView;
		}

		public virtual NSClipView ContentView {
			get {
				if (contentView == null)
					ContentView = new NSClipView ();
				return contentView;
			}
			set {
				contentView?.RemoveFromSuperview ();
				contentView = value;
				AddSubview (value);
			}
		}

		public virtual NSView DocumentView { get => ContentView.DocumentView; set => ContentView.DocumentView = value; }
		/// <summary>
		/// These flags only record the setting, and no scroller views are made. AppKit adds an
		/// NSScroller subview when a scroller is turned on.
		/// </summary>
		public virtual bool HasVerticalScroller { get; set; }
		public virtual bool HasHorizontalScroller { get; set; }
	}
}
