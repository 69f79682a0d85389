using System;
using System.Runtime.InteropServices;
using ObjCRuntime;
using Foundation;
using AppKit;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace App.Embedding
{
	[Register ("ITProgressIndicator", true)]
	public class ProgressIndicatorView : NSView {

		#region Selectors
		static readonly IntPtr selAnimates = Selector.GetHandle ("animates");
		static readonly IntPtr selAnimationDuration = Selector.GetHandle ("animationDuration");
		static readonly IntPtr selColor = Selector.GetHandle ("color");
		static readonly IntPtr selHideWhenStopped = Selector.GetHandle ("hideWhenStopped");
		static readonly IntPtr selInnerMargin = Selector.GetHandle ("innerMargin");
		static readonly IntPtr selIsIndeterminate = Selector.GetHandle ("isIndeterminate");
		static readonly IntPtr selLengthOfLine = Selector.GetHandle ("lengthOfLine");
		static readonly IntPtr selNumberOfLines = Selector.GetHandle ("numberOfLines");
		static readonly IntPtr selProgress = Selector.GetHandle ("progress");
		static readonly IntPtr selSetAnimates_ = Selector.GetHandle ("setAnimates:");
		static readonly IntPtr selSetAnimationDuration_ = Selector.GetHandle ("setAnimationDuration:");
		static readonly IntPtr selSetColor_ = Selector.GetHandle ("setColor:");
		static readonly IntPtr selSetHideWhenStopped_ = Selector.GetHandle ("setHideWhenStopped:");
		static readonly IntPtr selSetIndeterminate_ = Selector.GetHandle ("setIndeterminate:");
		static readonly IntPtr selSetInnerMargin_ = Selector.GetHandle ("setInnerMargin:");
		static readonly IntPtr selSetLengthOfLine_ = Selector.GetHandle ("setLengthOfLine:");
		static readonly IntPtr selSetNumberOfLines_ = Selector.GetHandle ("setNumberOfLines:");
		static readonly IntPtr selSetProgress_ = Selector.GetHandle ("setProgress:");
		static readonly IntPtr selSetSteppedAnimation_ = Selector.GetHandle ("setSteppedAnimation:");
		static readonly IntPtr selSetWidthOfLine_ = Selector.GetHandle ("setWidthOfLine:");
		static readonly IntPtr selSteppedAnimation = Selector.GetHandle ("steppedAnimation");
		static readonly IntPtr selWidthOfLine = Selector.GetHandle ("widthOfLine");
		static readonly IntPtr class_ptr = Class.GetHandle ("ITProgressIndicator");
		#endregion

		object __mt_Color_var;

		#region Constructors

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public ProgressIndicatorView () : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == global::ApiDefinitions.Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (global::ApiDefinitions.Messaging.IntPtr_objc_msgSend (this.Handle, ObjCRuntime.Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (global::ApiDefinitions.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, ObjCRuntime.Selector.GetHandle ("init")), "init");
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("initWithCoder:")]
		public ProgressIndicatorView (NSCoder coder) : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == global::ApiDefinitions.Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (global::ApiDefinitions.Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, ObjCRuntime.Selector.GetHandle ("initWithCoder:"), coder.Handle), "initWithCoder:");
			} else {
				InitializeHandle (global::ApiDefinitions.Messaging.IntPtr_objc_msgSendSuper_IntPtr (this.SuperHandle, ObjCRuntime.Selector.GetHandle ("initWithCoder:"), coder.Handle), "initWithCoder:");
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected ProgressIndicatorView (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == global::ApiDefinitions.Messaging.this_assembly;
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal ProgressIndicatorView (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == global::ApiDefinitions.Messaging.this_assembly;
		}
		#endregion
		public override IntPtr ClassHandle {
			get { return class_ptr; }
		}

		public virtual bool Animates {
			[Export ("animates")]
			[return: MarshalAs (UnmanagedType.I1)]
			get {
				if (IsDirectBinding) {
					return global::ApiDefinitions.Messaging.bool_objc_msgSend (this.Handle, selAnimates);
				} else {
					return global::ApiDefinitions.Messaging.bool_objc_msgSendSuper (this.SuperHandle, selAnimates);
				}
			}

			[Export ("setAnimates:")]
			set {
				if (IsDirectBinding) {
					global::ApiDefinitions.Messaging.void_objc_msgSend_bool (this.Handle, selSetAnimates_, value);
				} else {
					global::ApiDefinitions.Messaging.void_objc_msgSendSuper_bool (this.SuperHandle, selSetAnimates_, value);
				}
			}
		}

		public virtual nfloat AnimationDuration {
			[Export ("animationDuration", ArgumentSemantic.Assign)]
			get {
				if (IsDirectBinding) {
					return global::ApiDefinitions.Messaging.nfloat_objc_msgSend (this.Handle, selAnimationDuration);
				} else {
					return global::ApiDefinitions.Messaging.nfloat_objc_msgSendSuper (this.SuperHandle, selAnimationDuration);
				}
			}

			[Export ("setAnimationDuration:", ArgumentSemantic.Assign)]
			set {
				if (IsDirectBinding) {
					global::ApiDefinitions.Messaging.void_objc_msgSend_nfloat (this.Handle, selSetAnimationDuration_, value);
				} else {
					global::ApiDefinitions.Messaging.void_objc_msgSendSuper_nfloat (this.SuperHandle, selSetAnimationDuration_, value);
				}
			}
		}

		public virtual NSColor Color {
			[Export ("color", ArgumentSemantic.Retain)]
			get {
				NSColor retval;
				if (IsDirectBinding) {
					retval = Runtime.GetNSObject<NSColor> (global::ApiDefinitions.Messaging.IntPtr_objc_msgSend (this.Handle, selColor));
				} else {
					retval =  Runtime.GetNSObject<NSColor> (global::ApiDefinitions.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selColor));
				}
				if (!NSObject.IsNewRefcountEnabled ()) {
					__mt_Color_var = retval;
				}
				return retval;
			}
			[Export ("setColor:", ArgumentSemantic.Retain)]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding) {
					global::ApiDefinitions.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetColor_, value.Handle);
				} else {
					global::ApiDefinitions.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetColor_, value.Handle);
				}
				if (!NSObject.IsNewRefcountEnabled ()) {
					__mt_Color_var = value;
				}
			}
		}

		public virtual bool HideWhenStopped {
			[Export ("hideWhenStopped")]
			[return: MarshalAs (UnmanagedType.I1)]
			get {
				if (IsDirectBinding) {
					return global::ApiDefinitions.Messaging.bool_objc_msgSend (this.Handle, selHideWhenStopped);
				} else {
					return global::ApiDefinitions.Messaging.bool_objc_msgSendSuper (this.SuperHandle, selHideWhenStopped);
				}
			}

			[Export ("setHideWhenStopped:")]
			set {
				if (IsDirectBinding) {
					global::ApiDefinitions.Messaging.void_objc_msgSend_bool (this.Handle, selSetHideWhenStopped_, value);
				} else {
					global::ApiDefinitions.Messaging.void_objc_msgSendSuper_bool (this.SuperHandle, selSetHideWhenStopped_, value);
				}
			}
		}

		public virtual nfloat InnerMargin {
			[Export ("innerMargin", ArgumentSemantic.Assign)]
			get {
				if (IsDirectBinding) {
					return global::ApiDefinitions.Messaging.nfloat_objc_msgSend (this.Handle, selInnerMargin);
				} else {
					return global::ApiDefinitions.Messaging.nfloat_objc_msgSendSuper (this.SuperHandle, selInnerMargin);
				}
			}

			[Export ("setInnerMargin:", ArgumentSemantic.Assign)]
			set {
				if (IsDirectBinding) {
					global::ApiDefinitions.Messaging.void_objc_msgSend_nfloat (this.Handle, selSetInnerMargin_, value);
				} else {
					global::ApiDefinitions.Messaging.void_objc_msgSendSuper_nfloat (this.SuperHandle, selSetInnerMargin_, value);
				}
			}
		}

		public virtual bool IsIndeterminate {
			[Export ("isIndeterminate")]
			[return: MarshalAs (UnmanagedType.I1)]
			get {
				if (IsDirectBinding) {
					return global::ApiDefinitions.Messaging.bool_objc_msgSend (this.Handle, selIsIndeterminate);
				} else {
					return global::ApiDefinitions.Messaging.bool_objc_msgSendSuper (this.SuperHandle, selIsIndeterminate);
				}
			}

			[Export ("setIndeterminate:")]
			set {
				if (IsDirectBinding) {
					global::ApiDefinitions.Messaging.void_objc_msgSend_bool (this.Handle, selSetIndeterminate_, value);
				} else {
					global::ApiDefinitions.Messaging.void_objc_msgSendSuper_bool (this.SuperHandle, selSetIndeterminate_, value);
				}
			}
		}

		public virtual nfloat LengthOfLine {
			[Export ("lengthOfLine", ArgumentSemantic.Assign)]
			get {
				if (IsDirectBinding) {
					return global::ApiDefinitions.Messaging.nfloat_objc_msgSend (this.Handle, selLengthOfLine);
				} else {
					return global::ApiDefinitions.Messaging.nfloat_objc_msgSendSuper (this.SuperHandle, selLengthOfLine);
				}
			}

			[Export ("setLengthOfLine:", ArgumentSemantic.Assign)]
			set {
				if (IsDirectBinding) {
					global::ApiDefinitions.Messaging.void_objc_msgSend_nfloat (this.Handle, selSetLengthOfLine_, value);
				} else {
					global::ApiDefinitions.Messaging.void_objc_msgSendSuper_nfloat (this.SuperHandle, selSetLengthOfLine_, value);
				}
			}
		}

		public virtual nuint NumberOfLines {
			[Export ("numberOfLines", ArgumentSemantic.Assign)]
			get {
				if (IsDirectBinding) {
					return global::ApiDefinitions.Messaging.nuint_objc_msgSend (this.Handle, selNumberOfLines);
				} else {
					return global::ApiDefinitions.Messaging.nuint_objc_msgSendSuper (this.SuperHandle, selNumberOfLines);
				}
			}

			[Export ("setNumberOfLines:", ArgumentSemantic.Assign)]
			set {
				if (IsDirectBinding) {
					global::ApiDefinitions.Messaging.void_objc_msgSend_nuint (this.Handle, selSetNumberOfLines_, value);
				} else {
					global::ApiDefinitions.Messaging.void_objc_msgSendSuper_nuint (this.SuperHandle, selSetNumberOfLines_, value);
				}
			}
		}

		public virtual nfloat Progress {
			[Export ("progress", ArgumentSemantic.Assign)]
			get {
				if (IsDirectBinding) {
					return global::ApiDefinitions.Messaging.nfloat_objc_msgSend (this.Handle, selProgress);
				} else {
					return global::ApiDefinitions.Messaging.nfloat_objc_msgSendSuper (this.SuperHandle, selProgress);
				}
			}

			[Export ("setProgress:", ArgumentSemantic.Assign)]
			set {
				if (IsDirectBinding) {
					global::ApiDefinitions.Messaging.void_objc_msgSend_nfloat (this.Handle, selSetProgress_, value);
				} else {
					global::ApiDefinitions.Messaging.void_objc_msgSendSuper_nfloat (this.SuperHandle, selSetProgress_, value);
				}
			}
		}

		public virtual bool SteppedAnimation {
			[Export ("steppedAnimation")]
			[return: MarshalAs (UnmanagedType.I1)]
			get {
				if (IsDirectBinding) {
					return global::ApiDefinitions.Messaging.bool_objc_msgSend (this.Handle, selSteppedAnimation);
				} else {
					return global::ApiDefinitions.Messaging.bool_objc_msgSendSuper (this.SuperHandle, selSteppedAnimation);
				}
			}

			[Export ("setSteppedAnimation:")]
			set {
				if (IsDirectBinding) {
					global::ApiDefinitions.Messaging.void_objc_msgSend_bool (this.Handle, selSetSteppedAnimation_, value);
				} else {
					global::ApiDefinitions.Messaging.void_objc_msgSendSuper_bool (this.SuperHandle, selSetSteppedAnimation_, value);
				}
			}
		}

		public virtual nfloat WidthOfLine {
			[Export ("widthOfLine", ArgumentSemantic.Assign)]
			get {
				if (IsDirectBinding) {
					return global::ApiDefinitions.Messaging.nfloat_objc_msgSend (this.Handle, selWidthOfLine);
				} else {
					return global::ApiDefinitions.Messaging.nfloat_objc_msgSendSuper (this.SuperHandle, selWidthOfLine);
				}
			}

			[Export ("setWidthOfLine:", ArgumentSemantic.Assign)]
			set {
				if (IsDirectBinding) {
					global::ApiDefinitions.Messaging.void_objc_msgSend_nfloat (this.Handle, selSetWidthOfLine_, value);
				} else {
					global::ApiDefinitions.Messaging.void_objc_msgSendSuper_nfloat (this.SuperHandle, selSetWidthOfLine_, value);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if(Handle == IntPtr.Zero) {
				__mt_Color_var = null;
			}
		}

	}
}
