using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace Subtitles
{
	/// <summary>
	/// Takes the files and folders dropped on the main window and hands their paths on.
	/// </summary>
	[Register ("DropZoneView")]
	public class DropZoneView : NSView
	{
		const string FilenamesType = "NSFilenamesPboardType";

		public DropZoneView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public DropZoneView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
			RegisterForDraggedTypes (new string[] { FilenamesType });
		}

		public Action<string[]> FilesDropped { get; set; }

		/// <summary>Whether the dragged paths are worth taking; a drag it refuses is not taken.</summary>
		public Func<string[], bool> CanDropFiles { get; set; }

		public override NSDragOperation DraggingEntered (NSDraggingInfo sender)
		{
			var paths = DraggedPaths (sender);
			return paths != null && CanDropFiles != null && CanDropFiles (paths) ? NSDragOperation.Copy : NSDragOperation.None;
		}

		public override bool PerformDragOperation (NSDraggingInfo sender)
		{
			var paths = DraggedPaths (sender);
			if (paths == null || FilesDropped == null) {
				return false;
			}
			FilesDropped (paths);
			return true;
		}

		static string[] DraggedPaths (NSDraggingInfo sender)
		{
			var list = sender.DraggingPasteboard.GetPropertyListForType (FilenamesType) as NSArray;
			if (list == null) {
				return null;
			}
			var paths = new List<string> ();
			for (nuint i = 0; i < list.Count; i++) {
				paths.Add (Runtime.GetNSObject (list.ValueAt (i)).ToString ());
			}
			return paths.ToArray ();
		}
	}
}
