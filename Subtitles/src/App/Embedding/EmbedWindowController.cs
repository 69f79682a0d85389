/*
 * Drives a window that embeds a chosen subtitle file into the window's video file. The user picks
 * an srt or ssa file, then presses Embed. OnEmbedSubtitle asks Core for ffmpeg download details,
 * downloads ffmpeg into the user's Caches folder when needed, asks for a save path, then runs a
 * SubtitleEncoder with live progress and finally reveals the output row with play and Finder
 * buttons. The downloader and encoder fields are the shared state: IsWorking is true while either
 * is set, StopWork cancels and clears them, and UpdateControls enables buttons from them. The
 * controller also serves as the encoder's IDataProvider through GetData.
 */
#pragma warning disable 791

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using AppKit;

using CoreGraphics;

using ObjCRuntime;
using Foundation;
using QuickLook;

using Subtitles;
using Subtitles2;

namespace App.Embedding {
	/// <summary>
	/// Window controller bound to the EmbedWindow nib; its outlets are only usable after
	/// AwakeFromNib, so setters and helpers null-check them.
	/// </summary>
	[Register("EmbedWindowController")]
	public class EmbedWindowController : NSWindowController, IDataProvider {
		NSUrl url;
		string progressText;
		string subtitleFilename;
		string outputFilename;
		/// <summary>
		/// Non-null only while an encode is set up or running; part of the IsWorking test.
		/// </summary>
		SubtitleEncoder encoder;
		/// <summary>
		/// Non-null from the start of an embed until it ends, fails or is stopped; part of the
		/// IsWorking test.
		/// </summary>
		FfmpegDownloader downloader;
		SubtitleManager core;

		#region Constructors

		// Called when created from unmanaged code
		public EmbedWindowController (IntPtr handle) : base(handle) {
		}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public EmbedWindowController (NSCoder coder) : base(coder) {
		}
		
		// Call to load from the XIB/NIB file
		public EmbedWindowController () : base("EmbedWindow") {
		}

		/// <summary>
		/// Runs once per process, before the type is first used: sets the ffmpeg install folder to
		/// &lt;user Caches&gt;/&lt;bundle id&gt;/ffmpeg, and leaves it unchanged when no Caches
		/// directory is returned.
		/// </summary>
		static EmbedWindowController () {
			string[] f = NSSearchPath.GetDirectories(NSSearchPathDirectory.CachesDirectory, NSSearchPathDomain.User, true);
			if (f != null && f.Length > 0) {
				FfmpegDownloader.InstallDirectory = Path.Combine(f[0], NSBundle.MainBundle.BundleIdentifier, "ffmpeg");
			}
		}

		
		#endregion


		#region Properties

		public SubtitleManager Core {
			get { return core; }
			set { core = value; }
		}

		public override void AwakeFromNib () {
			base.AwakeFromNib();
			if (Core != null) {
				// The returned task is not awaited here; OnEmbedSubtitle requests the download
				// details again and awaits them.
				Core.GetFfmpegDownloadAsync();
			}
			ControlLayoutExtensions.ResizeToFit(SelectSubtitleButton, ResizeToFitOptions.Enabled, new NSView[] { InputContainer });
			ControlLayoutExtensions.ResizeToFit(EmbedButton, new NSView[0]);
			// Progress and output rows start invisible and are faded in by the embed flow.
			ProgressContainerView.AlphaValue = 0f;
			OutputContainerView.AlphaValue = 0f;
			ActionLabel.StringValue = String.Empty;
			Window.WillClose += OnWindowWillClose;
			Window.WindowShouldClose += OnWindowShouldClose;
			ProgressLabel.StringValue = String.Empty;
			SelectSubtitleButton.Activated += OnSelectSubtitleFile;
			EmbedButton.Activated += OnEmbedSubtitle;
			StopButton.Activated += OnStopButtonClick;
			PlayButton.Image = IconFactory.CreateSmallPlayIcon(IconFactory.DarkGrayColor(), IconFactory.WhiteColor());
			PlayButton.AlternateImage = IconFactory.CreateSmallPlayIcon(IconFactory.MidGrayColor(), IconFactory.LightGrayColor());
			PlayButton.Activated += OnPlayButtonClick;
			ShowInFinderButton.Activated += OnFinderButtonClick;
			EmbedWindowView.SetPrimaryLabel(ProgressLabel);
			EmbedWindowView.SetSecondaryLabel(ActionLabel);
			EmbedWindowView.SetPrimaryButton(StopButton);
			EmbedWindowView.SetSecondaryButton(PlayButton);
			EmbedWindowView.SetTertiaryButton(ShowInFinderButton);
			// Reassigning both properties reruns their setters now that the window and outlets
			// exist, because values set before loading skipped the UI updates.
			Url = Url;
			SubtitleFilename = SubtitleFilename;
		}

