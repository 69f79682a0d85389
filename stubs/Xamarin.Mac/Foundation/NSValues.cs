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
			// A number made from a handle always holds zero here, while Foundation's reads the
			// native object's value.
			value = 0L;
		}

		public NSNumber (bool value) { this.value = value; }
		public NSNumber (long value) { this.value = value; }
		public NSNumber (double value) { this.value = value; }

		public static NSNumber FromBoolean (bool value) => new NSNumber (value);

		public bool BoolValue => Convert.ToBoolean (value);
		internal long Int64Value => Convert.ToInt64 (value);
		internal double DoubleValue => Convert.ToDouble (value);

		internal bool IsBoolean => value is bool;
		internal bool IsInteger => value is long;

		internal string StringValue => value is bool b ? (b ? "1" : "0") : Convert.ToString (value, CultureInfo.InvariantCulture);

		public override string Description => StringValue;
	}

	[Register ("NSDate", true)]
	public partial class NSDate : NSObject
	{
		public NSDate (IntPtr handle) : base (handle)
		{
		}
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
