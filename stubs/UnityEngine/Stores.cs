// Stand-in for the Unity engine's rendering, audio, animation and uGUI parts: plain stores that keep the values
// the game sets on them (nothing is drawn or heard). An AudioSource plays for its clip's length.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Shader : Object { }
    public class Font : Object { }
    public class GUISkin : Object { }

    public class Material : Object
    {
        Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        Dictionary<string, float> _floats = new Dictionary<string, float>();
        public Shader shader;
        public int renderQueue;
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        // A material with a shader stands in for one whose shader declares the properties the game asks for.
        public bool HasProperty(string n) { return shader != null || _colors.ContainsKey(n) || _floats.ContainsKey(n); }
        public Color GetColor(string n) { Color c; return _colors.TryGetValue(n, out c) ? c : Color.white; }
        public void SetColor(string n, Color c) { _colors[n] = c; }
        public void SetFloat(string n, float f) { _floats[n] = f; }
        public float GetFloat(string n) { float f; return _floats.TryGetValue(n, out f) ? f : 0; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = new Material[0];
        public Material material
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set { if (materials.Length > 0) materials[0] = value; else materials = new[] { value }; }
        }
        // A unit cube scaled by the transform.
        public Bounds bounds { get { Vector3 s = transform.lossyScale; return new Bounds(transform.position, new Vector3(System.Math.Abs(s.x), System.Math.Abs(s.y), System.Math.Abs(s.z))); } }
    }
    public class MeshRenderer : Renderer { }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
    }

    public class GUITexture : Behaviour
    {
        public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Rect pixelInset;
        public Texture texture;
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Font font;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public class Animation : Behaviour
    {
        internal bool _playing;
        /// <summary>
        /// Play always reports success here; Unity returns false when there is no clip to play.
        /// </summary>
        public bool Play() { _playing = true; return true; }
        public void Stop() { _playing = false; }
    }

    public class Animator : Behaviour
    {
        internal Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        internal string _state;
        /// <summary>
        /// Only the state name is kept; layer and normalizedTime are ignored, where Unity uses them
        /// to pick the layer and start time.
        /// </summary>
        public void Play(string state, int layer, float normalizedTime) { _state = state; }
        public void SetBool(string name, bool value) { _bools[name] = value; }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object
    {
        /// <summary>
        /// A clip lasts one second unless the game sets length; Unity reads it from the audio data
        /// and does not let it be set.
        /// </summary>
        public float length = 1f;
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, playOnAwake = true;
        public float volume = 1f, pitch = 1f, panLevel = 1f, maxDistance = 500f;
        public AudioRolloffMode rolloffMode;
        bool _playing;
        float _startedAt, _pausedAt = -1;

        public bool isPlaying
        {
            get
            {
                if (!_playing || _pausedAt >= 0) return false;
                if (loop || clip == null) return clip != null;
                return Time.realtimeSinceStartup < _startedAt + clip.length / System.Math.Max(0.01f, System.Math.Abs(pitch));
            }
        }
        public void Play() { PlayDelayed(0); }
        public void PlayDelayed(float delay)
        {
            if (_pausedAt >= 0 && _playing) { _startedAt += Time.realtimeSinceStartup - _pausedAt; _pausedAt = -1; return; }
            _playing = true; _pausedAt = -1; _startedAt = Time.realtimeSinceStartup + delay;
            if (clip != null) Debug.Log("Audio: " + name + " plays " + clip.name + " at volume " + volume);
        }
        public void Pause() { if (_playing && _pausedAt < 0) _pausedAt = Time.realtimeSinceStartup; }
        public void Stop() { _playing = false; _pausedAt = -1; }
        // stops when disabled, and plays again only if it plays on awake
        internal override void EnabledChanged(bool value) { if (!value) Stop(); else if (playOnAwake) Play(); }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }
    public class Image : Graphic
    {
        public float fillAmount = 1f;
    }
    public class Text : Graphic
    {
        public string text = "";
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour { }
}

namespace UnityEngine.SceneManagement
{
    // Only named by a using line of the game; the game loads scenes through Application.LoadLevel.
    public static class SceneManager { }
}
