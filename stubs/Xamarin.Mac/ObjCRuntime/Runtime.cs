// Stand-in for the Xamarin.Mac object runtime (ObjCRuntime): there is no Objective-C runtime on
// these machines, so every NSObject gets a handle from this registry, and classes and selectors
// are plain numbered names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Foundation;

namespace ObjCRuntime
{
	public interface INativeObject
	{
		IntPtr Handle { get; }
	}

	public static class Runtime
	{
		static readonly object sync = new object ();
		static readonly Dictionary<IntPtr, NSObject> objects = new Dictionary<IntPtr, NSObject> ();
		static long next = 0x10000;

		/// <summary>
		/// Handles come from this counter: they start at 0x10010 and go up in steps of 16. In
		/// Xamarin.Mac, a handle is the address of the native Objective-C object.
		/// </summary>
		internal static IntPtr NewHandle ()
		{
			lock (sync) {
				next += 16;
				return new IntPtr (next);
			}
		}

		internal static void Bind (IntPtr handle, NSObject obj)
		{
			if (handle == IntPtr.Zero)
				return;
			lock (sync)
				objects [handle] = obj;
		}

		internal static void Unbind (IntPtr handle)
		{
			lock (sync)
				objects.Remove (handle);
		}

		internal static NSObject Lookup (IntPtr handle)
		{
			lock (sync)
				return objects.TryGetValue (handle, out var o) ? o : null;
		}

		public static NSObject GetNSObject (IntPtr handle)
		{
			if (handle == IntPtr.Zero)
				return null;
			// A handle with no registered peer gets a plain NSObject here. Xamarin.Mac instead
			// wraps it in the managed type registered for the object's Objective-C class.
			return Lookup (handle) ?? new NSObject (handle);
		}

		public static T GetNSObject<T> (IntPtr handle) where T : NSObject
		{
			if (handle == IntPtr.Zero)
				return null;
			var existing = Lookup (handle);
			if (existing is T t)
				return t;
			// A handle without a managed peer of that type gets one through the type's
			// (IntPtr) constructor, as the real runtime does.
			var ctor = typeof (T).GetConstructor (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new [] { typeof (IntPtr) }, null);
			if (ctor == null)
				return null;
			return (T) ctor.Invoke (new object [] { handle });
		}

		/// <summary>The managed type registered under an Objective-C class name.</summary>
		public static Type TypeForName (string name)
		{
			lock (typesByName) {
				// Assemblies loaded since the last call are read here, not from an AssemblyLoad
				// handler: reading types inside that event can deadlock with another thread's load.
				foreach (var asm in AppDomain.CurrentDomain.GetAssemblies ())
					if (scanned.Add (asm))
						AddTypes (asm);
				return typesByName.TryGetValue (name, out var t) ? t : null;
			}
		}

		static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type> ();
		static readonly HashSet<Assembly> scanned = new HashSet<Assembly> ();

		static void AddTypes (Assembly asm)
		{
			Type[] types;
			try {
				types = asm.GetTypes ();
			} catch (ReflectionTypeLoadException e) {
				types = e.Types.Where (t => t != null).ToArray ();
			}
			foreach (var t in types) {
				var reg = t.GetCustomAttribute<RegisterAttribute> (false);
				if (reg != null && typeof (NSObject).IsAssignableFrom (t)) {
					var name = string.IsNullOrEmpty (reg.Name) ? t.Name : reg.Name;
					// The program's own types win over the stand-in's for the same name.
					if (!typesByName.ContainsKey (name) || t.Assembly != typeof (NSObject).Assembly)
						typesByName [name] = t;
				} else if (typeof (NSObject).IsAssignableFrom (t) && !typesByName.ContainsKey (t.Name) && t.Assembly == typeof (NSObject).Assembly) {
					typesByName [t.Name] = t;
				}
			}
		}

		public static string NameForType (Type t)
		{
			for (; t != null; t = t.BaseType) {
				var reg = t.GetCustomAttribute<RegisterAttribute> (false);
				if (reg != null)
					return string.IsNullOrEmpty (reg.Name) ? t.Name : reg.Name;
				if (t.Assembly == typeof (NSObject).Assembly)
					return t.Name;
			}
			return "NSObject";
		}
	}

	/// <summary>Selectors are interned names; a handle is the name's number.</summary>
	public class Selector
	{
		static readonly object sync = new object ();
		static readonly Dictionary<string, IntPtr> handles = new Dictionary<string, IntPtr> ();
		static readonly Dictionary<IntPtr, string> names = new Dictionary<IntPtr, string> ();

		public Selector (string name)
		{
			Name = name;
			Handle = GetHandle (name);
		}

		public string Name { get; }
		public IntPtr Handle { get; }

		public static IntPtr GetHandle (string name)
		{
			lock (sync) {
				if (!handles.TryGetValue (name, out var h)) {
					// A selector handle is a number counted up from 0x100000 in steps of 8. In
					// Xamarin.Mac, it is the pointer that the Objective-C runtime's
					// sel_registerName returns.
					h = new IntPtr (0x100000 + handles.Count * 8);
					handles [name] = h;
					names [h] = name;
				}
				return h;
			}
		}