		public new EmbedWindow Window {
			get {
				return (base.Window as EmbedWindow);
			}
		}
		
		/// <summary>
		/// Setting a URL titles the window with its path and loads a Quick Look icon; null clears
		/// the title. Before the window loads only the field is stored.
		/// </summary>
		public NSUrl Url {
			get { return url; }
			set {
				url = value;
				if (IsWindowLoaded) {
					Window.RepresentedUrl = url;
					if (url != null) {
						Window.SetTitleWithRepresentedFilename(url.Path);
						UpdateWindowThumbnail();
					} else {
						Window.SetTitleWithRepresentedFilename(String.Empty);
					}
				}
			}
		}
		
		/// <summary>
		/// A null value leaves the label text unchanged but still refreshes the button states.
		/// </summary>
		public string SubtitleFilename {
			get { return subtitleFilename; }
			set {
				subtitleFilename = value;
				if (SubtitlesLabel != null && subtitleFilename != null) {
					SubtitlesLabel.StringValue = Path.GetFileName(subtitleFilename) ?? string.Empty;
				}
				UpdateControls();
			}
		}
		
		public string OutputFilename {
			get { return outputFilename; }
		}

		/// <summary>
		/// Derived purely from the two work fields, so any code that nulls them makes the window
		/// idle again.
		/// </summary>
		public bool IsWorking {
			get {
				return (downloader != null) || (encoder != null);
			}
		}
		
		/// <summary>
		/// The text is shown through EmbedWindowView.SetDefaultText rather than written to a label
		/// directly.
		/// </summary>
		string ProgressText {
			get { return progressText; }
			set {
				progressText = value;
				EmbedWindowView.SetDefaultText(value);
			}
		}
		#endregion
		
		#region •
		
		/// <summary>
		/// Cancels or stops each active worker and nulls it. It does not refresh the buttons;
		/// callers run UpdateControls when they need that.
		/// </summary>
		void StopWork () {
			if (null != downloader) {
				downloader.Cancel();
				downloader = null;
			}
			if (encoder != null) {
				encoder.Stop();
				encoder = null;
			}
		}
		
		/// <summary>
		/// Requests a 32×32-point thumbnail at the screen's backing scale (on a 2.0 screen that is
		/// 64×64 pixels). A null thumbnail leaves the current document icon in place.
		/// </summary>
		async void UpdateWindowThumbnail ()
		{
			CGSize iconSize = new CGSize(32, 32);
			float scale = (float) Window.Screen.BackingScaleFactor;
			CGImage icon = await GetDocumentIcon(url, iconSize, scale);
			if (icon != null) {
				Window.StandardWindowButton(NSWindowButton.DocumentIconButton).Image = new NSImage(icon, iconSize);
			}
		}
		
		void UpdateControls ()
		{
			if (EmbedButton != null) {
				// Embed needs a chosen subtitle file and no work in progress.
				EmbedButton.Enabled = !String.IsNullOrEmpty(subtitleFilename) && !IsWorking;
			}
			if (SelectSubtitleButton != null) {
				SelectSubtitleButton.Enabled = !IsWorking;
			}
			if (BurnSubtitleButton != null) {
				BurnSubtitleButton.Enabled = !IsWorking;
			}
		}
		
		static Task<CGImage> GetDocumentIcon (NSUrl path, CGSize size, float scale)
		{
			// Quick Look thumbnail creation runs on the thread pool so the UI thread is not
			// blocked.
			return Task.Run(() => QLThumbnailImage.Create(path, size, scale, true));
		}
		
