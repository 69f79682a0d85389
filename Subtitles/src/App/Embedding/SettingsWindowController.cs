/*
 * Runs the preferences window: five toolbar pages, each backed by a nib view, whose controls read
 * their initial state from an IPreferences object and write each change straight back through
 * event handlers. AwakeFromNib wires the pages and then builds the toolbar, and ShowPage swaps the
 * visible view and animates the window to that view's height. Preferences may be assigned before
 * or after the nib loads, and the setter and UpdateSubtitleFilenames skip work while outlets are
 * still null. Language additions arrive from a LanguagesWindowController sheet through the
 * ILanguagesWindowListener callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using AppKit;
using Foundation;
using CoreGraphics;
using Subtitles2;
using Subtitles;
using ObjCRuntime;
using System.IO;
namespace App.Embedding
{
	[Register("SettingsWindowController")]
	public partial class SettingsWindowController : NSWindowController, ILanguagesWindowListener
	{
		
		/// <summary>
		/// One type string serves three places: the table's drag registration, the type the
		/// pasteboard writer offers, and the type AcceptDrop reads back.
		/// </summary>
		private const string LanguageDragType = "public.data";
		
		public SettingsWindowController(IntPtr handle) : base(handle)
		{
			Initialize();
		}
		
		[Export("initWithCoder:")]
		public SettingsWindowController(NSCoder coder) : base(coder)
		{
			Initialize();
		}
		
		public SettingsWindowController()
			: base("SettingsWindow")
		{
			Initialize();
		}
		
		~SettingsWindowController() {
    		NSNotificationCenter.DefaultCenter.RemoveObserver(this);
		}
		
		/// <summary>
		/// Non-null exactly while the add-language sheet is open; it blocks a second sheet and is
		/// cleared in OnLanguagesWindowClosed.
		/// </summary>
		private LanguagesWindowController languagesWindow;
		private IPreferences preferences;
		
		public IPreferences Preferences {
			
			get {
				return preferences;
			}
			// Reloads the language table and filename controls for the new preferences. Both steps
			// tolerate being run before the nib has loaded, because the outlets are checked for
			// null.
			set {
				preferences = value;
				if (LanguagesTableView != null) {
					LanguagesTableView.ReloadData ();
				}
				UpdateSubtitleFilenames ();
			}
		}
		
		/// <summary>
		/// toolbarItems and pageViews are parallel arrays: the item at index i shows the view at
		/// index i, and ShowPage depends on that pairing.
		/// </summary>
		private NSToolbarItem[] toolbarItems;
		private NSView[] pageViews;
		
		public void Initialize() {}
		
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			// Registered without an object filter, so the handler runs for window-will-close
			// notifications posted by any window.
			NSNotificationCenter.DefaultCenter.AddObserver(new NSString("NSWindowWillCloseNotification"), OnWindowWillClose);
			// Shrinks the hint label's font one point at a time until its natural text width fits
			// the frame. For example, 13pt text that overflows at 12pt but fits at 11pt ends at
			// 11pt.
			while (LanguagesHintLabel.Cell.CellSize.Width > LanguagesHintLabel.Frame.Width) {
				NSFont font = LanguagesHintLabel.Font;
				LanguagesHintLabel.Font = NSFont.FromFontName(font.FontName, font.PointSize - 1);
			}
			this.SetUpGeneral();
			this.SetUpLanguages();
			SetUpOpenSubtitles();
			SetUpFolders();
			SetUpAdvanced();
			// Runs last because it selects the first page, which needs Window and every page view.
			this.SetUpToolbar();
		}
		
		public new SettingsWindow Window {
			get {
				return (SettingsWindow)base.Window;
			}
		}
		
		private void SetUpGeneral()
		{
            // The outlets here read preferences directly, so Preferences must be set before the nib
            // awakes or these calls throw.
            OverwriteButton.State = preferences.GetOverwriteExisting() ? NSCellStateValue.On : NSCellStateValue.Off;
            // Each checkbox writes its new state immediately; there is no separate apply step.
            OverwriteButton.Activated += delegate {
                preferences.SetOverwriteExisting(OverwriteButton.State == NSCellStateValue.On);
            };
            
            // Login-item state comes from the system through LoginItems, not from the stored
            // preferences.
            OpenAtLoginButton.State = LoginItems.IsRegisteredAsLoginItem() ? NSCellStateValue.On : NSCellStateValue.Off;
            OpenAtLoginButton.Activated += delegate {
                LoginItems.SetLoginItem(OpenAtLoginButton.State == NSCellStateValue.On);
            };
            
            EnableStatusBarIconButton.State = preferences.GetStatusBarIcon() ? NSCellStateValue.On : NSCellStateValue.Off;
            EnableStatusBarIconButton.Activated += delegate {
                preferences.SetStatusBarIcon(EnableStatusBarIconButton.State == NSCellStateValue.On);
            };
		}
		
		private void SetUpLanguages()
		{
            LanguagesTableView.Source = new LanguagesTableSource(this);
            // Segment 0 opens the add-language sheet and segment 1 removes the selected language.
            LanguagesSegmentedControl.Activated += delegate {
                int index = (int)LanguagesSegmentedControl.SelectedSegment;
                switch (index) {
                    case 0:
                        // Only one add sheet at a time; OnLanguagesWindowClosed clears the field
                        // when the sheet ends.
                        if (languagesWindow == null) {
                            languagesWindow = new LanguagesWindowController(this);
                            // The sheet offers only languages not already in the list.
                            languagesWindow.Languages = Preferences.GetOtherLanguages();
                            NSApplication.SharedApplication.BeginSheet(languagesWindow.Window, Window);
                        }
                        break;
                    case 1:
                        List<string> languages = new List<string>(Preferences.GetLanguages());
                        int row = (int)LanguagesTableView.SelectedRow;
                        // Removal requires a selection and at least two languages, matching the
                        // enabling rule in LanguagesTableSource, so at least one language always
                        // remains.
                        if (row >= 0 && languages.Count > 1)
                        {
                            languages.RemoveAt(row);
                            Preferences.SetLanguages(languages.ToArray());
                            LanguagesTableView.BeginUpdates();
                            LanguagesTableView.RemoveRows(new NSIndexSet(row), NSTableViewAnimation.Fade);
                            // Every remaining row is reloaded because rows below the removed one
                            // shift up, and removing row 0 makes a new primary language whose
                            // suffix must appear.
                            for (int i = 0; i < languages.Count; i++) {
                                LanguagesTableView.ReloadData(new NSIndexSet(i), new NSIndexSet(0));
                            }
                            LanguagesTableView.EndUpdates();
                            UpdateSubtitleFilenames();
                        }
                        break;
                }
            };
			// Registers the drag type so the table accepts the internal drags that
			// LanguagesTableSource validates and applies.
			LanguagesTableView.RegisterForDraggedTypes(new string[] { LanguageDragType });
		}
		
		private void SetUpToolbar()
		{
            // Each identifier doubles as the image name looked up below.
            var generalToolbarItem = new NSToolbarItem("NSPreferencesGeneral")
            {
                Label = Localizer.Localize("General")
            };
            
            var languageToolbarItem = new NSToolbarItem("Region")
            {
                Label = Localizer.Localize("Languages")
            };
            
            var opensubtitlesToolbarItem = new NSToolbarItem("opensubtitles")
            {
                Label = Localizer.Localize("OpenSubtitles")
            };
            
            var foldersToolbarItem = new NSToolbarItem("NSFolder")
            {
                Label = Localizer.Localize("Watched Directories")
            };
            
            var advancedToolbarItem = new NSToolbarItem("ToolbarAdvanced")
            {
                Label = Localizer.Localize("Advanced")
            };
            
            toolbarItems = new[] {
                generalToolbarItem,
                languageToolbarItem,
                opensubtitlesToolbarItem,
                foldersToolbarItem,
                advancedToolbarItem
            };
            
            pageViews = new[] {
                GeneralView,
                LanguageView,
                OpenSubtitlesView,
                FoldersView,
                AdvancedView
            };
            
            foreach (var toolbarItem in toolbarItems)
            {
                toolbarItem.Image = NSImage.ImageNamed(toolbarItem.Identifier);
                // The foreach variable is fresh for each iteration, so each handler shows its own
                // item's page.
                toolbarItem.Activated += delegate {
                    ShowPage(toolbarItem, true);
                };
            }
            
            var bar = new NSToolbar("toolbar");
            bar.SizeMode = NSToolbarSizeMode.Default;
            bar.AllowsUserCustomization = false;
            bar.Delegate = new ToolbarDelegate(this);
            bar.DisplayMode = NSToolbarDisplayMode.IconAndLabel;
            // Inserting by index keeps the toolbar in the same order as toolbarItems and
            // pageViews.
            for (int i = 0; i < toolbarItems.Length; i++) {
                bar.InsertItem(toolbarItems[i].Identifier, i);
            }
            Window.Toolbar = bar;
            // The first page is shown without animation so the window opens already sized to it.
            ShowPage(toolbarItems[0], false);
		}

        
		/// <summary>
		/// Selects the item, sets the window title to its label, detaches every other page, and
		/// fits the new page to the content width. If its height differs, the window is resized
		/// first and the page faded in afterwards. Example: content height 300 and page height 400
		/// give frameDelta 100; the frame grows by 100 and its Y drops by 100, so the top edge
		/// stays put in the bottom-left-origin window coordinates.
		/// </summary>
		private void ShowPage(NSToolbarItem sender, bool animate)
		{
            var window = Window;
            var toolbar = window.Toolbar;
            var itemIdentifier = sender.Identifier;
            var title = sender.Label;
            toolbar.SelectedItemIdentifier = itemIdentifier;
            window.Title = title;
            // sender must be one of toolbarItems, since its index selects the page view.
            var index = Array.IndexOf(toolbarItems, sender);
            var newView = pageViews[index];
            foreach (var view in pageViews)
            {
                if (view != newView) {
                    view.RemoveFromSuperview();
                }
            }
            var contentView = window.ContentView;
            var frame = newView.Frame;
            frame.X = 0;
            frame.Y = 0;
            frame.Width = contentView.Bounds.Width;
            newView.Frame = frame;
            // When the heights already match, the page is added at once with no resize or fade.
            if (newView.Frame.Height == contentView.Bounds.Height)
            {
                contentView.AddSubview(newView);
                return;
            }
            // A duration of zero makes the initial, non-animated call resize immediately while
            // still going through the same completion path.
            var innerDuration = (animate ? 0.25f : 0f);
            var frameDelta = newView.Frame.Height - contentView.Bounds.Height;
            var newFrame = window.Frame;
            newFrame.Height = newFrame.Height + frameDelta;
            newFrame.Y = newFrame.Y - frameDelta;
            NSAnimationContext.RunAnimation (delegate(NSAnimationContext obj)
            {
                obj.Duration = innerDuration;
                ((NSWindow)window.Animator).SetFrame(newFrame, true);
            }, delegate
            {
                newView.AlphaValue = 0.0f;
                contentView.AddSubview(newView);
                ((NSView)newView.Animator).AlphaValue = 1.0f;
            });
		}
		
		/// <summary>
		/// on language add
		/// </summary>
		public void OnLanguageAdded(LanguagesWindowController controller, string language)
		{
            var list = new List<string>(Preferences.GetLanguages());
            list.Insert(0, language);
            Preferences.SetLanguages(list.ToArray());
            LanguagesTableView.BeginUpdates();
            LanguagesTableView.InsertRows(NSIndexSet.FromIndex(0), NSTableViewAnimation.Fade);
            for (int i = 0; i < list.Count; i++) {
                LanguagesTableView.ReloadData(new NSIndexSet(i), new NSIndexSet(0));
            }
            LanguagesTableView.EndUpdates();
            UpdateSubtitleFilenames();
		}
		
		public void OnLanguagesWindowClosed(LanguagesWindowController controller)
		{
            // Clearing the field allows the add segment to open a new sheet.
            languagesWindow = null;
		}
		
		/// <summary>
		/// With a stored account, the fields are filled and the button offers Sign Out. Otherwise
		/// the button stays disabled until both fields have text, and the signed-in label is
		/// hidden. Each click re-checks the stored account to choose between signing in and signing
		/// out.
		/// </summary>
		private void SetUpOpenSubtitles()
		{
            string username;
            string password;
            if (preferences.TryGetAccount(out username, out password))
            {
                OpenSubtitlesUsername.StringValue = username;
                OpenSubtitlesPassword.StringValue = password;
                OpenSubtitlesSignIn.Title = Localizer.Localize("Sign Out");
            }
            else
            {
                OpenSubtitlesSignIn.Enabled = false;
                OpenSubtitlesSignedInLabel.AlphaValue = 0.0f;
            }
            
            // Editing either field re-evaluates whether the button is enabled.
            OpenSubtitlesUsername.Changed += delegate
            {
                UpdateSignInButton();
            };
            
            OpenSubtitlesPassword.Changed += delegate
            {
                UpdateSignInButton();
            };
            
            // Called after the title may have changed to Sign Out, so a longer localized title
            // still fits.
            ResizeSignInButton();
            OpenSubtitlesSignIn.Activated += delegate
            {
                if (preferences.TryGetAccount(out username, out password))
                {
                    SignOut();
                }
                else
                {
                    SignIn();
                }
            };
		}
		
		
		/// <summary>
		/// Grows the button leftward to fit its title with 10 points of padding, keeping the right
		/// edge fixed. Example: a title width of 90 and bounds of 80 give an available width of 70
		/// and an overflow of 20, so the width grows by 20 and X moves left by 20. The button is
		/// never shrunk.
		/// </summary>
		private void ResizeSignInButton()
		{
            var titleWidth = OpenSubtitlesSignIn.Cell.CellSize.Width;
            var availableWidth = OpenSubtitlesSignIn.Bounds.Width - 10f;
            var overflow = titleWidth - availableWidth;
            if (overflow > 0f)
            {
                var frame = OpenSubtitlesSignIn.Frame;
                frame.Width = frame.Width + overflow;
                frame.X = frame.X - overflow;
                OpenSubtitlesSignIn.Frame = frame;
            }
		}
		
		/// <summary>
		/// Enabled only when both username and password are non-empty.
		/// </summary>
		private void UpdateSignInButton()
		{
            var username = OpenSubtitlesUsername.StringValue;
            var password = OpenSubtitlesPassword.StringValue;
            OpenSubtitlesSignIn.Enabled = (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password));
		}
		
		private void SignOut()
		{
            OpenSubtitlesUsername.StringValue = string.Empty;
            OpenSubtitlesPassword.StringValue = string.Empty;
            ((NSView)OpenSubtitlesSignedInLabel.Animator).AlphaValue = 0.0f;
            OpenSubtitlesSignIn.Enabled = false;
            OpenSubtitlesSignIn.Title = Localizer.Localize("Sign In");
            // Passing null for both values clears the stored credentials, so TryGetAccount then
            // reports no sign-in.
            preferences.SetAccount(null, null);
            // Resized again because the title has changed back to Sign In.
            ResizeSignInButton();
		}
		
		/// <summary>
		/// Segment 0 adds folders through an open panel, and segment 1 removes the selected folder.
		/// </summary>
		private void SetUpFolders()
		{
            FoldersTableView.Source = new FoldersTableSource(this);
            FoldersSegmentedControl.Activated += delegate {
                var selectedSegment = FoldersSegmentedControl.SelectedSegment;
                switch (selectedSegment)
                {
                    case 0:
                        var openPanel = NSOpenPanel.OpenPanel;
                        // Several directories, but no files, can be picked at once.
                        openPanel.AllowsMultipleSelection = true;
                        openPanel.CanChooseFiles=false;
                        openPanel.CanChooseDirectories=true;
                        openPanel.BeginSheet(Window, delegate(nint result)
                        {
                            if (result == (int)NSModalResponse.OK) {
                                var folders = new List<string>();
                                var stored = this.preferences.GetWatchedFolders();
                                if (stored != null) {
                                    folders.AddRange(stored);
                                }
                                var added = new List<string>();
                                foreach (var nsurl in openPanel.Urls) {
                                    var path = nsurl.Path;
                                    // Skips paths already stored and duplicates within the same
                                    // selection.
                                    if (!folders.Contains(path) && !added.Contains(path)) {
                                        added.Add(path);
                                        folders.Add(path);
                                    }
                                }
                                // Saves only when something new was picked, keeping the stored
                                // list sorted.
                                if (added.Count > 0) {
                                    folders.Sort();
                                    this.preferences.SetWatchedFolders(folders.ToArray());
                                    this.FoldersTableView.ReloadData();
                                }
                            }
                        });
                        break;
                    case 1:
                        int selectedRow = (int)FoldersTableView.SelectedRow;
                        if (selectedRow >= 0) {
                            string[] watchedFolders = preferences.GetWatchedFolders();
                            // The bounds check runs against the freshly read list, so a stale
                            // selection cannot remove past its end.
                            if (watchedFolders != null && selectedRow < watchedFolders.Length)
                            {
                                List<string> list = new List<string>(watchedFolders);
                                list.RemoveAt(selectedRow);
                                preferences.SetWatchedFolders(list.ToArray());
                                FoldersTableView.RemoveRows(new NSIndexSet(selectedRow), NSTableViewAnimation.SlideUp);
                            }
                        }
                        break;
                }
            };
		}
		
		private void SetUpAdvanced()
		{
            // Grows the checkbox leftward to its title's natural width, keeping the right edge
            // fixed. Unlike ResizeSignInButton, no padding is added.
            var size = DownloadAllLanguagesButton.Cell.CellSize;
            if (size.Width > DownloadAllLanguagesButton.Bounds.Width) {
                nfloat overflow = DownloadAllLanguagesButton.Cell.CellSize.Width - DownloadAllLanguagesButton.Bounds.Width;
                CGRect frame = DownloadAllLanguagesButton.Frame;
                frame.X -= overflow;
                frame.Width += overflow;
                DownloadAllLanguagesButton.Frame = frame;
            }
            
            DownloadAllLanguagesButton.Activated += delegate {
                Preferences.SetDownloadAllLanguages(DownloadAllLanguagesButton.State == NSCellStateValue.On);
            };
            
            // Widens the three labels to their text and pushes the controls to their right by the
            // same amount.
            WidenLabel(SubtitleFilenamesTitleLabel, new NSView[] { SubtitleFilenamesMenu, SubtitleFilenamesHintLabel });
            WidenLabel(SubtitleEncodingLabel, new NSView[] { SubtitleEncodingMenu });
            WidenLabel(HearingImpairedLabel, new NSView[] { HearingImpairedMenu });
            // The leading Keep original item keeps the default tag of 0. Each encoding item's tag
            // holds its enum value, so the selection is stored and restored by tag.
            SubtitleEncodingMenu.AddItem(Localizer.Localize("Keep original"));
            foreach (SubtitleEncoding encoding in EncodingSupport.AllEncodings()) {
                SubtitleEncodingMenu.AddItem(EncodingNames.GetDisplayName(encoding));
                NSMenuItem item = SubtitleEncodingMenu.ItemAtIndex(SubtitleEncodingMenu.ItemCount - 1);
                item.Tag = (int)encoding;
            }
            
            if (Preferences != null) {
                SubtitleEncodingMenu.SelectItemWithTag((int)Preferences.GetSubtitleEncoding());
                // The hearing-impaired menu index is the enum value, so an out-of-range stored
                // value leaves the selection unchanged.
                int index = (int)Preferences.GetHearingImpaired();
                if (index >= 0 && index < HearingImpairedMenu.ItemCount) {
                    HearingImpairedMenu.SelectItem(HearingImpairedMenu.Items()[index]);
                }
            }
            
            SubtitleEncodingMenu.Activated += delegate {
                NSMenuItem selectedItem = SubtitleEncodingMenu.SelectedItem;
                if (selectedItem != null && Preferences != null) {
                    Preferences.SetSubtitleEncoding((SubtitleEncoding)selectedItem.Tag);
                }
            };
            
            HearingImpairedMenu.Activated += delegate {
                // Maps the selected index back to the enum; invalid values, including -1 for no
                // selection, are not stored.
                HearingImpairedPreference preference = (HearingImpairedPreference)HearingImpairedMenu.IndexOfSelectedItem;
                if (HearingImpairedPreferenceExtensions.IsValid(preference) && Preferences != null) {
                    Preferences.SetHearingImpaired(preference);
                }
            };
            
            // Runs after the menus are populated so the filename style selection and the dependent
            // download-all checkbox reflect the stored preferences.
            UpdateSubtitleFilenames();
            UpdateDownloadAllLanguages();
		}
		
		/// <summary>
		/// Widens the label to its natural text width, rounded up, and moves each sibling right by
		/// the same amount so nothing overlaps. Example: a 100-point label needing 112.4 points
		/// gains 13 points, and each sibling shifts 13 points right. Labels that already fit are
		/// left untouched.
		/// </summary>
		private static void WidenLabel(NSTextField textField, params NSView[] rightSiblingViews)
		{
            var size = textField.Cell.CellSize;
            if (size.Width > textField.Frame.Width) {
                var overflow = (nfloat)Math.Ceiling(textField.Cell.CellSize.Width - textField.Frame.Width);
                var frame = textField.Frame;
                frame.Width += overflow;
                textField.Frame = frame;
                if (rightSiblingViews != null) {
                    foreach (var view in rightSiblingViews) {
                        var siblingFrame = view.Frame;
                        siblingFrame.X += overflow;
                        view.Frame = siblingFrame;
                    }
                }
            }
		}
		
		/// <summary>
		/// on subtitle filename option selected
		/// </summary>
		[Action("SubtitleFilenamesMenuChanged:")]
		private void SubtitleFilenamesMenuChanged(NSObject sender)
		{
            // Menu index 0 maps to Never, 1 to Daily and 2 to Weekly; any other index falls back
            // to Never.
            var style = FilenameStyle.Never;
            switch (SubtitleFilenamesMenu.IndexOfSelectedItem) {
                case 0:
                    break;
                case 1:
                    style = FilenameStyle.Daily;
                    break;
                case 2:
                    style = FilenameStyle.Weekly;
                    break;
                default:
                    break;
            }
            
            if (Preferences != null) {
                Preferences.SetFilenameStyle(style);
            }
            
            UpdateFilenameHint();
            // Called because the download-all option depends on the chosen filename style.
            UpdateDownloadAllLanguages();
		}
		
		private void UpdateSubtitleFilenames()
		{
            // May be called from the Preferences setter before the nib is loaded, when outlets are
            // still null.
            if (preferences == null || SubtitleFilenamesMenu == null) {
                return;
            }
            // Uses the stored style's numeric value directly as the menu index, and ignores values
            // outside the menu's range.
            int index = (int)preferences.GetFilenameStyle();
            if (index >= 0 && index < SubtitleFilenamesMenu.ItemCount) {
                SubtitleFilenamesMenu.SelectItem(index);
            }
            UpdateFilenameHint();
            UpdateDownloadAllLanguages();
		}
		
		/// <summary>
		/// Shows an example rename for the first language, falling back to "en" when no languages
		/// are stored. For example, with tag T the label reads video.mp4 → video.T.srt, and an
		/// empty tag gives video.srt.
		/// </summary>
		private void UpdateFilenameHint()
		{
            if (Preferences == null || SubtitleFilenamesHintLabel == null) {
                return;
            }
            
            var language = "en";
            var languages = Preferences.GetLanguages();
            if (languages != null && languages.Length > 0) {
                language = languages[0];
            }
            
            var languageTag = SubtitleManager.FormatLanguage(language, Preferences.GetFilenameStyle());
            var text = Path.GetFileNameWithoutExtension("video.mp4");
            if (!string.IsNullOrEmpty(languageTag)) {
                text = text + "." + languageTag;
            }
            text += ".srt";
            SubtitleFilenamesHintLabel.StringValue = string.Format("{0} → {1}", new object[] { "video.mp4", text });
		}
		
		private void UpdateDownloadAllLanguages()
		{
            if (Preferences == null || SubtitleFilenamesMenu == null || DownloadAllLanguagesButton == null) {
                return;
            }
            // Index 0 (Never) or no selection disables the checkbox and shows it unchecked without
            // writing the preference. When another style is chosen later, the stored value is
            // shown again.
            if (SubtitleFilenamesMenu.IndexOfSelectedItem <= 0) {
                var toolTip = Localizer.Localize("Select another subtitle filename option to enable multiple downloads");
                DownloadAllLanguagesButton.ToolTip = toolTip;
                DownloadAllLanguagesButton.State = NSCellStateValue.Off;
                DownloadAllLanguagesButton.Enabled = false;
            }
            else
            {
                DownloadAllLanguagesButton.ToolTip = string.Empty;
                DownloadAllLanguagesButton.Enabled = true;
                DownloadAllLanguagesButton.State = (Preferences.GetDownloadAllLanguages() ? NSCellStateValue.On : NSCellStateValue.Off);
            }
		}
	}
}
