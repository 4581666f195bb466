// Stand-in for Unity's renderers, particles, textures, audio and animator: plain state holders (the art and
// the sound are not here). Texture2D keeps real pixels; Animator keeps its parameters and plays the
// animation events the host gives it (Unity's animation clips are art).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }
}

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }

        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels = new Color[0];

        /// <summary>
        /// Always RGBA32, because Resize below ignores its format and hasMipMap arguments, whereas
        /// Unity's Resize takes on the given format.
        /// </summary>
        public TextureFormat format => TextureFormat.RGBA32;

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
            return true;
        }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) => Resize(width, height);

        public Color[] GetPixels() => (Color[])_pixels.Clone();

        public void SetPixels(Color[] colors) => Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length));

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (var j = 0; j < blockHeight; j++)
                for (var i = 0; i < blockWidth; i++)
                    _pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
        }

        /// <summary>
        /// Does nothing, since the pixels set above are already the ones read back, while Unity's
        /// Apply uploads them to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;

        public Texture mainTexture { get; set; } = new Texture2D();
    }

    public class Font : Object
    {
        public Material material { get; set; } = new Material();
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value) => _floats[name] = value;
    }

    public class Renderer : Component
    {
        private MaterialPropertyBlock _block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;

        public Material material { get; set; } = new Material();

        public bool receiveShadows { get; set; } = true;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            foreach (var pair in _block._floats)
                properties._floats[pair.Key] = pair.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _block = new MaterialPropertyBlock();
            foreach (var pair in properties._floats)
                _block._floats[pair.Key] = pair.Value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;

        public Sprite sprite { get; set; }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, value);
        }

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public float widthMultiplier { get; set; } = 1f;

        public AnimationCurve widthCurve { get; set; } = AnimationCurve.Linear(0, 1, 1, 1);

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        public Gradient colorGradient { get; set; } = new Gradient();

        public void SetPositions(Vector3[] positions) => Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";

        public Color color { get; set; } = Color.white;
    }

    /// <summary>Keeps its particles; each lives one second of game time.</summary>
    public class ParticleSystem : Component
    {
        private const float Lifetime = 1f;
        private readonly List<(Particle particle, float born)> _particles = new List<(Particle, float)>();
        private int _maxParticles = 1000;
        private bool _playing;

        public struct Particle
        {
            public Vector3 position { get; set; }

            public Vector3 velocity { get; set; }

            public float remainingLifetime { get; set; }

            public float startLifetime { get; set; }
        }

        public struct EmitParams
        {
            public Color startColor { get; set; }
        }

        public struct MinMaxGradient
        {
            public Color color;

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) { _system = system; }

            public int maxParticles
            {
                get => _system._maxParticles;
                set => _system._maxParticles = value;
            }

            /// <summary>
            /// Kept only in this copy of the struct, so setting main.startColor has no effect on
            /// the system, unlike Unity, where the module writes through to it.
            /// </summary>
            public MinMaxGradient startColor { get; set; }
        }

        public MainModule main => new MainModule(this);

        public int particleCount => Alive().Count;

        public bool IsAlive() => _playing || Alive().Count > 0;

        public void Play() => _playing = true;

        public void Stop(bool withChildren) => _playing = false;

        public void Clear(bool withChildren) => _particles.Clear();

        public void Emit(int count) => Emit(new EmitParams(), count);

        public void Emit(EmitParams emitParams, int count)
        {
            for (var i = 0; i < count && Alive().Count < _maxParticles; i++)
                _particles.Add((new Particle { position = transform.position, startLifetime = Lifetime }, Time.time));
        }

        public int GetParticles(Particle[] particles)
        {
            var alive = Alive();
            var n = Math.Min(particles.Length, alive.Count);
            for (var i = 0; i < n; i++)
            {
                var p = alive[i].particle;
                p.remainingLifetime = alive[i].born + Lifetime - Time.time;
                particles[i] = p;
            }
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            _particles.Clear();
            _particles.AddRange(particles.Take(size).Where(p => p.remainingLifetime > 0).Select(p => (p, Time.time - Lifetime + p.remainingLifetime)));
        }

        private List<(Particle particle, float born)> Alive()
        {
            _particles.RemoveAll(p => Time.time - p.born >= Lifetime);
            return _particles;
        }
    }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;

        /// <summary>
        /// Play sets this and only Stop clears it, whereas Unity clears it by itself once the clip
        /// ends.
        /// </summary>
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    /// <summary>Keeps parameters and triggers; each entry of <see cref="Events"/> stands in for an animation event of a clip.</summary>
    public class Animator : Behaviour
    {
        /// <summary>Not Unity API: "trigger (or bool = value) → after Seconds, SendMessage(Message)", given by the host.</summary>
        public sealed class AnimationEvent
        {
            public string Parameter;
            public bool? Value;
            public float Seconds;
            public string Message;
        }

        private readonly Dictionary<string, bool> _parameters = new Dictionary<string, bool>();

        /// <summary>Not Unity API: the animation events of this animator's clips.</summary>
        public List<AnimationEvent> Events = new List<AnimationEvent>();

        /// <summary>
        /// The trigger stays true until ResetTrigger, whereas in Unity a transition that uses it
        /// resets it.
        /// </summary>
        public void SetTrigger(string name)
        {
            _parameters[name] = true;
            Fire(name, null);
        }

        public void ResetTrigger(string name) => _parameters[name] = false;

        public void SetBool(string name, bool value)
        {
            _parameters[name] = value;
            Fire(name, value);
        }

        /// <summary>Not Unity API: the current value of a parameter.</summary>
        public bool GetParameter(string name) => _parameters.TryGetValue(name, out var value) && value;

        private void Fire(string name, bool? value)
        {
            foreach (var e in Events.Where(e => e.Parameter == name && (e.Value == null || e.Value == value)))
            {
                var message = e.Message;
                Engine.Schedule(e.Seconds, () =>
                {
                    // The message is dropped if the animator has been destroyed or its object is
                    // inactive when the delay ends.
                    if (this != null && gameObject.activeInHierarchy)
                        gameObject.SendMessage(message);
                });
            }
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        /// <summary>
        /// Draws nothing, unlike Unity, which draws the cube in the scene view.
        /// </summary>
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
