// Stand-in for Foundation's value types of Xamarin.Mac (headless): NSNumber, NSDate, NSRange,
// NSComparisonResult.
using System;
using System.Globalization;

namespace Foundation
{
	[Register ("NSNumber", true)]
	public partial class NSNumber : NSObject
	{
		readonly object value;

		public NSNumber (IntPtr handle) : base (handle)
		{
			value = 0L;
		}

		public NSNumber (bool value) { this.value = value; }
		public NSNumber (int value) { this.value = (long) value; }
		public NSNumber (long value) { this.value = value; }
		public NSNumber (double value) { this.value = value; }

		public static NSNumber FromBoolean (bool value) => new NSNumber (value);

		public bool BoolValue => Convert.ToBoolean (value);
		public int Int32Value => Convert.ToInt32 (value);
		public long Int64Value => Convert.ToInt64 (value);
		public double DoubleValue => Convert.ToDouble (value);

		internal bool IsBoolean => value is bool;
		internal bool IsInteger => value is long;

		public string StringValue => value is bool b ? (b ? "1" : "0") : Convert.ToString (value, CultureInfo.InvariantCulture);

		public override bool Equals (NSObject other)
		{
			return other is NSNumber n && n.DoubleValue == DoubleValue;
		}

		public override int GetHashCode ()
		{
			return DoubleValue.GetHashCode ();
		}

		public override string Description => StringValue;
	}

	[Register ("NSDate", true)]
	public partial class NSDate : NSObject
	{
		static readonly DateTime referenceDate = new DateTime (2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public NSDate (IntPtr handle) : base (handle)
		{
		}

		NSDate (double seconds)
		{
			SecondsSinceReferenceDate = seconds;
		}

		public double SecondsSinceReferenceDate { get; }

		public static NSDate Now => (NSDate) DateTime.UtcNow;

		public static explicit operator DateTime (NSDate d)
		{
			return referenceDate.AddSeconds (d.SecondsSinceReferenceDate);
		}

		public static explicit operator NSDate (DateTime dt)
		{
			return new NSDate ((dt.ToUniversalTime () - referenceDate).TotalSeconds);
		}

		public override string Description => ((DateTime) this).ToString ("yyyy-MM-dd HH:mm:ss +0000", CultureInfo.InvariantCulture);
	}

	public struct NSRange
	{
		public nint Location;
		public nint Length;

		public NSRange (nint start, nint len)
		{
			Location = start;
			Length = len;
		}
	}

	public enum NSComparisonResult : long
	{
		Ascending = -1,
		Same = 0,
		Descending = 1,
	}
}