		/// <summary>
		/// Shows a sheet limited to single srt or ssa files, opening in the video's folder when a
		/// video is set; OK stores the path through SubtitleFilename, which also updates the label
		/// and buttons.
		/// </summary>
		void OnSelectSubtitleFile (object sender, EventArgs e) {
			NSOpenPanel openPanel = NSOpenPanel.OpenPanel;
			openPanel.FloatingPanel = true;
			openPanel.CanChooseDirectories = false;
			openPanel.CanChooseFiles = true;
			openPanel.AllowsMultipleSelection = false;
			openPanel.AllowsOtherFileTypes = false;
			openPanel.AllowedFileTypes = new string[] { "srt", "ssa" };
			if (Url != null) {
				openPanel.DirectoryUrl = NSUrl.FromFilename(Path.GetDirectoryName(Url.Path));
			}
			openPanel.BeginSheet(Window, (result) => {
				if (result == (int)NSModalResponse.OK && !String.IsNullOrEmpty(openPanel.Url.Path)) {
					SubtitleFilename = openPanel.Url.Path;
				}
			});
		}
		


		/// <summary>
		/// The main flow: clear old work, fetch ffmpeg details, check that ffmpeg is configured or
		/// installed, choose an output path, download ffmpeg if it is not installed, then encode.
		/// Each failure shows an alert and returns early.
		/// </summary>
		async void OnEmbedSubtitle (object sender, EventArgs e) {
			StopWork();
			((NSView) OutputContainerView.Animator).AlphaValue = 0;

			// If Core returns null, both downloader arguments are null.
			Tuple<String, String> ffmpegDownload = await Core.GetFfmpegDownloadAsync();
			downloader = new FfmpegDownloader( ffmpegDownload?.Item1, ffmpegDownload?.Item2);

			// Stops only when ffmpeg is neither configured nor installed; either one is enough to
			// continue.
			if( !downloader.IsConfigured() && !downloader.IsInstalled() ){
				DisplayDownloadErrorMessage();
				return;
			}

			outputFilename = await GetOutputPathForFile();
			// The user cancelled the save panel. The downloader is cleared so IsWorking is false
			// again and the controls stay enabled.
			if (string.IsNullOrEmpty(outputFilename)) {
				downloader = null;
				return;
			}

			// Called after the downloader is set, so the embed, select and burn buttons are
			// disabled while work runs.
			UpdateControls();
			((NSView) ProgressContainerView.Animator).AlphaValue = 1;
			
			if( !downloader.IsInstalled() ){
				string downloadingText = Localizer.Localize( "Downloading files..." );
				string preparingText = Localizer.Localize( "Preparing files..." );
				ProgressText = downloadingText;
				ProgressIndicator.Indeterminate = true;
				ProgressIndicator.StartAnimation(this);
				// A negative progress value means the size is unknown, so the bar switches back to
				// indeterminate.
				downloader.AddProgressHandler( (downloadSender, progress) => {
					double percent = progress.Progress();
					if (percent >= 0) {
						ProgressIndicator.Indeterminate = false;
						ProgressIndicator.StopAnimation(this);
						ProgressIndicator.DoubleValue = percent;
					} else {
						ProgressIndicator.Indeterminate = true;
						ProgressIndicator.StartAnimation(this);
					}
					// Remaining seconds are (total − received) / rate; for example, 10,000,000
					// total, 4,000,000 received at 2,000,000 bytes per second gives 3 seconds,
					// which TimeRemainingString formats as a seconds-only phrase.
					ProgressText = string.Concat(
						progress.FormatProgress( downloadingText, preparingText ),
						TimeRemainingString( (progress.TotalBytes() - progress.BytesReceived()) / progress.BytesPerSecond() )
					);
				});
				// DisplayDownloadErrorMessage clears both work fields, so the buttons become
				// enabled again.
				if( !await downloader.DownloadAsync() ){
					DisplayDownloadErrorMessage();
					return;
				}
			}
				
			encoder = await downloader.GetEncoderAsync();
			
			encoder.SetInputPath(url.Path);
			encoder.SetOutputPath(outputFilename);
			// The encoder reads the subtitle contents back through GetData.
			encoder.SetDataProvider(this);
			// When soft subtitles are unsupported, the burn checkbox is forced on; its state is
			// read only after that, so the encode always matches what the checkbox shows.
			if (!encoder.SupportsSoftSubtitles()) {
				BurnSubtitleButton.State = NSCellStateValue.On;
			}
			bool burnSubtitles = BurnSubtitleButton.State == NSCellStateValue.On;

			ProgressIndicator.Indeterminate = true;
			string encodingText = Localizer.Localize("Encoding...");
			ProgressText = encodingText;
			ProgressIndicator.StartAnimation(this);
			
			// The bar leaves indeterminate mode the first time a positive percentage arrives, and
			// stays determinate after that.
			encoder.AddProgressHandler( (encodeSender, progress) => {
				if (progress.PercentComplete() > 0) {
					if (ProgressIndicator.Indeterminate) {
						ProgressIndicator.StopAnimation(this);
						ProgressIndicator.Indeterminate = false;
					}
					ProgressIndicator.DoubleValue = progress.PercentComplete();
				}
				ProgressText = string.Concat(
					progress.Status( encodingText ),
					TimeRemainingString(progress.TimeRemaining())
				);
			});
			// The language is derived from the subtitle file name by Core.
			string language = Core.GetLanguageFromName(subtitleFilename);
			EncodeResult result = await encoder.ConvertVideo( subtitleFilename, burnSubtitles, language );
			
			// Alternate is not treated as an error, but only WasSuccessful shows the output row
			// below.
			if (result != EncodeResult.WasSuccessful && result != EncodeResult.Alternate) {
				DisplayVideoEncodingErrorMessage(result);
			}
			ProgressIndicator.StopAnimation(this);
			// The progress row fades out; the completion block then shows the output row and posts
			// a notification on success.
			NSAnimationContext.RunAnimation(
				context => {
					((NSView) ProgressContainerView.Animator).AlphaValue = 0;
				},
				() => {
					if (result == EncodeResult.WasSuccessful) {
						Core.SetEmbeddedFlag(outputFilename, true);
						ProgressText = null;
						OutputFilenameLabel.StringValue = Path.GetFileName(outputFilename) ?? string.Empty;
						((NSView) OutputContainerView.Animator).AlphaValue = 1;
						Notifications.NotifyEncodingFinished(this);
					}
				});
			// These run right after the animation starts, without waiting for its completion
			// block.
			StopWork();
			UpdateControls();
		}

