// Stand-in for the Unity engine (UnityEngine and UnityEngine.Rendering), the host game's engine,
// which can't run here. It holds the members that LumaLab calls and the few that the host's part
// needs to lay out a scene: live objects are kept in a list, settings are plain fields, and
// nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> _live = new List<Object>();
        private static int _nextId;
        private readonly int _id = ++_nextId;
        private bool _destroyed;

        public string name;

        public Object()
        {
            _live.Add(this);
        }

        public int GetInstanceID()
        {
            return _id;
        }

        /// <summary>
        /// Returns every live object of the type; Unity's version leaves out objects on inactive
        /// GameObjects, a state this stub lacks.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return _live.OfType<T>().ToArray();
        }

        /// <summary>
        /// Takes the object out at once and leaves a GameObject's components live; Unity delays
        /// destruction to the end of the frame and destroys the components along with their
        /// GameObject.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj._destroyed = true;
            _live.Remove(obj);
        }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a._destroyed;
            bool bNull = (object)b == null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            _components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return _components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();

        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        public ReflectionProbeUsage reflectionProbeUsage;

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            MaterialPropertyBlock.Copy(_block, properties);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            MaterialPropertyBlock.Copy(properties, _block);
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemSortMode sortMode;
        public float minParticleSize;
        public float maxParticleSize = 0.5f;
    }

    public class ParticleSystem : Component
    {
        private MinMaxGradient _startColor = new MinMaxGradient(Color.white, Color.white);
        private MinMaxCurve _startSize = new MinMaxCurve(1f, 1f);
        private MinMaxCurve _startLifetime = new MinMaxCurve(5f, 5f);

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public MinMaxGradient startColor
            {
                get { return _system._startColor; }
                set { _system._startColor = value; }
            }

            public MinMaxCurve startSize
            {
                get { return _system._startSize; }
                set { _system._startSize = value; }
            }

            public MinMaxCurve startLifetime
            {
                get { return _system._startLifetime; }
                set { _system._startLifetime = value; }
            }
        }

        public struct MinMaxGradient
        {
            public Color colorMin;
            public Color colorMax;

            public MinMaxGradient(Color min, Color max)
            {
                colorMin = min;
                colorMax = max;
            }
        }

        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public int renderQueue = 2000;

        public Material(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// True only for names set on this material; Unity's HasProperty asks the shader, so a
        /// property the shader declares counts even if it was never set.
        /// </summary>
        public bool HasProperty(string property)
        {
            return _floats.ContainsKey(property) || _colors.ContainsKey(property);
        }

        public float GetFloat(string property)
        {
            return _floats.TryGetValue(property, out float value) ? value : 0f;
        }

        public void SetFloat(string property, float value)
        {
            _floats[property] = value;
        }

        public Color GetColor(string property)
        {
            return _colors.TryGetValue(property, out Color value) ? value : default;
        }

        public void SetColor(string property, Color value)
        {
            _colors[property] = value;
        }
    }

    /// <summary>
    /// Keeps floats only, whereas Unity's block also holds colours, vectors and textures.
    /// </summary>
    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public float GetFloat(string property)
        {
            return _floats.TryGetValue(property, out float value) ? value : 0f;
        }

        public void SetFloat(string property, float value)
        {
            _floats[property] = value;
        }

        internal static void Copy(MaterialPropertyBlock from, MaterialPropertyBlock to)
        {
            to._floats.Clear();
            foreach (var pair in from._floats)
                to._floats[pair.Key] = pair.Value;
        }
    }

    public class Light : Behaviour
    {
        public LightType type;
        public LightShadows shadows;
        public float shadowStrength = 1f;
        public float shadowBias = 0.05f;
        public float shadowNormalBias = 0.4f;
    }

    public enum LightType
    {
        Directional,
        Point
    }

    public enum LightShadows
    {
        None,
        Hard,
        Soft
    }

    public enum ShadowResolution
    {
        Low,
        Medium,
        High,
        VeryHigh
    }

    public enum AnisotropicFiltering
    {
        Disable,
        Enable,
        ForceEnable
    }

    public enum ParticleSystemSortMode
    {
        None,
        Distance
    }

    public static class QualitySettings
    {
        public static int pixelLightCount = 4;
        public static ShadowResolution shadowResolution = ShadowResolution.Medium;
        public static float shadowDistance = 150f;
        public static int shadowCascades = 2;
        public static float lodBias = 1f;
        public static int maximumLODLevel;
        public static AnisotropicFiltering anisotropicFiltering = AnisotropicFiltering.Enable;
        public static bool softParticles;
        public static bool realtimeReflectionProbes;
    }

    public static class RenderSettings
    {
        public static float ambientIntensity = 1f;
        public static float reflectionIntensity = 1f;
    }

    public static class Time
    {
        // The host's part advances this frame by frame.
        public static float realtimeSinceStartup;
    }

    public static class Mathf
    {
        /// <summary>
        /// System.Math.Clamp throws ArgumentException when min exceeds max; Unity's Mathf.Clamp
        /// does not throw.
        /// </summary>
        public static float Clamp(float value, float min, float max)
        {
            return Math.Clamp(value, min, max);
        }

        public static int Clamp(int value, int min, int max)
        {
            return Math.Clamp(value, min, max);
        }

        public static float Clamp01(float value)
        {
            return Math.Clamp(value, 0f, 1f);
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }

        public static float Min(float a, float b)
        {
            return Math.Min(a, b);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white
        {
            get { return new Color(1f, 1f, 1f); }
        }

        public static Color green
        {
            get { return new Color(0f, 1f, 0f); }
        }

        public static Color red
        {
            get { return new Color(1f, 0f, 0f); }
        }

        public float maxColorComponent
        {
            get { return Math.Max(r, Math.Max(g, b)); }
        }

        public static Color operator *(Color color, float factor)
        {
            return new Color(color.r * factor, color.g * factor, color.b * factor, color.a * factor);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ReflectionProbeUsage
    {
        Off,
        BlendProbes
    }
}
