/*
 * Computes SHA-1 digests of stream content, creating a new SHA1Managed for each call.
 */
using System.IO;
using Subtitles2;
using System.Security.Cryptography;

namespace App.Embedding
{
	public class Sha1Hasher : IStreamReader
	{
		public Sha1Hasher()
		{
		}

		public byte[] ComputeHash(Stream stream)
		{
			var managed = new SHA1Managed ();
			return managed.ComputeHash(stream);
		}
	}
}
