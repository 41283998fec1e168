// Stand-in for the FMOD Studio engine behind the handles: instances, timelines (tempo, markers, nested events) ticking with the frames, global parameters, banks; and the host's side of it (StandIn.FmodBanks).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using FMOD;
using FMOD.Studio;
using FMODUnity;

namespace StandIn
{
    /// <summary>What the banks hold, as the host registers it (events with tempo, markers and nested events; global parameters), and what was played.</summary>
    public static class FmodBanks
    {
        /// <summary>An event and its own timeline: tempo (0: none), beats per bar, length in ms (0: plays until stopped), looping. Returns a reference for serialized fields.</summary>
        public static EventReference RegisterEvent(string path, float bpm = 0, int beatsPerBar = 4, int lengthMs = 0, bool loop = false, int beatUnit = 4)
        {
            var d = FmodEngine.Desc(path);
            d.Bpm = bpm; d.Upper = beatsPerBar; d.Lower = beatUnit; d.Length = lengthMs; d.Loop = loop;
            return d.Reference;
        }
        /// <summary>A reference to an event by path (registered plain if new).</summary>
        public static EventReference Event(string path) => FmodEngine.Desc(path).Reference;
        /// <summary>A marker on the event's timeline, raised as TIMELINE_MARKER when playback crosses it.</summary>
        public static void AddMarker(string eventPath, string name, int positionMs)
            => FmodEngine.Desc(eventPath).Markers.Add(new FmodEngine.Marker { Name = name, Pos = positionMs, Ptr = Marshal.StringToCoTaskMemUTF8(name) });
        /// <summary>A nested event on the parent's timeline at [startMs, startMs+lengthMs), beating at its own tempo (NESTED_TIMELINE_BEAT); a loop region if loop.
        /// With a parameter and label, playback transitions there when that parameter (the instance's own or global) holds the label.</summary>
        public static GUID AddNested(string eventPath, string nestedPath, float bpm, int beatsPerBar, int startMs, int lengthMs, string parameter = null, string label = null, bool loop = true, int beatUnit = 4)
        {
            if (lengthMs <= 0) throw new ArgumentException("A nested event needs a length.", nameof(lengthMs));
            var s = new FmodEngine.Section { Guid = FmodEngine.Desc(nestedPath).Guid, Bpm = bpm, Upper = beatsPerBar, Lower = beatUnit, Start = startMs, End = startMs + lengthMs, Parameter = parameter, Label = label, Loop = loop };
            FmodEngine.Desc(eventPath).Sections.Add(s);
            return s.Guid;
        }
        /// <summary>A global parameter (labelled if labels are given: its value is the label's index).</summary>
        public static PARAMETER_DESCRIPTION RegisterParameter(string name, float min, float max, float defaultValue = 0, params string[] labels)
        {
            var p = new FmodEngine.GlobalParam { Name = name, Min = min, Max = max, Default = defaultValue, Value = defaultValue, Labels = labels ?? new string[0], Ptr = Marshal.StringToCoTaskMemUTF8(name) };
            p.Guid = FmodEngine.FromPath("parameter:/" + name);
            p.Id = new PARAMETER_ID { data1 = (uint)p.Guid.Data1, data2 = (uint)p.Guid.Data2 };
            FmodEngine.ParamsByName[name] = p;
            return p.Description;
        }
        public static string GetParameterLabel(string name) => FmodEngine.LabelOf(FmodEngine.Param(name), FmodEngine.Param(name)?.Value ?? 0);
        public static float GetParameter(string name) => FmodEngine.Param(name)?.Value ?? 0;
        public static int OneShots(string path) => FmodEngine.OneShots.TryGetValue(path, out int n) ? n : 0;
        /// <summary>Forget everything: registrations, instances, counters, banks (also on StandIn.Engine.Reset).</summary>
        public static void Reset()
        {
            FmodEngine.ByPath.Clear(); FmodEngine.ByGuid.Clear(); FmodEngine.ParamsByName.Clear();
            FmodEngine.Instances.Clear(); FmodEngine.Pending.Clear(); FmodEngine.OneShots.Clear(); FmodEngine.Banks.Clear();
        }
    }

