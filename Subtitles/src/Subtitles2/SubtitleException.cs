using System;

namespace Subtitles2
{
	public class SubtitleException : System.Exception
	{
		private SubtitleErrorKind Error;
		
		public SubtitleException() {}
		/// <summary>
		/// The message comes from the SubtitleErrorKind value; kinds not listed in GetMessage give an
		/// empty message.
		/// </summary>
		public SubtitleException(SubtitleErrorKind error) : base(GetMessage(error)) {
			this.Error = error;
		}
		
		public SubtitleException(string message) : base(message){}
		public SubtitleException(string message, System.Exception inner) : base(message, inner) {}

		/// <summary>
		/// Returns the default SubtitleErrorKind when the exception was built from a message rather than
		/// a kind.
		/// </summary>
		public SubtitleErrorKind ErrorKind() {
			return Error;
		}
		
		private static string GetMessage(SubtitleErrorKind error){
			var message = string.Empty;

			switch (error) {
			case SubtitleErrorKind.Hidden:
				message = "No Internet connection";
				break;
			case SubtitleErrorKind.Visible:
				message = "OpenSubtitles is down";
				break;
			case SubtitleErrorKind.Compact:
				message = "No subtitles found";
				break;
			default:
				break;
			}
			
			return message;
		}
	}
}