		public static string GetName (IntPtr handle)
		{
			lock (sync)
				return names.TryGetValue (handle, out var n) ? n : null;
		}
	}

	/// <summary>A class object: one NSObject handle per class name, so class messages have a receiver.</summary>
	public class Class : INativeObject
	{
		static readonly object sync = new object ();
		static readonly Dictionary<string, IntPtr> handles = new Dictionary<string, IntPtr> ();
		static readonly Dictionary<IntPtr, string> names = new Dictionary<IntPtr, string> ();

		public Class (string name)
		{
			// As on macOS, asking for a class the runtime lacks is an error.
			if (Runtime.TypeForName (name) == null)
				throw new ArgumentException ("Unknown class " + name, nameof (name));
			Name = name;
			Handle = GetHandle (name);
		}

		public Class (Type type) : this (Runtime.NameForType (type))
		{
		}

		public string Name { get; }
		public IntPtr Handle { get; }

		public static IntPtr GetHandle (string name)
		{
			lock (sync) {
				if (!handles.TryGetValue (name, out var h)) {
					h = Runtime.NewHandle ();
					handles [name] = h;
					names [h] = name;
				}
				return h;
			}
		}

		public static IntPtr GetHandle (Type type) => GetHandle (Runtime.NameForType (type));

		/// <summary>The class name for a class handle, or null when the handle is an instance.</summary>
		public static string LookupName (IntPtr handle)
		{
			lock (sync)
				return names.TryGetValue (handle, out var n) ? n : null;
		}
	}

	public abstract class BaseWrapper : NSObject
	{
		/// <summary>
		/// The owns argument is ignored here. In Xamarin.Mac, it tells whether the wrapper already
		/// holds a reference to the native object or must retain one.
		/// </summary>
		protected BaseWrapper (IntPtr handle, bool owns) : base (handle)
		{
		}
	}

	public enum ArgumentSemantic
	{
		None = -1,
		Assign = 0,
		Copy = 1,
		Retain = 2,
		Weak = 3,
		Strong = Retain,
		UnsafeUnretained = Assign,
	}

	[AttributeUsage (AttributeTargets.Enum)]
	public sealed class NativeAttribute : Attribute
	{
		public NativeAttribute () { }
		public NativeAttribute (string name) { }
	}

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
	public sealed class AdoptsAttribute : Attribute
	{
		public AdoptsAttribute (string protocolType) { ProtocolType = protocolType; }
		public string ProtocolType { get; }
	}

	// Binding-definition attributes, read only by the binding generator.
	[AttributeUsage (AttributeTargets.All)]
	public sealed class BaseTypeAttribute : Attribute
	{
		public BaseTypeAttribute (Type t) { }
		public string Name { get; set; }
	}

	[AttributeUsage (AttributeTargets.All)]
	public sealed class WrapAttribute : Attribute
	{
		public WrapAttribute (string methodName) { }
	}

	[AttributeUsage (AttributeTargets.All)]
	public sealed class AbstractAttribute : Attribute { }

	[AttributeUsage (AttributeTargets.All)]
	public sealed class StaticAttribute : Attribute { }

	[AttributeUsage (AttributeTargets.All)]
	public sealed class NullAllowedAttribute : Attribute { }

	[AttributeUsage (AttributeTargets.All)]
	public sealed class DesignatedInitializerAttribute : Attribute { }
}

namespace Foundation
{
	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Interface)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute () { }
		public RegisterAttribute (string name) { Name = name; }
		public RegisterAttribute (string name, bool isWrapper) { Name = name; IsWrapper = isWrapper; }
		public string Name { get; set; }
		public bool IsWrapper { get; set; }
	}

	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute () { }
		public ExportAttribute (string selector) { Selector = selector; }
		public ExportAttribute (string selector, ObjCRuntime.ArgumentSemantic semantic) { Selector = selector; ArgumentSemantic = semantic; }
		public string Selector { get; set; }
		public ObjCRuntime.ArgumentSemantic ArgumentSemantic { get; set; }
	}

	[AttributeUsage (AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class OutletAttribute : Attribute
	{
		public OutletAttribute () { }
		public OutletAttribute (string name) { Name = name; }
		public string Name { get; set; }
	}

	[AttributeUsage (AttributeTargets.Method)]
	public sealed class ActionAttribute : ExportAttribute
	{
		public ActionAttribute () { }
		public ActionAttribute (string selector) : base (selector) { }
	}

	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
	public sealed class ProtocolAttribute : Attribute
	{
		public string Name { get; set; }
		public Type WrapperType { get; set; }
	}

	[AttributeUsage (AttributeTargets.Class)]
	public sealed class ModelAttribute : Attribute { }

	[AttributeUsage (AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool Conditional { get; set; }
		public bool AllMembers { get; set; }
	}

	public sealed class NSObjectFlag
	{
		public static readonly NSObjectFlag Empty = null;
	}

	/// <summary>Thrown by model methods that must be overridden without calling base.</summary>
	public class You_Should_Not_Call_base_In_This_Method : Exception
	{
	}
}
