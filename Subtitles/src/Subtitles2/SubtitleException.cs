using System;

namespace Subtitles2
{
	public class SubtitleException : System.Exception
	{
		private DisplayMode Error;
		
		public SubtitleException() {}
		/// <summary>
		/// The message comes from the DisplayMode value; kinds not listed in GetMessage give an
		/// empty message.
		/// </summary>
		public SubtitleException(DisplayMode error) : base(GetMessage(error)) {
			this.Error = error;
		}
		
		public SubtitleException(string message) : base(message){}
		public SubtitleException(string message, System.Exception inner) : base(message, inner) {}

		/// <summary>
		/// Returns the default DisplayMode when the exception was built from a message rather than
		/// a kind.
		/// </summary>
		public DisplayMode ErrorKind() {
			return Error;
		}
		
		private static string GetMessage(DisplayMode error){
			var message = string.Empty;

			switch (error) {
			case DisplayMode.Hidden:
				message = "No Internet connection";
				break;
			case DisplayMode.Visible:
				message = "OpenSubtitles is down";
				break;
			case DisplayMode.Compact:
				message = "No subtitles found";
				break;
			default:
				break;
			}
			
			return message;
		}
	}
}