    internal static class FmodEngine
    {
        internal sealed class Marker { public string Name; public double Pos; public IntPtr Ptr; }
        internal sealed class Section { public GUID Guid; public float Bpm; public int Upper, Lower; public double Start, End; public string Parameter, Label; public bool Loop; }
        internal sealed class EventDesc
        {
            public string Path; public GUID Guid; public float Bpm; public int Upper = 4, Lower = 4; public double Length; public bool Loop;
            public readonly List<Marker> Markers = new List<Marker>();
            public readonly List<Section> Sections = new List<Section>();
            public EventReference Reference => new EventReference { Guid = Guid, Path = Path };
        }
        internal sealed class GlobalParam
        {
            public string Name; public PARAMETER_ID Id; public GUID Guid; public float Min, Max, Default, Value; public string[] Labels; public IntPtr Ptr;
            public PARAMETER_DESCRIPTION Description => new PARAMETER_DESCRIPTION { name = new StringWrapper(Ptr), id = Id, minimum = Min, maximum = Max, defaultvalue = Default, guid = Guid };
        }
        internal sealed class Inst
        {
            public IntPtr Handle; public EventDesc Desc; public PLAYBACK_STATE State = PLAYBACK_STATE.STOPPED; public bool Paused, Released;
            public double Pos; public EVENT_CALLBACK Callback; public EVENT_CALLBACK_TYPE Mask; public ATTRIBUTES_3D Attributes;
            public readonly Dictionary<string, float> Params = new Dictionary<string, float>();
        }

