// Stand-in host API: a new start of the player process. Unity reloads the scripts' domain at each start, so every static
// of the game begins at its initial value; the host restores them to what they held before the game first ran.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace StandIn
{
    public static class Statics
    {
        static readonly Dictionary<Assembly, List<(FieldInfo field, object initial)>> _initial = new Dictionary<Assembly, List<(FieldInfo, object)>>();

        /// <summary>The first call notes the initial value of every static field of the assembly; later calls put them back.</summary>
        public static void Restart(Assembly assembly)
        {
            if (!_initial.TryGetValue(assembly, out var fields))
            {
                _initial[assembly] = fields = new List<(FieldInfo, object)>();
                foreach (var type in assembly.GetTypes())
                {
                    if (type.ContainsGenericParameters) continue;
                    foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral) fields.Add((f, Cloner.CopyPlain(f.GetValue(null))));
                }
                return;
            }
            foreach (var (f, initial) in fields)
            {
                var fresh = Cloner.CopyPlain(initial);
                if (!f.IsInitOnly) { f.SetValue(null, fresh); continue; }
                switch (f.GetValue(null))
                {
                    case IDictionary d: d.Clear(); foreach (DictionaryEntry e in (IDictionary)fresh) d[e.Key] = e.Value; break;
                    case IList l when !l.IsFixedSize: l.Clear(); foreach (var e in (IList)fresh) l.Add(e); break;
                }
            }
        }
    }
}