		void DisplayDownloadErrorMessage()
		{
			DisplayErrorMessage(Localizer.Localize("Could not download required files. Please, try again later."));
		}
		
		void DisplayVideoEncodingErrorMessage( EncodeResult codeResult)
		{
			// Only display a message if we have a description of the problem
			string message = ErrorMessageExtensions.ToMessage(codeResult);
			if (!string.IsNullOrEmpty(message)) {
				DisplayErrorMessage(message);
			}
		}
		
		/// <summary>
		/// Clears the work fields without cancelling them, hides progress, re-enables the buttons,
		/// then shows a critical alert sheet on this window.
		/// </summary>
		void DisplayErrorMessage( string errorMessage)
		{
			downloader = null;
			encoder = null;
			((NSView) ProgressContainerView.Animator).AlphaValue = 0;
			UpdateControls();
			NSAlert alert = new NSAlert();
			alert.AlertStyle = NSAlertStyle.Critical;
			alert.MessageText = Localizer.Localize("Error encoding video");
			alert.InformativeText = errorMessage;
			alert.BeginSheet(this.Window);
		}
		
		/// <summary>
		/// Awaits a save sheet and returns the chosen path, or null when it is cancelled.
		/// </summary>
		async Task<string> GetOutputPathForFile()
		{
			var semaphore = new SemaphoreSlim(1);

			var savePanel = NSSavePanel.SavePanel;
			// ShowsTagField is set only when the panel responds to its selector.
			if (savePanel.RespondsToSelector(new Selector("setShowsTagField:"))) {
				savePanel.ShowsTagField = false;
			}
			// Rejects saving over the source video by returning false with an error in the
			// subtitles domain (code −1), which the panel displays.
			savePanel.ValidateUrl = (NSSavePanel sender, NSUrl path, out NSError error) => {
				error = null;
				if (path != null && Url.IsEqual(path)) {
					NSMutableDictionary errorDictionary = new NSMutableDictionary();
					errorDictionary[NSError.LocalizedDescriptionKey] = (NSString) Localizer.Localize("Cannot overwrite the original video when embedding subtitles");
					error = new NSError((NSString)"SubtitlesErrorDomain", -1, errorDictionary);
					return false;
				}
				return true;
			};
			savePanel.AllowedFileTypes = SubtitleEncoder.OutputFileTypes();
			savePanel.DirectoryUrl = NSUrl.FromFilename(Path.GetDirectoryName(url.Path));
			// The suggested name is built from the video and subtitle paths.
			savePanel.NameFieldStringValue = Core.BuildSubtitleName(url.Path, subtitleFilename) ?? string.Empty;
			savePanel.ExtensionHidden = false;
			
			// The semaphore starts at 1, so this wait takes it at once and leaves the count at 0.
			// The second wait below blocks until the sheet callback releases it, and the Release
			// afterwards restores the count.
			await semaphore.WaitAsync();

			string result = null;
			savePanel.BeginSheet(Window, (x) => {
				try {
					if (x == (int)NSModalResponse.OK) {
						result = savePanel.Url.Path;
					}
				} finally {
					semaphore.Release();
				}
			});

			await semaphore.WaitAsync();
			semaphore.Release();

			return result;
		}
		
