// Stand-in for the FMOD and FMOD.Studio C# API (the audio engine): handles, structures and results; the state lives in StandIn.FmodEngine.
using System;
using System.Runtime.InteropServices;
using StandIn;

namespace FMOD
{
    public enum RESULT { OK, ERR_EVENT_NOTFOUND, ERR_INTERNAL, ERR_INVALID_HANDLE, ERR_INVALID_PARAM }

    [StructLayout(LayoutKind.Sequential)]
    public struct GUID : IEquatable<GUID>
    {
        public int Data1, Data2, Data3, Data4;
        public GUID(Guid guid)
        {
            byte[] b = guid.ToByteArray();
            Data1 = BitConverter.ToInt32(b, 0); Data2 = BitConverter.ToInt32(b, 4); Data3 = BitConverter.ToInt32(b, 8); Data4 = BitConverter.ToInt32(b, 12);
        }
        public bool IsNull => Data1 == 0 && Data2 == 0 && Data3 == 0 && Data4 == 0;
        public bool Equals(GUID other) => Data1 == other.Data1 && Data2 == other.Data2 && Data3 == other.Data3 && Data4 == other.Data4;
        public override bool Equals(object obj) => obj is GUID g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Data1, Data2, Data3, Data4);
        public static bool operator ==(GUID a, GUID b) => a.Equals(b);
        public static bool operator !=(GUID a, GUID b) => !a.Equals(b);
        public override string ToString()
        {
            byte[] b = new byte[16];
            BitConverter.GetBytes(Data1).CopyTo(b, 0); BitConverter.GetBytes(Data2).CopyTo(b, 4); BitConverter.GetBytes(Data3).CopyTo(b, 8); BitConverter.GetBytes(Data4).CopyTo(b, 12);
            return "{" + new Guid(b) + "}";
        }
    }

    /// <summary>A pointer to a native UTF-8 string, as FMOD hands names to callbacks.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct StringWrapper
    {
        public IntPtr nativeUtf8Ptr;
        public StringWrapper(IntPtr ptr) { nativeUtf8Ptr = ptr; }
        public static implicit operator string(StringWrapper w) => w.nativeUtf8Ptr == IntPtr.Zero ? "" : Marshal.PtrToStringUTF8(w.nativeUtf8Ptr);
        public override string ToString() => this;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VECTOR { public float x, y, z; }

    [StructLayout(LayoutKind.Sequential)]
    public struct ATTRIBUTES_3D { public VECTOR position, velocity, forward, up; }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    [Flags]
    public enum EVENT_CALLBACK_TYPE : uint
    {
        CREATED = 0x1, DESTROYED = 0x2, STARTING = 0x4, STARTED = 0x8, RESTARTED = 0x10, STOPPED = 0x20, START_FAILED = 0x40,
        TIMELINE_MARKER = 0x800, TIMELINE_BEAT = 0x1000, REAL_TO_VIRTUAL = 0x8000, VIRTUAL_TO_REAL = 0x10000,
        NESTED_TIMELINE_BEAT = 0x40000, ALL = 0xFFFFFFFF
    }

    public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr _event, IntPtr parameters);

    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMETER_ID { public uint data1, data2; }

    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMETER_DESCRIPTION
    {
        public StringWrapper name;
        public PARAMETER_ID id;
        public float minimum, maximum, defaultvalue;
        public GUID guid;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TIMELINE_MARKER_PROPERTIES { public StringWrapper name; public int position; }

    [StructLayout(LayoutKind.Sequential)]
    public struct TIMELINE_BEAT_PROPERTIES { public int bar, beat, position; public float tempo; public int timesignatureupper, timesignaturelower; }

    [StructLayout(LayoutKind.Sequential)]
    public struct TIMELINE_NESTED_BEAT_PROPERTIES { public GUID eventid; public TIMELINE_BEAT_PROPERTIES properties; }

    /// <summary>A handle on an event instance kept by the stand-in engine.</summary>
    public struct EventInstance
    {
        public IntPtr handle;
        public EventInstance(IntPtr ptr) { handle = ptr; }
        public bool isValid() => FmodEngine.Get(handle) != null;
        public void clearHandle() => handle = IntPtr.Zero;
        public RESULT start() => FmodEngine.Start(handle);
        /// <summary>
        /// The mode is ignored: every stop ends the instance at once, whereas FMOD lets
        /// ALLOWFADEOUT play the event's fade-out through the STOPPING state before it stops.
        /// </summary>
        public RESULT stop(STOP_MODE mode) => FmodEngine.Stop(handle);
        public RESULT release() => FmodEngine.Release(handle);
        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            var i = FmodEngine.Get(handle);
            state = i?.State ?? PLAYBACK_STATE.STOPPED;
            return i == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) => FmodEngine.With(handle, i => i.Attributes = attributes);
        public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask = EVENT_CALLBACK_TYPE.ALL)
            => FmodEngine.With(handle, i => { i.Callback = callback; i.Mask = callbackmask; });
    }

    /// <summary>The Studio system: global parameters (registered by the host) live here.</summary>
    public struct System
    {
        public IntPtr handle;
        /// <summary>
        /// Always true in this stub, even for a zero handle, whereas FMOD reports a System whose
        /// handle is unset or released as not valid.
        /// </summary>
        public bool isValid() => true;
        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            var p = FmodEngine.Param(name);
            parameter = p?.Description ?? default;
            return p == null ? RESULT.ERR_EVENT_NOTFOUND : RESULT.OK;
        }
        /// <summary>
        /// ignoreseekspeed is ignored and the value changes at once, whereas FMOD moves a parameter
        /// that has a seek speed toward the new value gradually unless this flag is true.
        /// </summary>
        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            var p = FmodEngine.Param(id);
            if (p == null) return RESULT.ERR_INVALID_PARAM;
            p.Value = Math.Clamp(value, p.Min, p.Max);
            return RESULT.OK;
        }
        public RESULT setParameterByIDWithLabel(PARAMETER_ID id, string label, bool ignoreseekspeed = false)
        {
            var p = FmodEngine.Param(id);
            int index = p == null ? -1 : Array.IndexOf(p.Labels, label);
            if (index < 0) return RESULT.ERR_INVALID_PARAM;
            p.Value = index;
            return RESULT.OK;
        }
    }
}
