// Stand-in for the engine's rendering and particle types: plain data, just what the plug-in calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        public Shader shader;
        public string[] shaderKeywords;

        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public void SetColor(string name, Color value) => colors[name] = value;

        public void SetTexture(string name, Texture value) => textures[name] = value;

        public void SetFloat(string name, float value) => floats[name] = value;

        public Color GetColor(string name) => colors.TryGetValue(name, out Color value) ? value : default;

        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture value) ? value : null;

        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;

        // Instantiate of a material: a copy with its own property tables.
        internal override Object CloneAsset()
        {
            var copy = (Material)base.CloneAsset();
            copy.shaderKeywords = (string[])shaderKeywords?.Clone();
            copy.colors = new Dictionary<string, Color>(colors);
            copy.textures = new Dictionary<string, Texture>(textures);
            copy.floats = new Dictionary<string, float>(floats);
            return copy;
        }
    }

    public class Shader : Object
    {
    }

    public class Mesh : Object
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public int width { get; }
        public int height { get; }

        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                name = texture ? texture.name : "",
                texture = texture,
                rect = rect,
                pivot = pivot,
                pixelsPerUnit = pixelsPerUnit,
            };
        }
    }

    public class Renderer : Component
    {
        /// <summary>
        /// This is a plain field, so reading it returns the same shared Material. Unity's
        /// Renderer.material makes and returns a per-renderer copy on first access.
        /// </summary>
        public Material material;
        public Material[] sharedMaterials;
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class TrailRenderer : Renderer
    {
        public LineTextureMode textureMode;
        public Color startColor = Color.white;
    }

    public class LineRenderer : Renderer
    {
        public float startWidth = 1f;

        [SerializeField]
        private Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderSpace alignment;
        public ParticleSystemRenderMode renderMode;
        public Mesh mesh;
        public float lengthScale = 2f;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Light : Behaviour
    {
        public float range = 10f;
        public float intensity = 1f;
        public LightType type = LightType.Point;
        public Color color = Color.white;
    }

    public class ParticleSystem : Component
    {
        // The system's settings; the modules below are views onto them.
        [SerializeField] private bool loop = true;
        [SerializeField] private bool playOnAwake = true;
        [SerializeField] private float duration = 5f;
        [SerializeField] private ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
        [SerializeField] private MinMaxGradient startColor = new MinMaxGradient(Color.white);
        [SerializeField] private MinMaxCurve rateOverTime = 10f;
        [SerializeField] private float shapeRadius = 1f;
        [SerializeField] private bool colorOverLifetimeEnabled;

        /// <summary>
        /// The modules only read and write these fields. Nothing emits or draws particles, and
        /// playOnAwake does not start the system, unlike Unity's ParticleSystem.
        /// </summary>
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) => this.system = system;

            public bool loop { get => system.loop; set => system.loop = value; }
            public bool playOnAwake { get => system.playOnAwake; set => system.playOnAwake = value; }
            public float duration { get => system.duration; set => system.duration = value; }
            public ParticleSystemScalingMode scalingMode { get => system.scalingMode; set => system.scalingMode = value; }
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) => this.system = system;

            public MinMaxCurve rateOverTime { get => system.rateOverTime; set => system.rateOverTime = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system) => this.system = system;

            public float radius { get => system.shapeRadius; set => system.shapeRadius = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem system;

            internal ColorOverLifetimeModule(ParticleSystem system) => this.system = system;

            public bool enabled { get => system.colorOverLifetimeEnabled; set => system.colorOverLifetimeEnabled = value; }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color;
            public Color colorMin;
            public Color colorMax;

            public MinMaxGradient(Color color)
            {
                mode = ParticleSystemGradientMode.Color;
                this.color = color;
                colorMin = color;
                colorMax = color;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant) => this.constant = constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }

    public enum ParticleSystemScalingMode
    {
        Local,
        Hierarchy,
        Shape,
    }

    public enum ParticleSystemRenderSpace
    {
        View,
        World,
        Local,
        Facing,
        Velocity,
    }

    public enum ParticleSystemRenderMode
    {
        Billboard,
        Stretch,
        HorizontalBillboard,
        VerticalBillboard,
        Mesh,
        None,
    }

    public enum ParticleSystemGradientMode
    {
        Color,
        Gradient,
        TwoColors,
        TwoGradients,
        RandomColor,
    }

    public enum LineTextureMode
    {
        Stretch,
        Tile,
        DistributePerSegment,
        RepeatPerSegment,
    }

    public enum LightType
    {
        Spot,
        Directional,
        Point,
        Area,
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly,
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : MonoBehaviour
    {
        /// <summary>
        /// These are plain fields, so profile is not filled in from sharedProfile. In the
        /// post-processing stack, reading profile makes an instance copy of the shared profile.
        /// </summary>
        public PostProcessProfile profile;
        public PostProcessProfile sharedProfile;
    }

    public class PostProcessProfile : ScriptableObject
    {
    }
}
