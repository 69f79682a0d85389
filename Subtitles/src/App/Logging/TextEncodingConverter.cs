using System;
using Foundation;
using ObjCRuntime;
using App.Embedding;
using Subtitles;

namespace App.Logging
{
	public class TextEncodingConverter : ITextEncodingConverter
	{
		public TextEncodingConverter()
		{
		}

		/// <summary>
		/// Re-encodes subtitle bytes; returns null when the source cannot be determined or decoded,
		/// or when the target encoding is unmapped or produces no bytes.
		/// </summary>
		public byte[] Convert(byte[] data, SubtitleEncoding sourceEncoding, SubtitleEncoding destinationEncoding)
		{
			NSStringEncoding srcEncoding = sourceEncoding.ToNSStringEncoding();
			// Zero means the encoding is not fixed, so the bytes themselves are inspected.
			if (srcEncoding == 0)
			{
				srcEncoding = DetectEncoding(data);
			}
			if (srcEncoding != 0)
			{
				NSString strContent = NSString.FromData(NSData.FromArray(data), srcEncoding);
				if (strContent != null)
				{
					NSStringEncoding outEncoding = destinationEncoding.ToNSStringEncoding();
					if (outEncoding != 0)
					{
						// Lossy conversion is allowed, so characters the target cannot represent
						// are replaced instead of making the conversion fail.
						NSData outData = strContent.Encode(outEncoding, true);

						// An empty result is reported as failure (null), so empty input never
						// yields an empty array.
						if (outData != null && outData.Length > 0)
						{
							var outBytes = outData.ToArray();

							// add BOM if UTF8+BOM
							if (destinationEncoding == SubtitleEncoding.Expired)
							{
								// Example: 10 encoded bytes become a 13-byte array, with the UTF-8
								// byte-order mark EF BB BF at indexes 0 to 2.
								var newBytes = new byte[outBytes.Length + 3];
								newBytes[0] = 0xef;
								newBytes[1] = 0xbb;
								newBytes[2] = 0xbf;
								Array.Copy(outBytes, 0, newBytes, 3, outBytes.Length);
								outBytes = newBytes;
							}

							return outBytes;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns zero when neither the system detector nor the external command can identify the
		/// encoding.
		/// </summary>
		private NSStringEncoding DetectEncoding(byte[] data)
		{
			// first attempt with NSString.DetectStringEncoding() where the system supports it
			var nsStrClass = new NSObject(new Class("NSString").Handle);
			// Checked before the call so systems without this NSString method go straight to the
			// fallback instead of failing on an unknown selector.
			if (nsStrClass.RespondsToSelector(new Selector("stringEncodingForData:encodingOptions:convertedString:usedLossyConversion:")))
			{
				string detectedString;
				bool usedLossyConversion;
				var encodingOptions = new EncodingDetectionOptions();
				encodingOptions.EncodingDetectionAllowLossy = true;
				var result = NSString.DetectStringEncoding(NSData.FromArray(data), encodingOptions, out detectedString, out usedLossyConversion);
				if (result > 0)
				{
					return (NSStringEncoding)result;
				}
			}

			// if it didn't work use /usr/bin/file -b --mime-encoding as fallback
			var pipe = NSPipe.Create();
			var file = new NSTask();
			file.LaunchPath = "/usr/bin/file";
			file.Arguments = new[] { "-b", "--mime-encoding", "-" };
			file.StandardInput = pipe;
			var outputPipe = NSPipe.Create();
			file.StandardOutput = outputPipe;
			file.Launch();
			// Written after launch, so data larger than the pipe's buffer is read while it is
			// written; the write end is closed so the command sees end of input.
			pipe.WriteHandle.WriteData(NSData.FromArray(data));
			pipe.WriteHandle.CloseFile();
			file.WaitUntilExit();
			var outputData = outputPipe.ReadHandle.ReadDataToEndOfFile();
			outputPipe.Dispose();
			if (outputData != null)
			{
				// The command output ends with a newline, which would make the name lookup fail
				// without the trim.
				var mimeEncoding = new NSString(outputData, NSStringEncoding.UTF8).ToString().Trim();
				SubtitleEncoding encodingValue;
				if (EncodingLookup.TryParseEncoding(mimeEncoding, out encodingValue))
				{
					return encodingValue.ToNSStringEncoding();
				}
			}

			return 0;
		}
	}
}