		/// <summary>
		/// Examples: 5,400 s uses hours and minutes with an approximation phrase, 90 s uses minutes
		/// only, and 45 s uses seconds without the approximation phrase. Zero or negative values
		/// give an empty string. The result is prefixed with " — " so it can be appended to the
		/// status text.
		/// </summary>
		static string TimeRemainingString (double seconds)
		{
			if (seconds <= 0) {
				return string.Empty;
			}
			string duration;
			try {
				// Used as a probe: if it throws ArgumentException, the catch formats the time with
				// TimeSpan's "g" format instead.
				new Class("NSDateComponentsFormatter");
				var formatter = new NSDateComponentsFormatter();
				formatter.IncludesTimeRemainingPhrase = true;
				if (seconds > 3600) {
					formatter.MaximumUnitCount = 2;
					formatter.AllowedUnits = NSCalendarUnit.Hour | NSCalendarUnit.Minute;
					formatter.IncludesApproximationPhrase = true;
				} else if (seconds > 60) {
					formatter.MaximumUnitCount = 1;
					formatter.AllowedUnits = NSCalendarUnit.Minute;
					formatter.IncludesApproximationPhrase = true;
				} else {
					formatter.MaximumUnitCount = 1;
					formatter.AllowedUnits = NSCalendarUnit.Second;
					formatter.IncludesApproximationPhrase = false;
				}
				formatter.UnitsStyle = NSDateComponentsFormatterUnitsStyle.Short;
				duration = formatter.StringFromTimeInterval(seconds);
			} catch (ArgumentException) {
				string timeremaining = TimeSpan.FromSeconds(seconds).ToString("g");
				duration = string.Format( Localizer.Localize("{0} remaining"), timeremaining);
			}
			return string.Format(" — {0}", duration);
		}
		
		/// <summary>
		/// Stops any running download or encode when the window closes anyway.
		/// </summary>
		void OnWindowWillClose (object sender, EventArgs e) {
			if (IsWorking) {
				StopWork();
			}
		}
		
