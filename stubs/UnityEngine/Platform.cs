// Stand-in for the Unity engine: platform, preferences, rendering data, animation, audio and the
// Android bridge, as far as the scripts call them. Nothing is drawn or played; audio is logged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace UnityEngine
{
    /// <summary>
    /// Platform queries give fixed answers, preferences live in a tab-separated text file, and
    /// animation, audio and Java calls only time, log or return defaults.
    /// </summary>
    public enum RuntimePlatform { IPhonePlayer, Android }
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>
        /// Always Android and always on a local network, whatever the machine; Unity reports the
        /// real platform and connection.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        /// <summary>Acts as the browser: a GET through the host mapping, signed in to Facebook as the stand-in user.</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("[browser] " + url);
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, WWW.Map(url));
            if (!string.IsNullOrEmpty(FacebookAndroid.User)) request.Headers.Add("Cookie", "user=" + FacebookAndroid.User);
            WWW.http.SendAsync(request).ContinueWith(t => Debug.Log("[browser] " + (t.IsFaulted ? t.Exception.InnerException.Message : "done: " + (int)t.Result.StatusCode)));
        }

        /// <summary>
        /// Only logs and sets Host.QuitRequested; Unity closes the player.
        /// </summary>
        public static void Quit() { Debug.Log("Application.Quit"); Host.QuitRequested = true; }
    }

    public static class Screen
    {
        public static int width { get { return 800; } }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// MD5 of the machine name and full prefs path, so each prefs file acts as its own device;
        /// Unity's value comes from the device.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + Path.GetFullPath(PlayerPrefs.FilePath)))).ToLower(); } }
    }

    /// <summary>Kept in the file named by the setting, one per player, written at every change.</summary>
    public static class PlayerPrefs
    {
        public static string FilePath = "farkle.prefs";
        internal static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
                        }
                }
                return values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        /// <summary>
        /// A value stored by SetString that parses as a number is returned here; Unity keeps types
        /// apart and gives the default.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }

        static void Set(string key, string value) { Values[key] = value.Replace('\n', ' '); Save(); }
        public static void Save() { File.WriteAllLines(FilePath, Values.Select(p => p.Key + "\t" + p.Value)); }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class MeshRenderer : Component
    {
        Material own;
        /// <summary>
        /// A new empty material is made on first read, with no texture copied; Unity clones the
        /// shared material.
        /// </summary>
        public Material material { get { return own ?? (own = new Material { name = "Material (Instance)" }); } set { own = value; } }
    }

    public class AnimationState
    {
        readonly Animation.Clip clip;
        internal AnimationState(Animation.Clip clip) { this.clip = clip; }
        public int layer { get { return clip.layer; } set { clip.layer = value; } }
    }

    /// <summary>Clips are timers: a clip may name a method sent to its object when it ends (Unity's animation event).</summary>
    public class Animation : MonoBehaviour
    {
        [Serializable]
        public class Clip
        {
            public string name;
            public float length;
            public string onEnd;
            public int layer;
        }

        public List<Clip> clips = new List<Clip>();
        readonly List<KeyValuePair<Clip, float>> playing = new List<KeyValuePair<Clip, float>>();

        public void AddClip(string clipName, float length, string onEnd = null) { clips.Add(new Clip { name = clipName, length = length, onEnd = onEnd }); }

        public bool Play() { return clips.Count > 0 && Play(clips[0].name); }

        public bool Play(string clipName)
        {
            Clip clip = clips.Find(c => c.name == clipName);
            if (clip == null) { Debug.LogWarning("The animation state " + clipName + " could not be played because it couldn't be found!"); return false; }
            playing.RemoveAll(p => p.Key.layer == clip.layer);
            playing.Add(new KeyValuePair<Clip, float>(clip, 0));
            return true;
        }

        public void Stop() { playing.Clear(); }

        public AnimationState this[string clipName] { get { return new AnimationState(clips.Find(c => c.name == clipName)); } }

        void Update()
        {
            for (int i = 0; i < playing.Count; i++)
            {
                KeyValuePair<Clip, float> p = playing[i];
                float t = p.Value + Time.deltaTime;
                if (t < p.Key.length) { playing[i] = new KeyValuePair<Clip, float>(p.Key, t); continue; }
                playing.RemoveAt(i--);
                if (p.Key.onEnd != null) gameObject.SendMessage(p.Key.onEnd);
            }
        }
    }

    public class AudioClip : Object { }

    /// <summary>Plays nothing: logs what would play.</summary>
    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;
        public void Play() { Debug.Log("[audio] music " + (clip ? clip.name : "none") + (loop ? " (loop)" : "")); }
        public void PlayOneShot(AudioClip sound) { Debug.Log("[audio] sound " + (sound ? sound.name : "none")); }
    }

    /// <summary>The Android bridge: no Java here, each call is logged.</summary>
    public class AndroidJavaObject
    {
        protected readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className; Debug.Log("[java] new " + className); }
        public void CallStatic(string method, params object[] args) { Debug.Log("[java] " + className + "." + method + "(" + args.Length + " args)"); }
        public T CallStatic<T>(string method, params object[] args) { CallStatic(method, args); return Make<T>(className + "." + method); }
        public T GetStatic<T>(string field) { Debug.Log("[java] " + className + "." + field); return Make<T>(className + "." + field); }
        static T Make<T>(string what) { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(what) : default(T); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static class JavaVM
    {
        public static int AttachCurrentThread() { Debug.Log("[java] AttachCurrentThread"); return 0; }
    }
}
