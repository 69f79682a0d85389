/*
 * Declares the settings window's controls that the nib connects to this controller, releases them,
 * and saves preferences when the window closes. The [Outlet] properties are filled in when the nib
 * loads; ReleaseDesignerOutlets later disposes each one and sets it to null, so any code that runs
 * after the release sees null rather than a disposed wrapper. The sign-in part of this class
 * drives the OpenSubtitles outlets.
 */
using System;
using System.Runtime.CompilerServices;
using AppKit;
using Foundation;

namespace App.Embedding
{
    public partial class SettingsWindowController
    {
        /// <summary>
        /// AdvancedView, FoldersView, GeneralView, LanguageView and OpenSubtitlesView are plain
        /// NSView outlets; their use is not in this part of the class.
        /// </summary>
        [Outlet]
        NSView AdvancedView { get; set; }
        
        [Outlet]
        NSButton DownloadAllLanguagesButton { get; set; }
        
        [Outlet]
        NSButton EnableStatusBarIconButton { get; set; }
        
        /// <summary>
        /// The folders list has a segmented control next to its table, and the languages list has
        /// the same pair further down.
        /// </summary>
        [Outlet]
        NSSegmentedControl FoldersSegmentedControl { get; set; }
        
        [Outlet]
        NSTableView FoldersTableView { get; set; }
        
        [Outlet]
        NSView FoldersView { get; set; }
        
        [Outlet]
        NSView GeneralView { get; set; }
        
        [Outlet]
        NSTextField HearingImpairedLabel { get; set; }
        
        [Outlet]
        NSPopUpButton HearingImpairedMenu { get; set; }
        
        [Outlet]
        NSTextField LanguagesHintLabel { get; set; }
        
        [Outlet]
        NSSegmentedControl LanguagesSegmentedControl { get; set; }
        
        [Outlet]
        NSTableView LanguagesTableView { get; set; }
        
        [Outlet]
        NSView LanguageView { get; set; }
        
        [Outlet]
        NSButton OpenAtLoginButton { get; set; }
        
        /// <summary>
        /// A plain NSTextField; SignIn reads its StringValue as the password to check and, when it
        /// is accepted, to store.
        /// </summary>
        [Outlet]
        NSTextField OpenSubtitlesPassword { get; set; }
        
        /// <summary>
        /// SignIn shows and animates this only while the log-in request is running, and hides it
        /// again on every outcome.
        /// </summary>
        [Outlet]
        NSProgressIndicator OpenSubtitlesProgressIndicator { get; set; }
        
        /// <summary>
        /// SignIn fades this in by setting its alpha to 1 through the animator once the service
        /// accepts the account.
        /// </summary>
        [Outlet]
        NSTextField OpenSubtitlesSignedInLabel { get; set; }
        
        /// <summary>
        /// Disabled during a sign-in so a second request cannot start, and retitled "Sign Out"
        /// after a successful one.
        /// </summary>
        [Outlet]
        NSButton OpenSubtitlesSignIn { get; set; }
        
        [Outlet]
        NSTextField OpenSubtitlesUsername { get; set; }
        
        [Outlet]
        NSView OpenSubtitlesView { get; set; }
        
        [Outlet]
        NSButton OverwriteButton { get; set; }
        
        [Outlet]
        NSTextField SubtitleEncodingLabel { get; set; }
        
        [Outlet]
        NSPopUpButton SubtitleEncodingMenu { get; set; }
        
        [Outlet]
        NSTextField SubtitleFilenamesHintLabel { get; set; }
        
        [Outlet]
        NSPopUpButton SubtitleFilenamesMenu { get; set; }
        
        [Outlet]
        NSTextField SubtitleFilenamesTitleLabel { get; set; }
        
        /// <summary>
        /// Disposes each outlet and clears it; each is checked for null since an outlet may never
        /// have been connected.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            // Each block checks for null first because an outlet the nib never connected stays
            // null and calling Dispose on it would throw; clearing it afterwards makes a second
            // call skip it.
            if (AdvancedView != null) {
		        AdvancedView.Dispose ();
           		AdvancedView = null;
    		}
        
            if (DownloadAllLanguagesButton != null) {
		        DownloadAllLanguagesButton.Dispose ();
           		DownloadAllLanguagesButton = null;
    		}
        