		/// <summary>
		/// While work runs, the window refuses to close and shows a confirmation sheet; DidAlertEnd
		/// handles the answer.
		/// </summary>
		bool OnWindowShouldClose (NSObject sender)
		{
			if (IsWorking) {
				NSAlert alert = new NSAlert();
				alert.AlertStyle = NSAlertStyle.Warning;
				alert.MessageText = Localizer.Localize("Closing this window will stop encoding the video. Are you sure you want to close it?");
				alert.AddButton(Localizer.Localize("Don't close"));
				alert.AddButton(Localizer.Localize("Close"));
				alert.BeginSheetForResponse(this.Window, DidAlertEnd);
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Looks up the subtitle's encoding name through Core and falls back to Other when it is
		/// missing or cannot be parsed. Read errors and empty files both return null. Otherwise the
		/// bytes are passed to the converter with the detected encoding and
		/// SubtitleEncoding.Invalid.
		/// </summary>
		public byte[] GetData (string file)
		{
			SubtitleEncoding encoding = SubtitleEncoding.Other;
			string encodingName = Core.GetSubtitleEncoding(file);
			SubtitleEncoding detectedEncoding;
			if (!String.IsNullOrEmpty(encodingName) && EncodingLookup.TryParseEncoding(encodingName, out detectedEncoding)) {
				encoding = detectedEncoding;
			}
			byte[] data = null;
			try {
				data = File.ReadAllBytes(file);
			} catch (Exception) {
			}
			if (data != null && data.Length > 0) {
				App.Logging.TextEncodingConverter converter = new App.Logging.TextEncodingConverter();
				return converter.Convert(data, encoding, SubtitleEncoding.Invalid);
			}
			return null;
		}

		/// <summary>
		/// Clears both work fields through StopWork; the buttons are not refreshed here.
		/// </summary>
		void OnStopButtonClick (object sender, EventArgs e) {
			StopWork();
		}


		#pragma warning restore 791
		#endregion

		/// <summary>
		/// Does nothing until an output path has been chosen.
		/// </summary>
		void OnPlayButtonClick (object sender, EventArgs e) {
			if (outputFilename != null) {
				FileRevealer.OpenFile(outputFilename);
			}
		}

		/// <summary>
		/// Does nothing until an output path has been chosen.
		/// </summary>
		void OnFinderButtonClick (object sender, EventArgs e) {
			if (outputFilename != null) {
				FileRevealer.RevealInFinder(outputFilename);
			}
		}

		/// <summary>
		/// The second button is "Close": work is stopped first, so IsWorking is false by the time
		/// the window closes.
		/// </summary>
		void DidAlertEnd (nint returnCode) {
			if (returnCode == (nint)NSAlertButtonReturn.Second) {
				StopWork();
				
				Close();
			}
		}

		#region Outlets

		/// <summary>
		/// Outlets are connected from the nib and are null until it loads.
		/// </summary>
		[Outlet]
		NSTextField ActionLabel { get; set; }

		[Outlet]
		NSButton BurnSubtitleButton { get; set; }

		[Outlet]
		NSButton EmbedButton { get; set; }

		[Outlet]
		EmbedWindowView EmbedWindowView { get; set; }

		[Outlet]
		NSBox InputContainer { get; set; }

		[Outlet]
		NSBox OutputContainerView { get; set; }

		[Outlet]
		NSTextField OutputFilenameLabel { get; set; }

		[Outlet]
		NSButton PlayButton { get; set; }

		[Outlet]
		NSView ProgressContainerView { get; set; }

		[Outlet]
		NSProgressIndicator ProgressIndicator { get; set; }

		[Outlet]
		NSTextField ProgressLabel { get; set; }

		[Outlet]
		NSButton SelectSubtitleButton { get; set; }

		[Outlet]
		NSButton ShowInFinderButton { get; set; }

		[Outlet]
		NSButton StopButton { get; set; }

		[Outlet]
		NSTextField SubtitlesLabel { get; set; }

		[Outlet]
		NSTextField VideoLabel { get; set; }

		/// <summary>
		/// Disposes each outlet that is set and nulls its property.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (BurnSubtitleButton != null) {
				BurnSubtitleButton.Dispose();
				BurnSubtitleButton = null;
			}
			if (EmbedButton != null) {
				EmbedButton.Dispose();
				EmbedButton = null;
			}
			if (EmbedWindowView != null) {
				EmbedWindowView.Dispose();
				EmbedWindowView = null;
			}
			if (OutputFilenameLabel != null) {
				OutputFilenameLabel.Dispose();
				OutputFilenameLabel = null;
			}
			if (PlayButton != null) {
				PlayButton.Dispose();
				PlayButton = null;
			}
			if (ProgressIndicator != null) {
				ProgressIndicator.Dispose();
				ProgressIndicator = null;
			}
			if (ProgressLabel != null) {
				ProgressLabel.Dispose();
				ProgressLabel = null;
			}
			if (ActionLabel != null) {
				ActionLabel.Dispose();
				ActionLabel = null;
			}
			if (SubtitlesLabel != null) {
				SubtitlesLabel.Dispose();
				SubtitlesLabel = null;
			}
			if (SelectSubtitleButton != null) {
				SelectSubtitleButton.Dispose();
				SelectSubtitleButton = null;
			}
			if (ShowInFinderButton != null) {
				ShowInFinderButton.Dispose();
				ShowInFinderButton = null;
			}
			if (OutputContainerView != null) {
				OutputContainerView.Dispose();
				OutputContainerView = null;
			}
			if (StopButton != null) {
				StopButton.Dispose();
				StopButton = null;
			}
			if (ProgressContainerView != null) {
				ProgressContainerView.Dispose();
				ProgressContainerView = null;
			}
			if (VideoLabel != null) {
				VideoLabel.Dispose();
				VideoLabel = null;
			}
			if (InputContainer != null) {
				InputContainer.Dispose();
				InputContainer = null;
			}
		}

		#endregion
	}
}
