// Stand-in for Unity's audio and asset types: the sound is not played; sources, clips and the
// mixer hold their values.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;

        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip clip) { }

        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Sprite : Object
    {
        public Texture texture { get; set; }
        public Rect rect { get; set; }

        /// <summary>A sprite showing that part of the texture.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    /// <summary>Assets loaded by path: the app's art is not here, so a load gives a blank placeholder named by its path.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            T asset = typeof(T) == typeof(Texture2D) ? (T)(Object)new Texture2D(1, 1) : (T)System.Activator.CreateInstance(typeof(T), true);
            asset.name = path;
            return asset;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();

        /// <summary>Host side: the exposed parameters, with their start values.</summary>
        public AudioMixer(params string[] exposedParameters)
        {
            foreach (string name in exposedParameters) _parameters[name] = 0f;
        }

        /// <summary>False, and nothing set, when the mixer exposes no parameter of that name.</summary>
        public bool SetFloat(string name, float value)
        {
            if (!_parameters.ContainsKey(name)) return false;
            _parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _parameters.TryGetValue(name, out value);
    }
}
