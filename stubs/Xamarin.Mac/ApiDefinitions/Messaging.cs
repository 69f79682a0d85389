// Stand-in for the native frameworks' message sends (objc_msgSend) that the generated bindings make
// through ApiDefinitions.Messaging (also reached as NativeBindings in the Paddle files). There is
// no Objective-C runtime and no framework here, so each bound object is a plain store: "setFoo:"
// keeps its argument under "foo" and "foo" (or "isFoo") answers it, "init…" answers the receiver,
// a class's "shared…"/"default…" answers one instance per class, and every other message does
// nothing and answers zero (so a store or licence question answers unpaid).
using System;
using System.Collections.Generic;
using System.Reflection;
using Foundation;
using ObjCRuntime;

namespace ApiDefinitions
{
	public class Messaging
	{
		protected Messaging ()
		{
		}

		public static readonly Assembly this_assembly = Assembly.GetEntryAssembly ();

		static readonly Dictionary<IntPtr, Dictionary<string, object>> stores = new Dictionary<IntPtr, Dictionary<string, object>> ();
		static readonly Dictionary<string, IntPtr> sharedInstances = new Dictionary<string, IntPtr> ();

		static object Send (IntPtr receiver, IntPtr selector, params object [] args)
		{
			var name = Selector.GetName (selector) ?? string.Empty;
			lock (stores) {
				var className = Class.LookupName (receiver);
				// A message sent to a class gets zero here unless its selector starts with
				// "shared" or "default", so class methods such as alloc return no object. The
				// Objective-C runtime would run the class method.
				if (className != null) {
					if (!name.StartsWith ("shared", StringComparison.Ordinal) && !name.StartsWith ("default", StringComparison.Ordinal))
						return null;
					if (!sharedInstances.TryGetValue (className, out var instance))
						sharedInstances [className] = instance = Runtime.NewHandle ();
					return instance;
				}
				if (name.StartsWith ("init", StringComparison.Ordinal))
					return receiver;
				if (!stores.TryGetValue (receiver, out var store))
					stores [receiver] = store = new Dictionary<string, object> ();
				if (args.Length == 1 && name.Length > 4 && name.StartsWith ("set", StringComparison.Ordinal) && char.IsUpper (name [3]) && name.IndexOf (':') == name.Length - 1) {
					var value = args [0];
					// Strings are copied, as the caller releases its native string right after.
					if (value is IntPtr h && Runtime.Lookup (h) is NSString s)
						value = NSString.CreateNative (s.ToString ());
					store [char.ToLowerInvariant (name [3]) + name.Substring (4, name.Length - 5)] = value;
					return null;
				}
				if (args.Length == 0) {
					if (store.TryGetValue (name, out var v))
						return v;
					if (name.Length > 2 && name.StartsWith ("is", StringComparison.Ordinal) && char.IsUpper (name [2]) && store.TryGetValue (char.ToLowerInvariant (name [2]) + name.Substring (3), out v))
						return v;
				}
				return null;
			}
		}

		static T Get<T> (object value) => value is T t ? t : default (T);

