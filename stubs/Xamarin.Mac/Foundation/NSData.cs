// Stand-in for Foundation.NSData and NSMutableData of Xamarin.Mac (headless): a byte array with a
// runtime handle.
using System;

namespace Foundation
{
	[Register ("NSData", true)]
	public partial class NSData : NSObject
	{
		protected byte [] bytes = Array.Empty<byte> ();

		public NSData ()
		{
		}

		public NSData (IntPtr handle) : base (handle)
		{
		}

		public static NSData FromArray (byte [] buffer)
		{
			return new NSData { bytes = (byte []) buffer.Clone () };
		}

		public virtual nuint Length => (nuint) bytes.Length;

		public byte [] ToArray ()
		{
			return (byte []) bytes.Clone ();
		}
	}

	[Register ("NSMutableData", true)]
	public partial class NSMutableData : NSData
	{
		public NSMutableData ()
		{
		}

		public NSMutableData (IntPtr handle) : base (handle)
		{
		}
	}
}
