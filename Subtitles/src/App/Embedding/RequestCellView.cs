/*
 * Displays one SourceFile as a table cell: its file name on the left and, in a right-hand column
 * one row-height wide, either a spinner or a button, chosen by the request's state. Setting
 * Request subscribes to the request's Changed event, so UpdateView runs again on every change.
 * Clicking the button opens a transient popover whose content depends on the state. The cell acts
 * as listener for each controller it puts in that popover and forwards ignore, retry and download
 * choices to its IRequestCellListener. The popover and resultsController fields are shared with a
 * nested delegate that clears them when the popover closes.
 */
using System;
using System.Diagnostics;

using Foundation;
using AppKit;
using CoreGraphics;
using Subtitles;
using Subtitles2;

namespace App.Embedding
{
	[Register("RequestView")]
	public class RequestCellView : NSTableCellView, ISubtitleFailedListener, ISubtitleDoneListener, ISubtitleResultsListener {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IRequestCellListener listener;

		private SourceFile request;
		private NSPopover popover;
		private SubtitleResultsViewController resultsController;
		private ProgressIndicatorView progressView;
		private NSButton button;

		public RequestCellView (IntPtr handle) : base (handle) {
			Init ();
		}

		[Export ("initWithCoder:")]
		public RequestCellView (NSCoder coder) : base (coder) {
			Init ();
		}

		public IRequestCellListener Listener { get => listener; set => listener = value; }

		/// <summary>
		/// Runs from both constructors. It creates the spinner and button once but does not add
		/// them as subviews; UpdateView adds and removes them as the state requires.
		/// </summary>
		void Init () {
			// Use the labels subview created in storyboard, instead of creating a new one as in the default implementation
			if (TextField == null) {
				TextField = (NSTextField) Subviews [0];
			}
			var textFrame = TextField.Frame;
			textFrame.X = 5;
			// The label width leaves out the right column, a 5-point right gap and the 5-point
			// left offset. For example, a 300-point cell with a 30-point row height gives 300 - 30
			// - 5 - 5 = 260.
			textFrame.Width = Bounds.Width - MainWindow.DefaultRowHeight - 5 - textFrame.X;
			textFrame.Height = Bounds.Height - 10;
			textFrame.Y = 5;
			TextField.Frame = textFrame;

			if (progressView == null) {
				progressView = new ProgressIndicatorView();
				progressView.Frame = CreateProgressViewFrame ();
				// MinXMargin keeps the spinner pinned to the right edge when the cell is resized.
				progressView.AutoresizingMask = NSViewResizingMask.MinXMargin;
				progressView.Animates = true;
				progressView.Color = TextField.TextColor;
			}

			if (button == null) {
				button = new NSButton();
				button.Title = string.Empty;
				button.SetButtonType (NSButtonType.MomentaryPushIn);
				button.BezelStyle = NSBezelStyle.Inline;
				button.ShowsBorderOnlyWhileMouseInside = true;
				button.AutoresizingMask = NSViewResizingMask.MinXMargin;
				button.Activated += ButtonClicked;
			}
		}

		CGRect CreateProgressViewFrame () {
			// Centres the 30-point spinner on the middle of the right column: the column's centre
			// is at width - rowHeight/2, and 15 is half the spinner's width.
			return new CGRect(Bounds.Width - (MainWindow.DefaultRowHeight / 2) - 15, 0, 30, 30);
		}

		CGRect CreateButtonFrame () {
			// The button is 14 points narrower than the column and is centred on the column's
			// middle, shifted 1 point to the right.
			float width = MainWindow.DefaultRowHeight - 14;
			return new CGRect(Bounds.Width - (MainWindow.DefaultRowHeight / 2) - (width / 2) + 1, 2, width, 26);
		}

		void AddButton () {
			// The guard avoids re-laying out and re-adding a button that is already shown.
			if (button.Superview == null) {
				button.Frame = CreateButtonFrame ();
				AddSubview (button);
			}
		}

		void RemoveButton () {
			button.RemoveFromSuperview();
		}

		public NSButton Button => button;

		/// <summary>
		/// Shows the spinner only in RequestState.On and the button only in RequestState.Auto or
		/// RequestState.Forced; RequestState.Off shows neither.
		/// </summary>
		void UpdateView () {
			// A cell without a request is treated as Off, so it shows neither the spinner nor the
			// button.
			switch (request?.State () ?? RequestState.Off) {
				case RequestState.Off:
					progressView.RemoveFromSuperview();
					RemoveButton ();
					break;
				case RequestState.On:
					if (progressView.Superview == null) {
						progressView.Frame = CreateProgressViewFrame ();
						AddSubview(progressView);
						progressView.Hidden = false;
					}
					progressView.Animates = true;
					RemoveButton ();
					break;
				case RequestState.Forced:
					progressView.RemoveFromSuperview();
					button.Image = IconFactory.CreateLargeAlertIcon(MainWindow.LightTextColor);
					AddButton ();
					// A non-null resultsController means the results list is showing in the
					// popover, so that popover is closed when the request moves to Forced.
					if (resultsController != null) {
						HidePopover ();						
					}
					break;
				case RequestState.Auto:
					progressView.RemoveFromSuperview();
					button.Image = IconFactory.CreateLargeCheckIcon (MainWindow.LightTextColor);
					AddButton ();
					break;
			}
			// Lets an open results list reflect the new download state.
			if (resultsController != null) {
				resultsController.UpdateDownloadState ();
			}
		}

