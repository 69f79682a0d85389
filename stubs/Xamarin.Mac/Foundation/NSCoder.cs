// Stand-in for Foundation.NSCoder: the view loader hands each object its .xib element through it.
using System;
using System.Xml.Linq;

namespace Foundation
{
	[Register ("NSCoder", true)]
	public partial class NSCoder : NSObject
	{
		public NSCoder ()
		{
		}

		/// <summary>The .xib element the object is decoded from (null when not loading a view file).</summary>
		public XElement Element { get; set; }

		/// <summary>The loader that owns this decode, for nested objects and ids.</summary>
		public object Loader { get; set; }
	}
}
