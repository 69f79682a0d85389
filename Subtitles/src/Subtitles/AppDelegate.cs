/*
 * Builds and connects the app's objects at launch, shows the main window and sends every path it
 * receives to the subtitle manager. Those paths come from files opened with the app and from files
 * dropped on the main window. Saved preferences are pushed into the manager at launch and again
 * each time the settings window closes. Open embed windows are kept in a list so that a clicked
 * notification can find its window. Preferences are written back when the app quits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using Foundation;
using App.Embedding;
using Subtitles2;

namespace Subtitles
{
	/// <summary>
	/// Created by MainMenu.xib: builds the program's objects, shows the main window and hands it
	/// the paths to process.
	/// </summary>
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		/// <summary>
		/// Holds each embed window from when it is shown until its WillClose fires, so the
		/// notification delegate can search the windows that are still open.
		/// </summary>
		readonly List<EmbedWindowController> embedWindows = new List<EmbedWindowController> ();
		MainWindowController mainWindowController;
		Preferences preferences;
		Platform platform;
		RequestsSource requests;
		SettingsWindowController settingsWindowController;
		NSStatusItem statusItem;

		public AppDelegate (IntPtr handle) : base (handle)
		{
		}

		public SubtitleManager Core { get; private set; }

		public MainWindowController MainWindowController {
			get { return mainWindowController; }
		}

		/// <summary>
		/// Builds the program's objects before launching ends, since the files it was opened with
		/// reach OpenFiles before DidFinishLaunching.
		/// </summary>
		public override void WillFinishLaunching (NSNotification notification)
		{
			// The lambda reads Core only when it is called, so Preferences can be built before
			// Core is assigned below; calling it before then would find Core null.
			preferences = new Preferences (() => Core.CreateApiSession ());
			platform = new Platform (preferences);
			PlayerApp.SetSettingsStore (platform);
			mainWindowController = new MainWindowController ();
			mainWindowController.Window.MakeKeyAndOrderFront (this);
			requests = new RequestsSource (mainWindowController, platform);
			Core = new SubtitleManager (platform, requests);
			Core.Logger = SubtitleLogger.CreateDefault ();
			Core.EncodingConverter = new App.Logging.TextEncodingConverter ();
			// The request source and the manager refer to each other, so the source is built first
			// and receives the manager once the manager exists.
			requests.Manager = Core;
			ApplyPreferences ();
			mainWindowController.DropView.FilesDropped = Core.AddPaths;
			mainWindowController.DropView.CanDropFiles = Core.CanAddAny;
			NSUserNotificationCenter.DefaultUserNotificationCenter.Delegate = new NotificationCenterDelegate (this);
		}

		/// <summary>
		/// Passes the saved preferences on to the running manager, and shows or removes the
		/// status-bar icon.
		/// </summary>
		void ApplyPreferences ()
		{
			Core.LanguageNameMode = preferences.GetFilenameStyle ();
			Core.TextEncoding = preferences.GetSubtitleEncoding ();
			Core.HearingImpairedPreference = preferences.GetHearingImpaired ();
			// Downloading every language is switched on only when the preference is set and the
			// filename style is not Never.
			Core.DownloadAllLanguages = preferences.GetDownloadAllLanguages () && preferences.GetFilenameStyle () != FilenameStyle.Never;
			string user, password;
			// A failed account lookup sets both values to null, so a removed account also clears
			// the credentials in the API.
			if (!preferences.TryGetAccount (out user, out password)) {
				user = null;
				password = null;
			}
			Core.Api.UserName = user;
			Core.Api.Password = password;
			// Drops any token from the earlier credentials, so the next request uses the account
			// just set.
			Core.Api.ClearToken ();
			Core.SyncWithPlatform ();
			// An icon is created only when one is wanted and none exists, and removed only in the
			// reverse case, so repeated calls never add a second icon.
			if (preferences.GetStatusBarIcon () && statusItem == null) {
				statusItem = NSStatusBar.SystemStatusBar.CreateStatusItem (NSStatusItemLength.Square);
				statusItem.Button.Image = IconFactory.CreateLargeCheckIcon (NSColor.Black);
				statusItem.Button.Activated += delegate {
					NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);
					mainWindowController.Window.MakeKeyAndOrderFront (this);
				};
			} else if (!preferences.GetStatusBarIcon () && statusItem != null) {
				NSStatusBar.SystemStatusBar.RemoveStatusItem (statusItem);
				statusItem = null;
			}
		}

		public override void OpenFiles (NSApplication sender, string[] filenames)
		{
			Core.AddPaths (filenames);
		}

		public override void WillTerminate (NSNotification notification)
		{
			preferences.Save ();
		}

		[Action ("showPreferences:")]
		void ShowPreferences (NSObject sender)
		{
			// A window that is already open is brought forward rather than duplicated; closing it
			// applies the settings and clears this field, so the next request builds a new window.
			if (settingsWindowController == null) {
				settingsWindowController = new SettingsWindowController ();
				settingsWindowController.Preferences = preferences;
				settingsWindowController.Window.WillClose += delegate {
					ApplyPreferences ();
					settingsWindowController = null;
				};
			}
			settingsWindowController.ShowWindow (this);
		}

		[Action ("embedSubtitles:")]
		void EmbedSubtitles (NSObject sender)
		{
			var panel = NSOpenPanel.OpenPanel;
			panel.CanChooseFiles = true;
			panel.CanChooseDirectories = false;
			panel.AllowsMultipleSelection = false;
			panel.AllowedFileTypes = SubtitleManager.VideoExtensions ().ToArray ();
			// A cancelled panel opens no window.
			if (panel.RunModal () == (int) NSModalResponse.OK) {
				var path = panel.Url.Path;
				var controller = new EmbedWindowController ();
				controller.Core = Core;
				controller.Url = NSUrl.FromFilename (path);
				controller.SubtitleFilename = Core.FindSubtitleFile (path);
				// Pairs with the Add below, so a closed window leaves the list.
				controller.Window.WillClose += delegate {
					embedWindows.Remove (controller);
				};
				embedWindows.Add (controller);
				controller.ShowWindow (this);
			}
		}

		/// <summary>
		/// A click on a finished-encoding notification brings its window back.
		/// </summary>
		class NotificationCenterDelegate : NSUserNotificationCenterDelegate
		{
			readonly AppDelegate owner;

			public NotificationCenterDelegate (AppDelegate owner)
			{
				this.owner = owner;
			}

			public override void DidActivateNotification (NSUserNotificationCenter center, NSUserNotification notification)
			{
				Notifications.ActivateEmbedWindow (notification, owner.embedWindows);
			}

			/// <summary>
			/// Returning true makes notifications appear even while the app is frontmost, where the
			/// notification center would otherwise hide them.
			/// </summary>
			public override bool ShouldPresentNotification (NSUserNotificationCenter center, NSUserNotification notification)
			{
				return true;
			}
		}
	}
}
