/*
 * Implements a file store over System.IO plus POSIX extended attributes reached through the
 * MonoPosixHelper native library. Most methods turn exceptions into a false, null or empty result
 * instead of throwing, so callers must check return values. Extended-attribute access is attempted
 * only on Unix or macOS platforms, and goes through SetXattr and GetXattr, which encode attribute
 * values as UTF-8.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography;

namespace App.Embedding
{
	public class PosixFileAccess : Subtitles2.IFileStore
	{
		#region Filesystem

		public Stream OpenRead (string path) // openFile
		{
			return File.OpenRead (path);
		}
		
		/// <summary>
		/// Creates or truncates the file and writes the whole array; only IOException is caught, so
		/// other failures such as UnauthorizedAccessException still reach the caller.
		/// </summary>
		public bool WriteBytes (string path, byte[] targetFileContents) // saveFileData
		{
			try {
				using (var targetFile = File.Create (path)) {
					targetFile.Write (targetFileContents, 0, targetFileContents.Length);
				}
				return true;
			} catch (IOException) {
				return false;
			}
		}

		public bool Exists (string path)
		{
			try {
				var targetFileAttributes = File.GetAttributes (path);
				// Returns true only when the path is a directory; a regular file yields false, as
				// does any lookup error.
				return (targetFileAttributes & FileAttributes.Directory) == FileAttributes.Directory;
			} catch (Exception) {
				return false;
			}
		}
		
		public bool IsWritableFile (string path)
		{
			try {
				FileAttributes attributes = File.GetAttributes(path);
				return IsWritableFile(attributes);
			} catch (Exception)
			{
				return false;
			}
		}
		
		public String[] ListFiles (string path)
		{
			try {
				var listing = new System.Collections.Generic.List<String>(Directory.EnumerateFileSystemEntries(path));
				return listing.ToArray();
			} catch (Exception)
			{
			}
				
			return new String[0];
		}
		
		public virtual bool SetExtendedAttribute (string filename, String attribute, String data)
		{
			try {
				PlatformID pid = Environment.OSVersion.Platform;
				if (pid != PlatformID.Unix && pid != PlatformID.MacOSX) {
					return false;
				}
				return SetXattr (filename, attribute, data);
			} catch (Exception)
			{
			}
			return false;
		}
		
		public virtual string GetExtendedAttribute (string file, String attribute)
		{
			try {
				PlatformID pid = Environment.OSVersion.Platform;
				if (pid != PlatformID.Unix && pid != PlatformID.MacOSX) {
					return null;
				}
				return GetXattr (file, attribute);
			} catch (Exception)
			{
			}
			return null;
		}

		[System.Runtime.InteropServices.DllImport ("MonoPosixHelper", SetLastError = true)]
		static extern long Mono_Posix_Syscall_setxattr(string path, string name, byte[] value, ulong size, long flags);
		[System.Runtime.InteropServices.DllImport ("MonoPosixHelper", SetLastError = true)]
		public static extern long Mono_Posix_Syscall_getxattr (string path, string name, byte[] value, ulong size);
		private bool SetXattr (string file, string attribute, string data)
		{
			byte[] buf = System.Text.Encoding.UTF8.GetBytes (data);
			return (Mono_Posix_Syscall_setxattr (file, attribute, buf, (ulong)buf.Length, 0) == 0);
		}

		string GetXattr (string file, string attribute)
		{
			// Queries with a null buffer and size 0 first to learn the value length; a negative
			// result means failure and yields null.
			long length = Mono_Posix_Syscall_getxattr (file, attribute, null, 0);
			if (length >= 0) {
				byte[] buf = new byte[length];
				// Accepts the value only if the second read returns exactly the length found
				// before, so a value that changed size in between yields null.
				if (Mono_Posix_Syscall_getxattr (file, attribute, buf, (ulong)length) == length) {
					try {
						return System.Text.Encoding.UTF8.GetString (buf);
					} catch (System.ArgumentException) {
						// Invalid encoding, ignore
					}
				}
			}
			return null;
		}
		
		bool IsWritableFile (FileAttributes attributes)
		{
			if ((attributes & FileAttributes.Directory) != 0)
			{
				return false;
			}
			
			if ((attributes & FileAttributes.ReadOnly) != 0)
			{
				return false;
			}
			
			// Compressed files count as not writable, just like directories and read-only files.
			if ((attributes & FileAttributes.Compressed) != 0)
			{
				return false;
			}
			
			return true;
		}
		#endregion
	}
}