		void OnRequestChanged (object sender, EventArgs e) {
			UpdateView();
		}

		void ShowPopover () {
			// Only one popover exists at a time. Off and On are excluded because they show no
			// button to anchor it to.
			if (popover == null && request != null && request.State () != RequestState.Off && request.State () != RequestState.On) {
				popover = new NSPopover();
				popover.Delegate = new PopoverCloseDelegate(this);
				popover.Behavior = NSPopoverBehavior.Transient;
				RequestState state = request.State ();
				switch (state) {
					case RequestState.Auto: {
						popover.ContentViewController = CreateActionsController();
						break;
					}
					case RequestState.Forced: {
						var messagesController = new SubtitleFailedViewController();
						messagesController.Request = request;
						messagesController.Listener = this;
						popover.ContentViewController = messagesController;
						break;
					}
				}
				// If the state matched neither case, no content was set, so the unused popover is
				// dropped.
				if (popover.ContentViewController == null) {
					popover = null;
					return;
				}
				// Anchors the popover to the button's frame in this view's coordinates, opening
				// toward the right edge.
				popover.Show(button.Frame, this, NSRectEdge.MaxXEdge);
			}
		}

		/// <summary>
		/// Holds the cell weakly so the popover's delegate does not keep it alive. On close, it
		/// clears popover and resultsController so the next click builds a fresh popover, and it
		/// resets the button's state.
		/// </summary>
		private class PopoverCloseDelegate : NSPopoverDelegate
		{
			private readonly WeakReference<RequestCellView> owner;
			public PopoverCloseDelegate ( RequestCellView view ) {
				owner = new WeakReference<RequestCellView>(view);
			}

			public override void DidClose ( NSNotification notification ) {
				RequestCellView view;
				if ( owner.TryGetTarget ( out view ) ) {
					view.popover = null;
					view.resultsController = null;
					view.button.State = NSCellStateValue.Off;
				}
			}
		}

		void HidePopover () {
			if (popover != null) {
				popover.Close ();
				popover = null;
			}
		}

		SubtitleDoneViewController CreateActionsController () {
			var controller = new SubtitleDoneViewController ();
			controller.Listener = this;
			controller.Request = request;
			return controller;
		}

		/// <summary>
		/// Cross-fades the popover content: it fades out the current view, then sets the new view's
		/// alpha to 0, swaps it in on a zero-delay timer and fades it in. The null check covers a
		/// popover that closed during the fade.
		/// </summary>
		void HideAndShowOtherViewController (NSViewController newController) {
			var animatingImageView = popover.ContentViewController.View;
			NSAnimationContext.RunAnimation(delegate(NSAnimationContext context)
			{
				animatingImageView.Animator.AlphaValue = 0f;
			}, delegate
			{
				// Running this right after leads to occasional exceptions, as if the view is still hidden while following statement executes. 
				// So waiting for a timer to run instead, which seems to work
				newController.View.AlphaValue = 0f;
				NSTimer.CreateScheduledTimer(TimeSpan.FromSeconds(0), delegate
				{
					if (popover != null)
					{
						popover.ContentViewController = newController;
						newController.View.Animator.AlphaValue = 1f;
					}
				});
			});
		}

		/// <summary>
		/// The old request is unsubscribed before the new one is subscribed, so a reused cell no
		/// longer reacts to the previous file's changes.
		/// </summary>
		public SourceFile Request { get => request; set {
				if (request != null) {
					request.Changed -= OnRequestChanged;
				}
				request = value;
				if (request != null) {
					request.Changed += OnRequestChanged;
					TextField.StringValue = value.FileName ();
				}
				else {
					TextField.StringValue = string.Empty;
				}
				UpdateView ();
			} }

		#region ISubtitleFailedListener implementation
		/// <summary>
		/// Notifies the listener first, then closes the popover.
		/// </summary>
		public void OnIgnore(SubtitleFailedViewController controller) {
			if (Listener != null) {
				Listener.Ignore (this);
			}
			HidePopover ();
		}

		public void OnRetry(SubtitleFailedViewController controller) {
			if (Listener != null) {
				Listener.Retry (this);
			}
			HidePopover ();
		}
		#endregion

		#region ISubtitleDoneListener implementation

		/// <summary>
		/// resultsController is recorded so that UpdateView can refresh the list and close it when
		/// the state becomes Forced.
		/// </summary>
		public void OnShowResults (SubtitleDoneViewController controller) {
			var loadSubtitlesController = new SubtitleResultsViewController ();
			loadSubtitlesController.Listener = this;
			loadSubtitlesController.Request = Request;
			HideAndShowOtherViewController(loadSubtitlesController);
			resultsController = loadSubtitlesController;
		}
		#endregion

		#region ISubtitleResultsListener implementation

		public void OnResultsDone(SubtitleResultsViewController controller) {
			// Cleared before the swap, so later state changes do not refresh a list that is being
			// replaced.
			resultsController = null;
			HideAndShowOtherViewController(CreateActionsController());
		}

		/// <summary>
		/// Forwards the chosen subtitle; the popover stays open.
		/// </summary>
		public void OnDownloadResult(SubtitleResultsViewController controller, SubtitleModel info) {
			if (Listener != null) {
				Listener.DownloadSubtitle (this, info);
			}
		}
		#endregion

		void ButtonClicked (object sender, EventArgs e) {
			ShowPopover();
		}
	}
}
