// Stand-in for Foundation.NSObject of Xamarin.Mac: a managed object with a handle from the
// ObjCRuntime.Runtime registry. Other files add members to this partial class.
using System;
using System.Linq;
using System.Reflection;
using ObjCRuntime;

namespace Foundation
{
	[Register ("NSObject", true)]
	public partial class NSObject : INativeObject, IDisposable, IEquatable<NSObject>
	{
		IntPtr handle;

		public NSObject ()
		{
			handle = Runtime.NewHandle ();
			Runtime.Bind (handle, this);
		}

		/// <summary>The "alloc" step of the generated bindings; init follows through InitializeHandle.</summary>
		protected NSObject (NSObjectFlag flag) : this ()
		{
		}

		public NSObject (IntPtr handle)
		{
			this.handle = handle;
			Runtime.Bind (handle, this);
		}

		protected NSObject (IntPtr handle, bool alloced) : this (handle)
		{
		}

		/// <summary>Objects made by the view loader; subclasses decode their own state from the coder.</summary>
		[Export ("initWithCoder:")]
		public NSObject (NSCoder coder) : this ()
		{
		}

		public virtual IntPtr Handle {
			get { return handle; }
			set {
				if (handle == value)
					return;
				Runtime.Unbind (handle);
				handle = value;
				Runtime.Bind (handle, this);
			}
		}

		public IntPtr SuperHandle => handle;

		public virtual IntPtr ClassHandle => Class.GetHandle (GetType ());

		protected internal bool IsDirectBinding { get; set; } = true;

		protected void InitializeHandle (IntPtr newHandle)
		{
			InitializeHandle (newHandle, "init");
		}

		protected void InitializeHandle (IntPtr newHandle, string initSelector)
		{
			if (newHandle == IntPtr.Zero)
				throw new Exception ("Could not initialize an instance of the type '" + GetType ().FullName + "': the native '" + initSelector + "' method returned nil.");
			Handle = newHandle;
		}

		protected void MarkDirty ()
		{
		}

		public static bool IsNewRefcountEnabled ()
		{
			return true;
		}

		public virtual void AwakeFromNib ()
		{
		}

		/// <summary>True when the receiver's type (or, for a class handle, the class) exports the selector.</summary>
		public virtual bool RespondsToSelector (Selector sel)
		{
			if (sel == null)
				return false;
			var className = Class.LookupName (Handle);
			var type = className != null ? Runtime.TypeForName (className) : GetType ();
			return type != null && Exports (type, sel.Name, className != null);
		}

		internal static bool Exports (Type type, string selector, bool staticMembers)
		{
			var flags = BindingFlags.Public | BindingFlags.NonPublic | (staticMembers ? BindingFlags.Static : BindingFlags.Instance) | BindingFlags.FlattenHierarchy;
			foreach (var m in type.GetMethods (flags))
				if (m.GetCustomAttributes<ExportAttribute> (true).Any (e => e.Selector == selector))
					return true;
			foreach (var p in type.GetProperties (flags)) {
				if (p.GetCustomAttributes<ExportAttribute> (true).Any (e => e.Selector == selector))
					return true;
				foreach (var acc in new [] { p.GetMethod, p.SetMethod })
					if (acc != null && acc.GetCustomAttributes<ExportAttribute> (true).Any (e => e.Selector == selector))
						return true;
			}
			return false;
		}

		public void InvokeOnMainThread (Action action)
		{
			MainLoop.Invoke (action);
		}

		public void BeginInvokeOnMainThread (Action action)
		{
			MainLoop.Post (action);
		}

		public bool IsEqual (NSObject other)
		{
			return Equals (other);
		}

		public virtual bool Equals (NSObject other)
		{
			return ReferenceEquals (this, other);
		}

		public override bool Equals (object obj)
		{
			return obj is NSObject o && Equals (o);
		}

		public override int GetHashCode ()
		{
			return handle.GetHashCode ();
		}

		public virtual string Description => GetType ().Name;

		public override string ToString ()
		{
			return Description;
		}

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing)
		{
		}
	}
}
