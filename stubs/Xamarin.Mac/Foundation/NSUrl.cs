// Stand-in for Foundation.NSUrl and NSError of Xamarin.Mac (headless): URLs kept as absolute
// strings (file URLs made from local paths), errors as domain, code and user info.
using System;
using System.IO;

namespace Foundation
{
	[Register ("NSURL", true)]
	public partial class NSUrl : NSObject
	{
		public NSUrl (IntPtr handle) : base (handle)
		{
			AbsoluteString = string.Empty;
		}

		public NSUrl (string urlString)
		{
			AbsoluteString = urlString ?? throw new ArgumentNullException (nameof (urlString));
		}

		/// <summary>A file URL; a folder's URL ends with a slash, as on macOS.</summary>
		public static NSUrl FromFilename (string path)
		{
			var full = System.IO.Path.GetFullPath (path);
			if (Directory.Exists (full) && !full.EndsWith ("/", StringComparison.Ordinal))
				full += "/";
			return new NSUrl (new Uri (full).AbsoluteUri);
		}

		public string AbsoluteString { get; }

		public bool IsFileUrl => AbsoluteString.StartsWith ("file:", StringComparison.OrdinalIgnoreCase);

		/// <summary>The path part, unescaped, without a trailing slash.</summary>
		public string Path {
			get {
				if (!Uri.TryCreate (AbsoluteString, UriKind.Absolute, out var uri))
					return null;
				var p = IsFileUrl ? uri.LocalPath : Uri.UnescapeDataString (uri.AbsolutePath);
				return p.Length > 1 ? p.TrimEnd ('/') : p;
			}
		}

		public override bool Equals (NSObject other)
		{
			return other is NSUrl u && u.AbsoluteString == AbsoluteString;
		}

		public override int GetHashCode ()
		{
			return AbsoluteString.GetHashCode ();
		}

		public override string Description => AbsoluteString;
	}

	[Register ("NSError", true)]
	public partial class NSError : NSObject
	{
		public static readonly NSString LocalizedDescriptionKey = new NSString ("NSLocalizedDescription");

		public NSError (IntPtr handle) : base (handle)
		{
		}

		public NSError (NSString domain, nint code, NSDictionary userInfo = null)
		{
			Domain = domain;
			Code = code;
			UserInfo = userInfo ?? new NSDictionary ();
		}

		public string Domain { get; }

		public nint Code { get; }

		public NSDictionary UserInfo { get; }

		public string LocalizedDescription =>
			UserInfo?.ObjectForKey (LocalizedDescriptionKey)?.ToString ()
			?? string.Format ("The operation couldn’t be completed. ({0} error {1}.)", Domain, Code);
	}
}