        internal static readonly Dictionary<string, EventDesc> ByPath = new Dictionary<string, EventDesc>();
        internal static readonly Dictionary<GUID, EventDesc> ByGuid = new Dictionary<GUID, EventDesc>();
        internal static readonly Dictionary<string, GlobalParam> ParamsByName = new Dictionary<string, GlobalParam>(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<IntPtr, Inst> Instances = new Dictionary<IntPtr, Inst>();
        internal static readonly List<(EVENT_CALLBACK cb, IntPtr handle, EVENT_CALLBACK_TYPE type)> Pending = new List<(EVENT_CALLBACK, IntPtr, EVENT_CALLBACK_TYPE)>();
        internal static readonly Dictionary<string, int> OneShots = new Dictionary<string, int>();
        internal static readonly Dictionary<object, int> Banks = new Dictionary<object, int>();
        static long _nextHandle;

        /// <summary>
        /// Timelines advance only when the loop updates, by each frame's unscaled time, whereas
        /// FMOD's playback keeps its own clock apart from the frames.
        /// </summary>
        static FmodEngine() { Loop.Update += () => Tick(UnityEngine.Time.unscaledDeltaTime); Engine.ResetHooks += FmodBanks.Reset; }

        internal static GUID FromPath(string path) => new GUID(new Guid(MD5.HashData(Encoding.UTF8.GetBytes(path))));
        internal static EventDesc Desc(string path) => ByPath.TryGetValue(path, out var d) ? d : Add(path, FromPath(path));
        static EventDesc Add(string path, GUID guid)
        {
            var d = new EventDesc { Path = path, Guid = guid };
            ByPath[path] = d; ByGuid[guid] = d;
            return d;
        }
        internal static EventDesc Resolve(EventReference r)
        {
            if (r.IsNull) throw new ArgumentException("[FMOD] Event not found: the EventReference is null.");
            if (!r.Guid.IsNull && ByGuid.TryGetValue(r.Guid, out var d)) return d;
            if (!string.IsNullOrEmpty(r.Path) && ByPath.TryGetValue(r.Path, out d)) return d;
            return Add(string.IsNullOrEmpty(r.Path) ? r.Guid.ToString() : r.Path, r.Guid.IsNull ? FromPath(r.Path) : r.Guid);
        }

        internal static GlobalParam Param(string name) => name != null && ParamsByName.TryGetValue(name, out var p) ? p : null;
        internal static GlobalParam Param(PARAMETER_ID id) => ParamsByName.Values.FirstOrDefault(p => p.Id.data1 == id.data1 && p.Id.data2 == id.data2);
        internal static string LabelOf(GlobalParam p, float value) => p != null && value >= 0 && (int)value < p.Labels.Length ? p.Labels[(int)value] : null;

        internal static void CountOneShot(EventReference r)
        {
            string path = Resolve(r).Path;
            OneShots[path] = (OneShots.TryGetValue(path, out int n) ? n : 0) + 1;
        }

        internal static EventInstance Create(EventReference r)
        {
            var i = new Inst { Handle = new IntPtr(++_nextHandle), Desc = Resolve(r) };
            Instances[i.Handle] = i;
            return new EventInstance(i.Handle);
        }
        internal static Inst Get(IntPtr h) => h != IntPtr.Zero && Instances.TryGetValue(h, out var i) ? i : null;
        internal static RESULT With(IntPtr h, Action<Inst> act)
        {
            var i = Get(h);
            if (i == null) return RESULT.ERR_INVALID_HANDLE;
            act(i);
            return RESULT.OK;
        }
        internal static RESULT Start(IntPtr h) => With(h, i =>
        {
            bool restart = i.State == PLAYBACK_STATE.PLAYING;
            // The instance goes straight to PLAYING and posts only STARTED or RESTARTED, whereas
            // FMOD first passes through the STARTING state and raises STARTING.
            i.State = PLAYBACK_STATE.PLAYING; i.Pos = 0;
            Post(i, restart ? EVENT_CALLBACK_TYPE.RESTARTED : EVENT_CALLBACK_TYPE.STARTED);
        });
        internal static RESULT Stop(IntPtr h) => With(h, StopInstance);
        static void StopInstance(Inst i)
        {
            if (i.State == PLAYBACK_STATE.STOPPED) return;
            i.State = PLAYBACK_STATE.STOPPED;
            Post(i, EVENT_CALLBACK_TYPE.STOPPED);
            if (i.Released) Destroy(i);
        }
        internal static RESULT Release(IntPtr h) => With(h, i => { i.Released = true; if (i.State == PLAYBACK_STATE.STOPPED) Destroy(i); });
        /// <summary>
        /// The instance is removed before DESTROYED is posted, so the handle is no longer valid
        /// when the callback runs at the next update. FMOD raises DESTROYED just before the
        /// instance goes, while its handle still works.
        /// </summary>
        static void Destroy(Inst i) { Instances.Remove(i.Handle); Post(i, EVENT_CALLBACK_TYPE.DESTROYED); }
        // State changes reach the callback at the engine's next update, as FMOD's do.
        static void Post(Inst i, EVENT_CALLBACK_TYPE type) { if (i.Callback != null && (i.Mask & type) != 0) Pending.Add((i.Callback, i.Handle, type)); }

        static void Tick(float dt)
        {
            var pending = Pending.ToList();
            Pending.Clear();
            foreach (var (cb, h, type) in pending) Invoke(cb, h, type, IntPtr.Zero);
            foreach (var i in Instances.Values.ToList())
                if (i.State == PLAYBACK_STATE.PLAYING && !i.Paused && Instances.ContainsKey(i.Handle)) Advance(i, dt * 1000.0);
        }

        static string LabelFor(Inst i, string parameter)
        {
            var p = Param(parameter);
            return LabelOf(p, i.Params.TryGetValue(parameter, out float local) ? local : p?.Value ?? -1);
        }

        static void Advance(Inst i, double ms)
        {
            var d = i.Desc;
            var want = d.Sections.FirstOrDefault(s => s.Parameter != null && s.Label == LabelFor(i, s.Parameter));
            if (want != null && (i.Pos < want.Start || i.Pos >= want.End)) i.Pos = want.Start;
            for (int guard = 0; ms > 0 && i.State == PLAYBACK_STATE.PLAYING && guard < 10000; guard++)
            {
                var sec = d.Sections.FirstOrDefault(s => i.Pos >= s.Start && i.Pos < s.End);
                double end = sec?.End ?? Math.Min(d.Sections.Where(s => s.Start > i.Pos).Select(s => s.Start).DefaultIfEmpty(double.PositiveInfinity).Min(),
                                                  d.Length > 0 ? d.Length : double.PositiveInfinity);
                double to = Math.Max(i.Pos, Math.Min(i.Pos + ms, end));
                Emit(i, sec, i.Pos, to);
                ms -= to - i.Pos; i.Pos = to;
                if (to < end || i.State != PLAYBACK_STATE.PLAYING) continue;
                if (sec != null) { if (sec.Loop) i.Pos = sec.Start; }
                else if (d.Length > 0 && to >= d.Length) { if (d.Loop) i.Pos = 0; else StopInstance(i); }
            }
        }

        // Raises what lies on the timeline in [a, b): markers first, then the event's own beats and the nested event's beats.
        static void Emit(Inst i, Section sec, double a, double b)
        {
            if (i.Callback == null || b <= a) return;
            var d = i.Desc;
            var evs = new List<(double at, int order, EVENT_CALLBACK_TYPE type, object data)>();
            foreach (var m in d.Markers)
                if (m.Pos >= a && m.Pos < b) evs.Add((m.Pos, 0, EVENT_CALLBACK_TYPE.TIMELINE_MARKER, new TIMELINE_MARKER_PROPERTIES { name = new StringWrapper(m.Ptr), position = (int)m.Pos }));
            if (d.Bpm > 0)
                foreach (var (at, p) in Beats(0, d.Bpm, d.Upper, d.Lower, a, b)) evs.Add((at, 1, EVENT_CALLBACK_TYPE.TIMELINE_BEAT, p));
            if (sec != null && sec.Bpm > 0)
                foreach (var (at, p) in Beats(sec.Start, sec.Bpm, sec.Upper, sec.Lower, a, b))
                    evs.Add((at, 2, EVENT_CALLBACK_TYPE.NESTED_TIMELINE_BEAT, new TIMELINE_NESTED_BEAT_PROPERTIES { eventid = sec.Guid, properties = p }));
            foreach (var e in evs.OrderBy(e => e.at).ThenBy(e => e.order))
            {
                var cb = i.Callback;
                if (cb == null || (i.Mask & e.type) == 0 || i.State != PLAYBACK_STATE.PLAYING) continue;
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(e.data));
                try { Marshal.StructureToPtr(e.data, ptr, false); Invoke(cb, i.Handle, e.type, ptr); }
                finally { Marshal.FreeHGlobal(ptr); }
            }
        }

