// Stand-in for the AppKit enumerations of Xamarin.Mac (headless): the values AppKit gives them.
using System;

namespace AppKit
{
	public enum NSCellStateValue : long { Mixed = -1, Off = 0, On = 1 }

	public enum NSButtonType : ulong
	{
		MomentaryLightButton = 0, PushOnPushOff = 1, Toggle = 2, Switch = 3, Radio = 4,
		MomentaryChange = 5, OnOff = 6, MomentaryPushIn = 7, Accelerator = 8, MultiLevelAccelerator = 9,
	}

	/// <summary>
	/// AppKit gives 3 and 4 to the thick and thicker square bezels; this stub has no members for
	/// them, so code cannot name those styles here.
	/// </summary>
	public enum NSBezelStyle : ulong
	{
		Rounded = 1, RegularSquare = 2, Disclosure = 5, ShadowlessSquare = 6, Circular = 7,
		TexturedSquare = 8, HelpButton = 9, SmallSquare = 10, TexturedRounded = 11,
		RoundRect = 12, Recessed = 13, RoundedDisclosure = 14, Inline = 15,
	}

	[Flags]
	public enum NSViewResizingMask : ulong
	{
		NotSizable = 0, MinXMargin = 1, WidthSizable = 2, MaxXMargin = 4,
		MinYMargin = 8, HeightSizable = 16, MaxYMargin = 32,
	}

	[Flags]
	public enum NSTrackingAreaOptions : ulong
	{
		MouseEnteredAndExited = 0x01, MouseMoved = 0x02, CursorUpdate = 0x04,
		ActiveWhenFirstResponder = 0x10, ActiveInKeyWindow = 0x20, ActiveInActiveApp = 0x40, ActiveAlways = 0x80,
		AssumeInside = 0x100, InVisibleRect = 0x200, EnabledDuringMouseDrag = 0x400,
	}

	public enum NSAlertStyle : ulong { Warning = 0, Informational = 1, Critical = 2 }

	public enum NSAlertButtonReturn : long { First = 1000, Second = 1001, Third = 1002 }

	public enum NSRectEdge : ulong { MinXEdge = 0, MinYEdge = 1, MaxXEdge = 2, MaxYEdge = 3 }

	public enum NSPopoverBehavior : long { ApplicationDefined = 0, Transient = 1, Semitransient = 2 }

	public enum NSWindowButton : ulong
	{
		CloseButton = 0, MiniaturizeButton = 1, ZoomButton = 2, ToolbarButton = 3,
		DocumentIconButton = 4, DocumentVersionsButton = 6, FullScreenButton = 7,
	}

	public enum NSToolbarSizeMode : ulong { Default = 0, Regular = 1, Small = 2 }

	public enum NSToolbarDisplayMode : ulong { Default = 0, IconAndLabel = 1, Icon = 2, Label = 3 }

	[Flags]
	public enum NSDragOperation : ulong
	{
		None = 0, Copy = 1, Link = 2, Generic = 4, Private = 8, Move = 16, Delete = 32, Every = ulong.MaxValue,
	}

	public enum NSTableViewDropOperation : ulong { On = 0, Above = 1 }

	[Flags]
	public enum NSTableViewAnimation : ulong
	{
		None = 0, Fade = 1, Gap = 2, SlideUp = 0x10, SlideDown = 0x20, SlideLeft = 0x30, SlideRight = 0x40,
	}

	[Flags]
	public enum NSPasteboardWritingOptions : ulong { WritingPromised = 1 << 9 }

	[Flags]
	public enum NSPasteboardReadingOptions : ulong { AsData = 0, AsString = 1, AsPropertyList = 2, AsKeyedArchive = 4 }

	[Flags]
	public enum NSStringDrawingOptions : ulong
	{
		UsesLineFragmentOrigin = 1, UsesFontLeading = 2, DisableScreenFontSubstitution = 4,
		UsesDeviceMetrics = 8, OneShot = 16, TruncatesLastVisibleLine = 32,
	}

	[Flags]
	public enum NSFontSymbolicTraits : uint
	{
		ItalicTrait = 1, BoldTrait = 2, ExpandedTrait = 1 << 5, CondensedTrait = 1 << 6,
		MonoSpaceTrait = 1 << 10, VerticalTrait = 1 << 11, UIOptimizedTrait = 1 << 12,
	}

	public enum NSWindingRule : ulong { NonZero = 0, EvenOdd = 1 }

	public enum NSApplicationTerminateReply : ulong { Cancel = 0, Now = 1, Later = 2 }

	public enum NSModalResponse : long { OK = 1, Cancel = 0, Stop = -1000, Abort = -1001, Continue = -1002 }
}
