// Stand-in for Unity's render pipeline side (UnityEngine.Rendering, UnityEngine.Rendering.Universal): volume profiles
// with their components and parameters, and 2D lights, keeping what is set.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public abstract class VolumeParameter
    {
        public bool overrideState;
        public T GetValue<T>() => ((VolumeParameter<T>)this).value;
        public abstract void SetValue(VolumeParameter parameter);
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        [SerializeField] protected T m_Value;
        public VolumeParameter(T value = default, bool overrideState = false) { m_Value = value; this.overrideState = overrideState; }
        public virtual T value { get => m_Value; set => m_Value = value; }
        public void Override(T x) { overrideState = true; value = x; }
        public override void SetValue(VolumeParameter parameter) => m_Value = ((VolumeParameter<T>)parameter).m_Value;
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Math.Clamp(value, min, max); }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = (T)components.Find(c => c is T);
            return component != null;
        }
        public bool Has<T>() where T : VolumeComponent => components.Exists(c => c is T);
        /// <summary>Adds a component of that type (as the editor's "Add Override" does).</summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            // The overrides argument is ignored and a second component of the same type is added,
            // where Unity marks all parameters overridden when asked and refuses a type the
            // profile already holds.
            var c = ScriptableObject.CreateInstance<T>();
            components.Add(c);
            return c;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class ColorAdjustments : VolumeComponent
    {
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public sealed class Light2D : MonoBehaviour
    {
        [SerializeField] float m_Intensity = 1f;
        [SerializeField] Color m_Color = Color.white;
        public float intensity { get => m_Intensity; set => m_Intensity = value; }
        public Color color { get => m_Color; set => m_Color = value; }
    }
}
