/*
 * Reads, writes and calls members of game objects by name through reflection, so a member the
 * running game lacks produces a logged warning instead of stopping the caller. Set and Call catch
 * exceptions and keep going; Get has no try block, so an exception thrown by a getter reaches its
 * caller. A null target makes each method return at once, and Get returns null in that case.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace SwapRemoteMod
{
    // Tiny reflection helpers for game members: a missing member logs a warning once
    // and does nothing instead of crashing.
    internal static class GameMemberAccessor
    {
        /// <summary>
        /// Keys are "Type.member" strings; HashSet.Add returns false on a repeat, so each distinct
        /// key is logged once. Set includes the exception message in its key, so different messages
        /// log separately.
        /// </summary>
        private static readonly HashSet<string> Warned = new HashSet<string>();
        private static void Warn(string what)
        {
            if (Warned.Add(what)) Plugin.Log.LogWarning("Game member not found (game version difference?): " + what);
        }

        /// <summary>
        /// A field is looked up before a property, so a field wins when both share the name.
        /// </summary>
        public static object Get(object obj, string name)
        {
            if (obj == null) return null;
            FieldInfo f = AccessTools.Field(obj.GetType(), name);
            if (f != null) return f.GetValue(obj);
            PropertyInfo p = AccessTools.Property(obj.GetType(), name);
            if (p != null && p.CanRead) return p.GetValue(obj);
            Warn(obj.GetType().Name + "." + name);
            return null;
        }

        public static void Set(object obj, string name, object value)
        {
            if (obj == null) return;
            try
            {
                FieldInfo f = AccessTools.Field(obj.GetType(), name);
                if (f != null) { f.SetValue(obj, value); return; }
                PropertyInfo p = AccessTools.Property(obj.GetType(), name);
                if (p != null && p.CanWrite) { p.SetValue(obj, value); return; }
                Warn(obj.GetType().Name + "." + name);
            }
            catch (System.Exception e) { Warn(obj.GetType().Name + "." + name + " (" + e.Message + ")"); }
        }

        /// <summary>
        /// Picks the first method declared on the object's runtime type with this name that takes
        /// at least as many parameters as given and has defaults for the rest. For example, Foo(int
        /// a, bool b = true) called with (5) is invoked with (5, true). Argument types aren't
        /// checked, so a mismatch throws and is only logged. An exception thrown inside the invoked
        /// method arrives wrapped, which is why InnerException's message is preferred.
        /// </summary>
        public static void Call(object obj, string name, params object[] args)
        {
            if (obj == null) return;
            try
            {
                MethodInfo m = AccessTools.GetDeclaredMethods(obj.GetType())
                    .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length >= args.Length
                                          && mi.GetParameters().Skip(args.Length).All(pi => pi.HasDefaultValue));
                if (m == null) { Warn(obj.GetType().Name + "." + name + "()"); return; }
                ParameterInfo[] ps = m.GetParameters();
                object[] full = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++) full[i] = i < args.Length ? args[i] : ps[i].DefaultValue;
                m.Invoke(obj, full);
            }
            catch (System.Exception e) { Plugin.Log.LogWarning(obj.GetType().Name + "." + name + "() threw: " + (e.InnerException?.Message ?? e.Message)); }
        }
    }
}
