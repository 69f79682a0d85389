// Stand-in for NSMenu and NSMenuItem of Xamarin.Mac (headless): menus keep their items; a context
// menu that would pop up is recorded in NSMenu.LastPopUpMenu, and ClickAsUser chooses an item as
// the user would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSMenu : NSObject
	{
		readonly List<NSMenuItem> items = new List<NSMenuItem> ();

		public NSMenu () { }
		public NSMenu (string aTitle) { Title = aTitle; }
		public NSMenu (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSMenu (NSCoder coder) : base (coder)
		{
			var e = coder?.Element;
			if (e == null)
				return;
			Title = (string) e.Attribute ("title") ?? string.Empty;
			var loader = NibLoader.For (coder);
			foreach (var child in e.Elements ("items").Elements ())
				if (loader.Create (child) is NSMenuItem item)
					AddItem (item);
			if ((string) e.Attribute ("systemMenu") == "main")
				NSApplication.SharedApplication.MainMenu = this;
		}

		/// <summary>The last menu shown with PopUpContextMenu, for a test to choose from.</summary>
		public static NSMenu LastPopUpMenu { get; set; }

		public string Title { get; set; } = string.Empty;
		/// <summary>
		/// In this stub the flag is only stored and never enables or disables items. In AppKit,
		/// when it is on, each item is enabled by whether some target answers its action.
		/// </summary>
		public bool AutoEnablesItems { get; set; } = true;
		public nint Count => items.Count;
		public NSMenuItem[] Items => items.ToArray ();
		public NSMenu Supermenu { get; internal set; }

		public void AddItem (NSMenuItem newItem) => InsertItem (newItem, items.Count);

		public NSMenuItem AddItem (string title, Selector action, string charCode)
		{
			var item = new NSMenuItem (title, action, charCode);
			AddItem (item);
			return item;
		}

		public void InsertItem (NSMenuItem newItem, nint index)
		{
			// Nothing here checks that the item already belongs to a menu; AppKit throws when an
			// item that is in another menu is inserted.
			items.Insert ((int) index, newItem);
			newItem.Menu = this;
		}

		public void RemoveItem (NSMenuItem item)
		{
			if (items.Remove (item))
				item.Menu = null;
		}

		public void RemoveItemAt (nint index) => RemoveItem (items [(int) index]);
		public void RemoveAllItems () => items.ToList ().ForEach (RemoveItem);
		public NSMenuItem ItemAt (nint index) => items [(int) index];
		public nint IndexOf (NSMenuItem item) => items.IndexOf (item);
		public NSMenuItem ItemWithTitle (string title) => items.FirstOrDefault (i => i.Title == title);
		public NSMenuItem ItemWithTag (nint tag) => items.FirstOrDefault (i => i.Tag == tag);

		public void PerformActionForItem (nint index) => items [(int) index].ClickAsUser ();

		public static void PopUpContextMenu (NSMenu menu, NSEvent theEvent, NSView view)
		{
			// This stub only records the menu and returns at once, unlike AppKit, which shows the
			// menu and tracks the mouse until the user picks an item or dismisses it.
			LastPopUpMenu = menu;
		}

		public override string Description => Title + " [" + string.Join (", ", items.Select (i => i.IsSeparatorItem ? "-" : i.Title)) + "]";
	}

	public class NSMenuItem : NSObject
	{
		NSMenu submenu;

		public NSMenuItem () { }
		public NSMenuItem (string title) { Title = title; }
		public NSMenuItem (string title, EventHandler handler) : this (title) { Activated += handler; }
		public NSMenuItem (string title, string charCode) : this (title) { KeyEquivalent = charCode; }
		public NSMenuItem (string title, string charCode, EventHandler handler) : this (title, charCode) { Activated += handler; }
		public NSMenuItem (string title, Selector selectorAction, string charCode) : this (title, charCode) { Action = selectorAction; }
		public NSMenuItem (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSMenuItem (NSCoder coder) : base (coder)
		{
			var e = coder?.Element;
			if (e == null)
				return;
			Title = (string) e.Attribute ("title") ?? string.Empty;
			KeyEquivalent = (string) e.Attribute ("keyEquivalent") ?? string.Empty;
			Tag = NibLoader.Int (e, "tag");
			State = (string) e.Attribute ("state") == "on" ? NSCellStateValue.On : NSCellStateValue.Off;
			Hidden = NibLoader.Flag (e, "hidden");
			Enabled = NibLoader.Flag (e, "enabled", true);
			IsSeparatorItem = NibLoader.Flag (e, "isSeparatorItem");
			var sub = e.Elements ("menu").FirstOrDefault (m => (string) m.Attribute ("key") == "submenu");
			if (sub != null)
				Submenu = NibLoader.For (coder).Create (sub) as NSMenu;
		}

		public static NSMenuItem SeparatorItem => new NSMenuItem { IsSeparatorItem = true };

		public event EventHandler Activated;
		public bool IsSeparatorItem { get; private set; }
		public string Title { get; set; } = string.Empty;
		public string KeyEquivalent { get; set; } = string.Empty;
		public nint Tag { get; set; }
		public NSCellStateValue State { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Hidden { get; set; }
		public string ToolTip { get; set; }
		public NSImage Image { get; set; }
		public NSObject RepresentedObject { get; set; }
		public NSObject Target { get; set; }
		public Selector Action { get; set; }
		public NSMenu Menu { get; internal set; }

		public NSMenu Submenu {
			get => submenu;
			set {
				submenu = value;
				if (value != null)
					value.Supermenu = Menu;
			}
		}

		/// <summary>Test hook: the user chooses this item; a disabled or separator item does nothing.</summary>
		public void ClickAsUser ()
		{
			if (!Enabled || IsSeparatorItem)
				return;
			Activated?.Invoke (this, EventArgs.Empty);
			if (Action != null)
				NSApplication.SharedApplication.SendAction (Action, Target, this);
		}
	}
}
