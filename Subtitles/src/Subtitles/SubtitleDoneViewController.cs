/*
 * Shows one finished subtitle result. The view swaps the language label's text for a button's
 * tooltip while the mouse is over that button, and the controller fills the view from its Request
 * once the nib loads. Request has to be set before the nib loads, because AwakeFromNib reads it
 * there once and returns early when it is null. The three buttons reveal the first subtitle in
 * Finder, ask the Listener to show more results, and play the source video in a known player app,
 * offering a download when none is found and a choice when several are.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Foundation;
using AppKit;
using CoreGraphics;
using Subtitles2;

namespace Subtitles
{
	[Register ("SubtitleDoneView")]
	public class SubtitleDoneView : NSView
	{
		/// <summary>
		/// The label whose text is swapped on hover. The controller sets it in AwakeFromNib, and it
		/// must be set before any tracking area fires.
		/// </summary>
		NSTextField textLabel;
		/// <summary>
		/// Holds the label text from before the latest MouseEntered, for MouseExited to put back.
		/// </summary>
		string savedText;

		public SubtitleDoneView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public SubtitleDoneView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public NSTextField GetTextLabel ()
		{
			return textLabel;
		}

		public void SetTextLabel (NSTextField label)
		{
			textLabel = label;
		}

		void Initialize ()
		{
		}

		/// <summary>
		/// AppKit calls this when the view's geometry changes, so the areas follow the buttons.
		/// Each button with a tooltip gets one area over its frame, and the area carries the button
		/// under the "button" key for MouseEntered.
		/// </summary>
		public override void UpdateTrackingAreas ()
		{
			base.UpdateTrackingAreas ();
			// Every existing area is removed first, so areas from earlier calls don't pile up.
			foreach (var area in TrackingAreas ()) {
				RemoveTrackingArea (area);
			}
			foreach (var view in Subviews) {
				if (view is NSButton && !string.IsNullOrEmpty (view.ToolTip)) {
					var userInfo = NSDictionary.FromObjectAndKey (view, new NSString ("button"));
					// The buttons are direct subviews, so view.Frame is already in this view's
					// coordinates, which is what the area's rect needs.
					NSTrackingArea trackingArea = new NSTrackingArea (view.Frame,
						global::AppKit.NSTrackingAreaOptions.ActiveAlways | global::AppKit.NSTrackingAreaOptions.MouseEnteredAndExited, this, userInfo);
					AddTrackingArea (trackingArea);
				}
			}
		}

		public override void MouseEntered (NSEvent theEvent)
		{
			// Areas made in UpdateTrackingAreas hold their button under "button". The label text
			// is saved before the button's tooltip replaces it.
			NSButton button = (NSButton)theEvent.TrackingArea.UserInfo ["button"];
			savedText = GetTextLabel ().StringValue;
			GetTextLabel ().StringValue = button.ToolTip;
			base.MouseEntered (theEvent);
		}

		public override void MouseExited (NSEvent theEvent)
		{
			// Before any MouseEntered the saved text is null, so the label is cleared rather than
			// set to null.
			GetTextLabel ().StringValue = savedText ?? string.Empty;
			base.MouseExited (theEvent);
		}
	}

	#region Subtitle Info

	[Register ("SubtitleDoneViewController")]
	public class SubtitleDoneViewController : NSViewController
	{
		#region Constructors

		// Called when created from unmanaged code
		public SubtitleDoneViewController(IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SubtitleDoneViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Call to load from the XIB/NIB file
		public SubtitleDoneViewController () : base ("SubtitleDoneView", NSBundle.MainBundle)
		{
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion

		//strongly typed view accessor
		public new SubtitleDoneView View {
			get {
				return (SubtitleDoneView)base.View;
			}
		}

		/// <summary>
		/// Gets OnShowResults when the results button is pressed. When it is null the press does
		/// nothing.
		/// </summary>
		public ISubtitleDoneListener Listener {
			get;
			set;
		}

		public SourceFile Request {
			get;
			set;
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			// Hands the language label to the view so hover text can replace and restore it.
			View.SetTextLabel (LanguageLabel);

			PlayButton.Image = IconFactory.CreateSmallPlayIcon (IconFactory.DarkGrayColor (), IconFactory.WhiteColor ());
			PlayButton.AlternateImage = IconFactory.CreateSmallPlayIcon (IconFactory.MidGrayColor (), IconFactory.LightGrayColor ());
			// Handlers are attached before the Request check, so the buttons are wired even
			// without a request. Each handler tests Request itself.
			RevealButton.Activated += HandleRevealFile;
			ResultsButton.Activated += HandleMoreResults;
			PlayButton.Activated += HandlePlay;

			if (Request == null) {
				return;
			}

			FilenameLabel.StringValue = Path.GetFileNameWithoutExtension (Request.FirstSubtitlePath ());
			LanguageLabel.StringValue = LanguagesStringValue ();

			// The results button shows only for more than one result, titled for example "3
			// results". With one or none it is hidden.
			int results = Request.ResultCount ();
			if (results > 1) {
				ResultsButton.Title = string.Format (Localizer.Localize ("{0} results"), results);
			} else {
				ResultsButton.Hidden = true;
			}

			ImageView.Image = NSWorkspace.SharedWorkspace.IconForFile (Request.FirstSubtitlePath ());
		}

		/// <summary>
		/// Joins display names with " / " in the order Languages() gives; codes fr then de would
		/// give "French / German". Names come from each matching subtitle's own language. Codes
		/// with no subtitle, and unknown or empty names, are skipped. No subtitles gives an empty
		/// string.
		/// </summary>
		string LanguagesStringValue ()
		{
			if (Request != null && Request.Subtitles ().Count > 0) {
				List<String> names = new List<string> ();
				string[] codes = Request.Languages ();
				if (codes != null) {
					foreach (string code in codes) {
						SubtitleModel file;
						if (Request.Subtitles ().TryGetValue (code, out file)) {
							string name = FileRevealer.LanguageNameForCode (file.GetLanguage ());
							if (!string.IsNullOrEmpty (name)) {
								names.Add (name);
							}
						}
					}
				}
				return string.Join (" / ", names);
			}
			return string.Empty;
		}

		private void NotifyListener ()
		{
			if (Listener != null) {
				Listener.OnShowResults (this);
			}
		}

		[Outlet]
		NSTextField FilenameLabel { get; set; }

		[Outlet]
		NSImageView ImageView { get; set; }

		[Outlet]
		NSTextField LanguageLabel { get; set; }

		[Outlet]
		NSButton PlayButton { get; set; }

		[Outlet]
		NSButton ResultsButton { get; set; }

		[Outlet]
		NSButton RevealButton { get; set; }

		/// <summary>
		/// Each outlet is disposed and set to null on its own, so one that was never connected is
		/// skipped.
		/// </summary>
		private void CleanupOutlets ()
		{
			if (FilenameLabel != null) {
				FilenameLabel.Dispose ();
				FilenameLabel = null;
			}
			if (ImageView != null) {
				ImageView.Dispose ();
				ImageView = null;
			}
			if (LanguageLabel != null) {
				LanguageLabel.Dispose ();
				LanguageLabel = null;
			}
			if (ResultsButton != null) {
				ResultsButton.Dispose ();
				ResultsButton = null;
			}
			if (RevealButton != null) {
				RevealButton.Dispose ();
				RevealButton = null;
			}
			if (PlayButton != null) {
				PlayButton.Dispose ();
				PlayButton = null;
			}
		}

		void HandleRevealFile (object sender, EventArgs e)
		{
			// Selects the first subtitle in a Finder window of its folder. Nothing happens without
			// a request or a path.
			if (Request != null && !String.IsNullOrEmpty (Request.FirstSubtitlePath ())) {
				string directory = Path.GetDirectoryName (Request.FirstSubtitlePath ());
				NSWorkspace.SharedWorkspace.SelectFile (Request.FirstSubtitlePath (), directory);
			}
		}

		void HandleMoreResults (object sender, EventArgs e)
		{
			NotifyListener ();
		}

		/// <summary>
		/// Takes the viewer apps Launch Services lists for the source video and keeps those
		/// PlayerApp knows. The count left chooses the branch below.
		/// </summary>
		void HandlePlay (object sender, EventArgs e)
		{
			if (Request != null) {
				string[] apps = NativeMethods.GetApplications (Request.SourcePath (), NativeMethods.RoleMask.Viewer);
				if (apps != null) {
					List<string> matchingApps = new List<string> ();
					foreach (string app in apps) {
						if (PlayerApp.IsKnownApp (app)) {
							matchingApps.Add (app);
						}
					}
					switch (matchingApps.Count) {
					// With no known player, a sheet on the key window offers the default player's
					// download link. The response is compared with the download button's tag to
					// tell which button was pressed.
					case 0:
						var player = PlayerApp.GetDefaultApp ();
						NSAlert alert = new NSAlert ();
						alert.MessageText = string.Format (Localizer.Localize ("Could not find any video players supported by {0}"), Localizer.Localize ("Subtitles"));
						alert.InformativeText = string.Format (Localizer.Localize ("Would you like to download {0}?"), player.Name);
						alert.AlertStyle = NSAlertStyle.Informational;
						var downloadButton = alert.AddButton (Localizer.Localize ("Download"));
						alert.AddButton (Localizer.Localize ("No, thanks"));
						alert.BeginSheetForResponse (NSApplication.SharedApplication.KeyWindow, (nint nResponse) => {
							if (nResponse == downloadButton.Tag) {
								NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl (player.DownloadUrl));
							}
						});
						break;
					case 1:
						// With one player the video opens directly, passing the app's file name,
						// e.g. "X.app" from "/Applications/X.app", as the application.
						NSWorkspace.SharedWorkspace.OpenFile (Request.SourcePath (), Path.GetFileName (matchingApps [0]));
						break;
					default:
						// With several players a sheet lets the user choose. Filename and Apps are
						// set before the sheet begins.
						var panel = new PlayerWindowController ();
						panel.Filename = Request.SourcePath ();
						panel.Apps = matchingApps.ToArray ();
						NSApplication.SharedApplication.BeginSheet (panel.Window, NSApplication.SharedApplication.KeyWindow);
						break;
					}
				}
			}
		}
	}

	#endregion
}
