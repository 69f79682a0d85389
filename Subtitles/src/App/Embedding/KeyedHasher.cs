/*
 * Computes an HMAC-SHA1 digest of the data under the given key and returns its bytes.
 */
using System.Security.Cryptography;

namespace App.Embedding
{
	public class KeyedHasher : Subtitles2.IDataTransform
	{
		public byte[] Transform (byte[] key, byte[] data)
		{
			var hmac = new System.Security.Cryptography.HMACSHA1(key);
			return hmac.ComputeHash(data);
		}
	}
}
