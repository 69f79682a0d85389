/*
 * Shows hover hints for up to three buttons in two labels, and adds a helper that widens a control
 * to fit its content while shifting nearby views. UpdateTrackingAreas builds one tracking area per
 * assigned button and stores that button in the area's user info under "button". MouseEntered and
 * MouseExited read that entry back to choose which label to change. While the pointer is over the
 * primary button, suppressStatusUpdate makes SetDefaultText only store its text, and leaving the
 * button shows the stored text again. Buttons must be assigned through their setters before the
 * next tracking-area update, or they get no hover behaviour.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Subtitles
{
    [Register("EmbedWindowView")]
    public class EmbedWindowView : NSView
    {
        public EmbedWindowView(IntPtr ptr)
            : base(ptr)
        {
            Initialize();
        }

        /// <summary>
        /// Used when the view is loaded from an archive such as a nib.
        /// </summary>
        [Export("initWithCoder:")]
        public EmbedWindowView(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        void Initialize()
        { }

        NSTextField primaryLabel;
        NSTextField secondaryLabel;
        NSButton primaryButton;
        NSButton secondaryButton;
        NSButton tertiaryButton;

        public NSTextField GetPrimaryLabel()
        {
            return primaryLabel;
        }

        public void SetPrimaryLabel(NSTextField value)
        {
            primaryLabel = value;
        }

        public NSTextField GetSecondaryLabel()
        {
            return secondaryLabel;
        }

        public void SetSecondaryLabel(NSTextField value)
        {
            secondaryLabel = value;
        }

        public NSButton GetPrimaryButton()
        {
            return primaryButton;
        }

        public void SetPrimaryButton(NSButton value)
        {
            primaryButton = value;
        }

        public NSButton GetSecondaryButton()
        {
            return secondaryButton;
        }

        public void SetSecondaryButton(NSButton value)
        {
            secondaryButton = value;
        }

        public NSButton GetTertiaryButton()
        {
            return tertiaryButton;
        }

        public void SetTertiaryButton(NSButton value)
        {
            tertiaryButton = value;
        }

        string defaultText;

        public string GetDefaultText()
        {
            return defaultText;
        }

        public void SetDefaultText(string value)
        {
            defaultText = value;
            // During a primary-button hover, the text is only stored, so the tooltip stays visible
            // until MouseExited shows the stored text again.
            if (GetPrimaryLabel() != null && !suppressStatusUpdate)
            {
                GetPrimaryLabel().StringValue = defaultText ?? string.Empty;
            }
        }

        bool suppressStatusUpdate;

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            // remove existing tracking areas
            foreach (var trackingArea in new List<NSTrackingArea>(TrackingAreas()))
            {
                RemoveTrackingArea(trackingArea);
            }

            // add new tracking areas
            foreach (var ctl in new[] { GetPrimaryButton(), GetSecondaryButton(), GetTertiaryButton() })
            {
                if (ctl == null)
                    continue;
                var dictionary = NSDictionary.FromObjectAndKey(ctl, new NSString("button")); // info
                // The button's frame is in its superview's coordinates, so it is converted into
                // this view's space before it is used as a tracking rectangle; this needs the
                // button to have a superview.
                var r = ctl.Superview.ConvertRectToView(ctl.Frame, this);
                // ActiveAlways delivers enter and exit events even when the window is not key.
                var trackingArea = new NSTrackingArea(r, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, this, dictionary);
                AddTrackingArea(trackingArea);
            }
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            // A missing entry or an object that is not a button gives null, and the hint step is
            // skipped.
            var button = theEvent.TrackingArea.UserInfo["button"] as NSButton;
            if (button != null)
            {
                var tooltip = button.ToolTip ?? string.Empty;
                if (button == GetPrimaryButton())
                {
                    suppressStatusUpdate = true;
                    if (GetPrimaryLabel() != null)
                    {
                        GetPrimaryLabel().StringValue = tooltip;
                    }
                }
                else
                {
                    if (GetSecondaryLabel() != null)
                    {
                        GetSecondaryLabel().StringValue = tooltip;
                    }
                }
            }

            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            var button = theEvent.TrackingArea.UserInfo["button"] as NSButton;
            if (button != null)
            {
                if (button == GetPrimaryButton())
                {
                    // The flag is cleared before SetDefaultText so that the call writes the stored
                    // text into the label.
                    suppressStatusUpdate = false;
                    SetDefaultText(GetDefaultText());
                }
                else
                {
                    if (GetSecondaryLabel() != null)
                    {
                        // A secondary or tertiary button's hint is simply erased, because no
                        // default text is kept for the secondary label.
                        GetSecondaryLabel().StringValue = string.Empty;
                    }
                }
            }

            base.MouseExited(theEvent);
        }
    }

    public static class ControlLayoutExtensions
    {
        public static bool ResizeToFit(this NSControl control,
            params NSView[] siblings /* needs to move horizontally */)
        {
            // Same as the other overload with no options, so siblings are moved but never
            // narrowed.
            return control.ResizeToFit(ResizeToFitOptions.None, siblings);
        }

        public static bool ResizeToFit(this NSControl control,
            ResizeToFitOptions resizingOptions, params NSView[] siblings /* needs to move horizontally */)
        {
            var extraWidthMargin = 3; // NSButton has a 3px extra width margin around
            if (control is NSTextField) extraWidthMargin = 0; // NSTextField no extra margin
            // Example: a button whose cell needs 80 gets a target of 86; if its frame is 70 wide,
            // diff is 16.
            var width = control.Cell.CellSize.Width + (extraWidthMargin * 2);
            if (control.Frame.Width < width)
            {
                var newFrame = control.Frame;
                var diff = width - control.Frame.Width;
                newFrame.Width = width;
                // A flexible left margin means the control is anchored on its right, so it grows
                // leftward by moving X back by diff.
                var rightAligned = (control.AutoresizingMask & NSViewResizingMask.MinXMargin) != 0;
                if (rightAligned)
                {
                    newFrame.X -= diff;
                }
                control.Frame = newFrame;

                if (siblings != null)
                {
                    foreach (var sibling in siblings)
                    {
                        var frame = sibling.Frame;
                        var siblingRightAligned = (sibling.AutoresizingMask & NSViewResizingMask.MinXMargin) != 0;
                        // A right-anchored control shifts only right-anchored siblings on its
                        // left; a left-anchored control pushes siblings on its right further
                        // right. Other siblings keep their position.
                        if (frame.Left < newFrame.Left && rightAligned)
                        {
                            if (siblingRightAligned)
                            {
                                frame.X -= diff;
                            }
                        }
                        else if (frame.Left > newFrame.Left && !rightAligned)
                        {
                            frame.X += diff;
                        }
                        if (resizingOptions.HasFlag(ResizeToFitOptions.Enabled))
                        {
                            // This applies to every sibling in the list; a sibling at X 100 and
                            // width 50 pushed right by 16 becomes X 116 and width 34, so its right
                            // edge stays at 150.
                            frame.Width -= diff;
                        }
                        sibling.Frame = frame;
                    }
                }

                // Returns false, with no view changed, when the control is already at least as
                // wide as its content needs.
                return true;
            }

            return false;
        }
    }
}
