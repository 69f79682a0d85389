// Stand-in for Foundation.NSDateComponentsFormatter of Xamarin.Mac (headless): English formatting
// of a time interval in the allowed units (days to seconds), the smallest shown unit rounded,
// with the optional "About" and "remaining" phrases.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	[Flags]
	public enum NSCalendarUnit : ulong
	{
		Day = 16,
		Hour = 32,
		Minute = 64,
		Second = 128,
	}

	public enum NSDateComponentsFormatterUnitsStyle : long
	{
		Positional = 0,
		Abbreviated = 1,
		Short = 2,
		Full = 3,
		SpellOut = 4,
		Brief = 5,
	}

	[Register ("NSDateComponentsFormatter", true)]
	public partial class NSDateComponentsFormatter : NSObject
	{
		static readonly (NSCalendarUnit unit, int seconds, string abbreviated, string shortName, string full) [] units = {
			(NSCalendarUnit.Day, 86400, "d", "day", "day"),
			(NSCalendarUnit.Hour, 3600, "h", "hr", "hour"),
			(NSCalendarUnit.Minute, 60, "m", "min", "minute"),
			(NSCalendarUnit.Second, 1, "s", "sec", "second"),
		};

		public NSDateComponentsFormatter ()
		{
		}

		public NSDateComponentsFormatter (IntPtr handle) : base (handle)
		{
		}

		public bool IncludesTimeRemainingPhrase { get; set; }

		public bool IncludesApproximationPhrase { get; set; }

		public nint MaximumUnitCount { get; set; }

		public NSCalendarUnit AllowedUnits { get; set; }

		public NSDateComponentsFormatterUnitsStyle UnitsStyle { get; set; }

		public string StringFromTimeInterval (double ti)
		{
			var allowed = units.Where (u => AllowedUnits == 0 || (AllowedUnits & u.unit) != 0).ToArray ();
			if (allowed.Length == 0)
				return null;
			// Whole amounts from the largest unit down; once MaximumUnitCount units are in use (or
			// the units run out) the last one takes the rest, rounded, carrying into larger units.
			var amounts = new List<long> ();
			double rest = Math.Abs (ti);
			int used = 0;
			for (int i = 0; i < allowed.Length; i++) {
				double exact = rest / allowed [i].seconds;
				bool last = i == allowed.Length - 1 || (MaximumUnitCount > 0 && exact >= 1 && used == MaximumUnitCount - 1);
				long v = last ? (long) Math.Round (exact, MidpointRounding.AwayFromZero) : (long) Math.Floor (exact);
				rest -= v * allowed [i].seconds;
				used += v != 0 ? 1 : 0;
				amounts.Add (v);
				if (last)
					break;
			}
			for (int i = amounts.Count - 1; i > 0; i--) {
				long ratio = allowed [i - 1].seconds / allowed [i].seconds;
				amounts [i - 1] += amounts [i] / ratio;
				amounts [i] %= ratio;
			}
			var shown = amounts.Select ((v, i) => (v, i)).Where (a => a.v != 0).ToList ();
			if (shown.Count == 0)
				shown.Add ((0, amounts.Count - 1));
			var text = string.Join (UnitsStyle == NSDateComponentsFormatterUnitsStyle.Abbreviated ? " " : ", ", shown.Select (a => Format (a.v, allowed [a.i])));
			if (IncludesApproximationPhrase)
				text = "About " + text;
			if (IncludesTimeRemainingPhrase)
				text += " remaining";
			return text;
		}

		string Format (long value, (NSCalendarUnit unit, int seconds, string abbreviated, string shortName, string full) u)
		{
			switch (UnitsStyle) {
			case NSDateComponentsFormatterUnitsStyle.Abbreviated:
				return value + u.abbreviated;
			case NSDateComponentsFormatterUnitsStyle.Short:
			case NSDateComponentsFormatterUnitsStyle.Brief:
				return value + " " + u.shortName + (u.unit == NSCalendarUnit.Day && value != 1 ? "s" : "");
			default:
				return value + " " + u.full + (value != 1 ? "s" : "");
			}
		}
	}
}