        static IEnumerable<(double at, TIMELINE_BEAT_PROPERTIES p)> Beats(double origin, float bpm, int upper, int lower, double a, double b)
        {
            double len = 60000.0 / bpm;
            upper = Math.Max(1, upper);
            for (long k = (long)Math.Ceiling((a - origin) / len), e = (long)Math.Ceiling((b - origin) / len); k < e; k++)
                yield return (origin + k * len, new TIMELINE_BEAT_PROPERTIES
                {
                    bar = (int)(k / upper) + 1, beat = (int)(k % upper) + 1, position = (int)(k * len),
                    tempo = bpm, timesignatureupper = upper, timesignaturelower = lower
                });
        }

        static void Invoke(EVENT_CALLBACK cb, IntPtr h, EVENT_CALLBACK_TYPE type, IntPtr parameters)
        {
            try { cb(type, h, parameters); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }

        internal static void LoadBank(object bank, Action loaded)
        {
            if (bank == null) { UnityEngine.Debug.LogError("[FMOD] LoadBank: no bank reference."); return; }
            Banks[bank] = (Banks.TryGetValue(bank, out int n) ? n : 0) + 1;
            loaded?.Invoke();
        }
        internal static void UnloadBank(object bank)
        {
            if (bank == null || !Banks.TryGetValue(bank, out int n)) return;
            if (n <= 1) Banks.Remove(bank); else Banks[bank] = n - 1;
        }
    }
}
