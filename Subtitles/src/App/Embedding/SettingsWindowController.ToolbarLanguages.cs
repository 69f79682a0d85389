/*
 * Supplies the settings window's toolbar delegate, the data source and delegate for the
 * reorderable language list, and the pasteboard object that carries a language during a drag. The
 * toolbar delegate answers from the owner's toolbarItems, so that array must be filled before the
 * toolbar queries it. The language list reads and writes owner.Preferences directly. A drag starts
 * with GetPasteboardWriterForRow putting the language code on the pasteboard, and ValidateDrop
 * accepts only moves within the same table. AcceptDrop then reorders both the table and the stored
 * list and asks the owner to refresh the filename controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using AppKit;
using Foundation;
using Subtitles;

namespace App.Embedding
{
    /// <summary>
    /// Toolbar, Views
    /// LanguagesTableView
    /// </summary>
	public partial class SettingsWindowController
	{
		/// <summary>
		/// Every identifier query returns the same list, built from owner.toolbarItems in array
		/// order. Allowed, default and selectable items are therefore identical, and each item can
		/// show as the selected page.
		/// </summary>
		private class ToolbarDelegate : NSToolbarDelegate
		{
			
			private readonly SettingsWindowController owner;
			
			public ToolbarDelegate(SettingsWindowController owner) { this.owner = owner; }
			public override string[] AllowedItemIdentifiers (NSToolbar toolbar) {
                return DefaultItemIdentifiers(toolbar);
			}

			public override string[] DefaultItemIdentifiers (NSToolbar toolbar) {
			    var list = new List<string>();
			    foreach (var nstoolbarItem in owner.toolbarItems) {
                    list.Add(nstoolbarItem.Identifier);
                }

			    return list.ToArray();
			}

			public override string[] SelectableItemIdentifiers (NSToolbar toolbar) {
                return DefaultItemIdentifiers(toolbar);
			}

			/// <summary>
			/// Hands back the already-built item whose identifier matches rather than creating one,
			/// so the images and Activated handlers set in SetUpToolbar stay attached. An unknown
			/// identifier yields null.
			/// </summary>
			public override NSToolbarItem WillInsertItem (NSToolbar toolbar, string identifier, bool willBeInserted) {
                foreach (NSToolbarItem nstoolbarItem in this.owner.toolbarItems) {
				    if (nstoolbarItem.Identifier == identifier) {
                        return nstoolbarItem;
                    }
                }
                return null;
			}
		}
	
		/// <summary>
		/// Language
        /// table Model and delegate and datasource: this instance 
		/// </summary>
		private class LanguagesTableSource : NSTableViewSource
		{
			public SettingsWindowController owner;
			public LanguagesTableSource(SettingsWindowController owner) { this.owner = owner; }
			
			/// <summary>
			/// language name
			/// </summary>
			private string GetLanguage(nint row)
			{
				// Assumes Preferences is set and row is within the language list.
				return owner.Preferences.GetLanguages()[(int)row];
			}

            /// <summary>
            /// Reports zero rows while Preferences is unset, so the table can load before
            /// preferences are supplied without GetLanguage ever being reached.
            /// </summary>
            public override nint GetRowCount(NSTableView tableView)
            {
                return owner.Preferences != null ? owner.Preferences.GetLanguages().Length : 0;
            }

            /// <summary>
            /// Fixed height that leaves room for the two-line cell text built in GetViewForItem.
            /// </summary>
            public override nfloat GetRowHeight(NSTableView tableView, nint row)
            {
                return 40;
            }

            public override NSTableRowView GetRowView(NSTableView tableView, nint row)
            {
                return new LanguageRowView();
            }

            /// <summary>
            /// Builds a two-line label: the localized language name in the cell's own font, then
            /// the native name in light gray bold two points smaller, so a 13pt cell font gives an
            /// 11pt second line. When no native name is found, only the localized name is shown and
            /// the primary-language suffix is not added.
            /// </summary>
            public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                var nstableCellView = (NSTableCellView)tableView.MakeView("LanguageCell", this);
                var language = GetLanguage(row);
                var localizedTitleText = FileRevealer.LanguageNameForCode(language);
                var text =
                    FileRevealer.GetNativeName(language);
                if (string.IsNullOrEmpty(text)) {
                    nstableCellView.TextField.StringValue = localizedTitleText;
                    return nstableCellView;
                }

                // Row 0 is the first language in the stored order and is marked as primary. Moves,
                // insertions and removals reload rows so this suffix follows whichever language is
                // first.
                if (row == 0) {
                    text = text + " - " + Localizer.Localize("primary language");
                }

                var nsstringAttributes = new NSStringAttributes();
                nsstringAttributes.Font = nstableCellView.TextField.Font;
                var nsmutableAttributedString = new NSMutableAttributedString(localizedTitleText, nsstringAttributes.Dictionary);
                nsmutableAttributedString.Append(new NSAttributedString("\n"));
                var nsstringAttributes2 = new NSStringAttributes();
                nsstringAttributes2.ForegroundColor = NSColor.LightGray;
                var fontDescriptor = nsstringAttributes.Font.FontDescriptor;
                var nsfontDescriptor = fontDescriptor.FontDescriptorWithSize(fontDescriptor.PointSize - 2);
                var fontDescriptor2 = nsfontDescriptor.FontDescriptorWithSymbolicTraits(NSFontSymbolicTraits.BoldTrait);
                nsstringAttributes2.Font = NSFont.FromDescription(fontDescriptor2, (NSAffineTransform)null);
                var attrString = new NSAttributedString(text, nsstringAttributes2);
                nsmutableAttributedString.Append(attrString);
                nstableCellView.TextField.AttributedStringValue = nsmutableAttributedString;
                return nstableCellView;
            }

            
			/// <summary>
			/// Segment 1 of the control is removal. It is enabled only with a selected row and at
			/// least two languages, so the list cannot be emptied from here.
			/// </summary>
			public override void SelectionDidChange(NSNotification notification)
			{
                var nstableView = (NSTableView)notification.Object;
                this.owner.LanguagesSegmentedControl.SetEnabled(nstableView.SelectedRow != -1L && this.GetRowCount(nstableView) > 1L, 1);
			}

			/// <summary>
			/// The pasteboard carries the language code itself, and AcceptDrop finds the dragged
			/// row again by looking that code up in the stored list.
			/// </summary>
			public override INSPasteboardWriting GetPasteboardWriterForRow(NSTableView tableView, nint row)
            {
                return new LanguagePasteboardWriter(GetLanguage(row));
            }

            /// <summary>
            /// Only drops from this same table, placed between rows, are accepted; drops onto a row
            /// and drags from elsewhere are refused, making the table a reorder-only list.
            /// </summary>
            public override NSDragOperation ValidateDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation) {
                if (info.DraggingSource == tableView && dropOperation == NSTableViewDropOperation.Above)
                {
                    info.AnimatesToDestination = true;
                    return NSDragOperation.Move;
                }
                return NSDragOperation.None;
            }

            /// <summary>
            /// num is the dragged language's current index and row is the gap it was dropped into;
            /// a drop below its own position shifts the target up one, because removing the item
            /// closes a gap first. Example: with [a,b,c], dragging a (0) above row 2 gives row 1
            /// and [b,a,c], while dragging c (2) above row 0 keeps row 0 and gives [c,a,b].
            /// </summary>
            public override bool AcceptDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation) {
                tableView.BeginUpdates();
                var text = info.DraggingPasteboard.GetPropertyListForType(SettingsWindowController.LanguageDragType).ToString(); 
                var list = new List<string>(owner.Preferences.GetLanguages());
                var num = list.IndexOf(text);
                if (row > num) {
                    row--;
                }

                tableView.MoveRow(num, row);
                list.RemoveAt(num);
                list.Insert((int)row, text);
                owner.Preferences.SetLanguages(list.ToArray());
                // Reloads the source index, row 1 and the destination so the primary-language
                // suffix is redrawn; in both traced examples these include the old and new first
                // language.
                if (GetRowCount(tableView) > 1L) {
                    tableView.ReloadData(new NSIndexSet(num), new NSIndexSet(0));
                    tableView.ReloadData(new NSIndexSet(1), new NSIndexSet(0));
                    tableView.ReloadData(new NSIndexSet((int)row), new NSIndexSet(0));
                }

                tableView.EndUpdates();
                // The filename hint shows the first language, so it is refreshed after the order
                // changes.
                owner.UpdateSubtitleFilenames();
                return true;
            }
		}
		
		/// <summary>
		/// Writes a single language code as an NSString under LanguageDragType. The static exports
		/// answer the reading side with that same single type and no special reading options.
		/// </summary>
		[ObjCRuntime.Adopts("NSPasteboardReading")]
		private class LanguagePasteboardWriter : NSPasteboardWriting
		{
			private string language;
			
			public LanguagePasteboardWriter(string language) { this.language = language; }
			
			public override NSObject GetPasteboardPropertyListForType(string type)
			{
                return new NSString(this.language);
			}

            public override string[] GetWritableTypesForPasteboard(NSPasteboard pasteboard)
            {
                return new string[]
                {
                    SettingsWindowController.LanguageDragType
                };
            }

            public override NSPasteboardWritingOptions GetWritingOptionsForType(string type, NSPasteboard pasteboard) {
                return 0L;
            }

			[Export("readableTypesForPasteboard:")]
			public static string[] GetReadableTypes(NSPasteboard pasteboard) { return new string[] { SettingsWindowController.LanguageDragType }; }

			[Export("readingOptionsForType:pasteboard:")]
			public static NSPasteboardReadingOptions GetReadingOptions(string type, NSPasteboard pasteboard) { return 0L; }
		}
	}
}