		public static IntPtr IntPtr_objc_msgSend (IntPtr receiver, IntPtr selector) => Get<IntPtr> (Send (receiver, selector));
		/// <summary>
		/// Each Super send goes to the same store as the plain send, so there is no superclass
		/// dispatch. Unlike this stub, objc_msgSendSuper starts its method lookup at the
		/// superclass.
		/// </summary>
		public static IntPtr IntPtr_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => Get<IntPtr> (Send (receiver, selector));
		public static IntPtr IntPtr_objc_msgSend_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1) => Get<IntPtr> (Send (receiver, selector, arg1));
		public static IntPtr IntPtr_objc_msgSendSuper_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1) => Get<IntPtr> (Send (receiver, selector, arg1));
		public static bool bool_objc_msgSend (IntPtr receiver, IntPtr selector) => Get<bool> (Send (receiver, selector));
		public static bool bool_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => Get<bool> (Send (receiver, selector));
		public static double Double_objc_msgSend (IntPtr receiver, IntPtr selector) => Get<double> (Send (receiver, selector));
		public static double Double_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => Get<double> (Send (receiver, selector));
		public static nfloat nfloat_objc_msgSend (IntPtr receiver, IntPtr selector) => Get<nfloat> (Send (receiver, selector));
		public static nfloat nfloat_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => Get<nfloat> (Send (receiver, selector));
		public static nuint nuint_objc_msgSend (IntPtr receiver, IntPtr selector) => Get<nuint> (Send (receiver, selector));
		public static nuint nuint_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => Get<nuint> (Send (receiver, selector));
		public static long Int64_objc_msgSend_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2) => Get<long> (Send (receiver, selector, arg1, arg2));
		public static long Int64_objc_msgSendSuper_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2) => Get<long> (Send (receiver, selector, arg1, arg2));
		public static int int_objc_msgSend_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2) => Get<int> (Send (receiver, selector, arg1, arg2));
		public static int int_objc_msgSendSuper_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2) => Get<int> (Send (receiver, selector, arg1, arg2));
		public static void void_objc_msgSend (IntPtr receiver, IntPtr selector) => Send (receiver, selector);
		public static void void_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => Send (receiver, selector);
		public static void void_objc_msgSend_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1) => Send (receiver, selector, arg1);
		public static void void_objc_msgSendSuper_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1) => Send (receiver, selector, arg1);
		public static void void_objc_msgSend_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2) => Send (receiver, selector, arg1, arg2);
		public static void void_objc_msgSendSuper_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2) => Send (receiver, selector, arg1, arg2);
		public static void void_objc_msgSend_IntPtr_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, IntPtr arg3) => Send (receiver, selector, arg1, arg2, arg3);
		public static void void_objc_msgSendSuper_IntPtr_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, IntPtr arg3) => Send (receiver, selector, arg1, arg2, arg3);
		public static void void_objc_msgSend_IntPtr_IntPtr_IntPtr_UInt32 (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, IntPtr arg3, uint arg4) => Send (receiver, selector, arg1, arg2, arg3, arg4);
		public static void void_objc_msgSend_IntPtr_Double (IntPtr receiver, IntPtr selector, IntPtr arg1, double arg2) => Send (receiver, selector, arg1, arg2);
		public static void void_objc_msgSend_UInt32 (IntPtr receiver, IntPtr selector, uint arg1) => Send (receiver, selector, arg1);
		public static void void_objc_msgSendSuper_UInt32 (IntPtr receiver, IntPtr selector, uint arg1) => Send (receiver, selector, arg1);
		public static void void_objc_msgSend_bool (IntPtr receiver, IntPtr selector, bool arg1) => Send (receiver, selector, arg1);
		public static void void_objc_msgSendSuper_bool (IntPtr receiver, IntPtr selector, bool arg1) => Send (receiver, selector, arg1);
		public static void void_objc_msgSend_Double (IntPtr receiver, IntPtr selector, double arg1) => Send (receiver, selector, arg1);
		public static void void_objc_msgSendSuper_Double (IntPtr receiver, IntPtr selector, double arg1) => Send (receiver, selector, arg1);
		public static void void_objc_msgSend_nfloat (IntPtr receiver, IntPtr selector, nfloat arg1) => Send (receiver, selector, arg1);
		public static void void_objc_msgSendSuper_nfloat (IntPtr receiver, IntPtr selector, nfloat arg1) => Send (receiver, selector, arg1);
		public static void void_objc_msgSend_nuint (IntPtr receiver, IntPtr selector, nuint arg1) => Send (receiver, selector, arg1);
		public static void void_objc_msgSendSuper_nuint (IntPtr receiver, IntPtr selector, nuint arg1) => Send (receiver, selector, arg1);
	}

	// The Paddle binding files name the same messaging class this way too.
	public class NativeBindings : Messaging { }
}