            if (EnableStatusBarIconButton != null) {
		        EnableStatusBarIconButton.Dispose ();
           		EnableStatusBarIconButton = null;
    		}
        
            if (FoldersSegmentedControl != null) {
		        FoldersSegmentedControl.Dispose ();
           		FoldersSegmentedControl = null;
    		}
        
            if (FoldersTableView != null) {
		        FoldersTableView.Dispose ();
           		FoldersTableView = null;
    		}
        
            if (FoldersView != null) {
		        FoldersView.Dispose ();
           		FoldersView = null;
    		}
        
            if (GeneralView != null) {
		        GeneralView.Dispose ();
           		GeneralView = null;
    		}
        
            // LanguagesHintLabel is released ahead of the hearing-impaired controls, not in
            // declaration order; each block stands alone, so the order makes no difference.
            if (LanguagesHintLabel != null) {
		        LanguagesHintLabel.Dispose ();
           		LanguagesHintLabel = null;
    		}
        
            if (HearingImpairedLabel != null) {
		        HearingImpairedLabel.Dispose ();
           		HearingImpairedLabel = null;
    		}
        
            if (HearingImpairedMenu != null) {
		        HearingImpairedMenu.Dispose ();
           		HearingImpairedMenu = null;
    		}
        
            if (LanguagesSegmentedControl != null) {
		        LanguagesSegmentedControl.Dispose ();
           		LanguagesSegmentedControl = null;
    		}
        
            if (LanguagesTableView != null) {
		        LanguagesTableView.Dispose ();
           		LanguagesTableView = null;
    		}
        
            if (LanguageView != null) {
		        LanguageView.Dispose ();
           		LanguageView = null;
    		}
        
            if (OpenAtLoginButton != null) {
		        OpenAtLoginButton.Dispose ();
           		OpenAtLoginButton = null;
    		}
        
            if (OpenSubtitlesPassword != null) {
		        OpenSubtitlesPassword.Dispose ();
           		OpenSubtitlesPassword = null;
    		}
        
            if (OpenSubtitlesProgressIndicator != null) {
		        OpenSubtitlesProgressIndicator.Dispose ();
           		OpenSubtitlesProgressIndicator = null;
    		}
        
            if (OpenSubtitlesSignedInLabel != null) {
		        OpenSubtitlesSignedInLabel.Dispose ();
           		OpenSubtitlesSignedInLabel = null;
    		}
        
            if (OpenSubtitlesSignIn != null) {
		        OpenSubtitlesSignIn.Dispose ();
           		OpenSubtitlesSignIn = null;
    		}
        
            if (OpenSubtitlesUsername != null) {
		        OpenSubtitlesUsername.Dispose ();
           		OpenSubtitlesUsername = null;
    		}
        
            if (OpenSubtitlesView != null) {
		        OpenSubtitlesView.Dispose ();
           		OpenSubtitlesView = null;
    		}
        
            if (OverwriteButton != null) {
		        OverwriteButton.Dispose ();
           		OverwriteButton = null;
    		}
        
            if (SubtitleEncodingLabel != null) {
		        SubtitleEncodingLabel.Dispose ();
           		SubtitleEncodingLabel = null;
    		}
        
            if (SubtitleEncodingMenu != null) {
		        SubtitleEncodingMenu.Dispose ();
           		SubtitleEncodingMenu = null;
    		}
        
            if (SubtitleFilenamesHintLabel != null) {
		        SubtitleFilenamesHintLabel.Dispose ();
           		SubtitleFilenamesHintLabel = null;
    		}
        
            if (SubtitleFilenamesMenu != null) {
		        SubtitleFilenamesMenu.Dispose ();
           		SubtitleFilenamesMenu = null;
    		}
        
            if (SubtitleFilenamesTitleLabel != null) {
		        SubtitleFilenamesTitleLabel.Dispose ();
           		SubtitleFilenamesTitleLabel = null;
    		}
        }
        
		void OnWindowWillClose(NSNotification notification)
		{
            // Saves only when this settings window closes, not when any other window does.
            if (notification.Object == this.Window && Preferences != null) {
                // The null check skips saving when no preferences object has been set on the
                // controller.
                Preferences.Save();
            }
		}
    }
}
