/*
 * Converts a boxed int or a numeric string to int, parsing with the invariant culture and any
 * number style. Null, unparsable strings and other types give 0.
 */
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Globalization;

namespace Subtitles2
{
	internal static class ObjectConversions
	{
		internal static int ToInt32(this object o)
		{
			int result;

			if (o == null)
				return 0;
			
			if (o is int)
				return (int)o;
			
			var s = o as string;
			
			if (s != null && int.TryParse (s, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
				return result;

			return 0;
		}
	}
}
