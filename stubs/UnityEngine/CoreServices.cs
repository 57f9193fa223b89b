// Stand-in for Unity's Application, SceneManager, PlayerPrefs, Debug, Input, WWW and AndroidJava bridge; the engine is not available here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor, WindowsEditor = 7, IPhonePlayer, Android = 11, LinuxPlayer = 13 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public static class Application
	{
		public static int targetFrameRate = -1;
		public static string loadedLevelName = "";
		/// <summary>
		/// Fixed to Android unless assigned, unlike Unity, where platform is read-only and reports
		/// the player actually running.
		/// </summary>
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static bool isPlaying = true;
		public static string persistentDataPath {
			get {
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".racingfever");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		public static void LoadLevel(string name) { Engine.LoadScene(name); }
		/// <summary>
		/// Only logs the URL, while Unity opens it in the system browser or handler.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
		public static void Quit() { Engine.quitRequested = true; }
	}

	namespace SceneManagement
	{
		public static class SceneManager
		{
			public static void LoadScene(string name) { Engine.LoadScene(name); }
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static bool dirty;
		static string file;

		static Dictionary<string, object> Values {
			get {
				string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (values == null || file != path) {
					file = path;
					values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) : new Dictionary<string, object>();
				}
				return values;
			}
		}
		static T Get<T>(string key, T defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v != null ? (T)Convert.ChangeType(v, typeof(T)) : defaultValue;
		}
		static void Set(string key, object value) { Values[key] = value; dirty = true; }

		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { dirty |= Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); dirty = true; }
		public static void Save() { dirty = true; Flush(); }

		internal static void Flush()
		{
			if (!dirty) return;
			dirty = false;
			File.WriteAllText(file ?? Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonConvert.SerializeObject(Values));
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Log(message); }
		/// <summary>
		/// Keeps only the first stack-trace line, while Unity logs the whole exception with its
		/// trace.
		/// </summary>
		public static void LogException(Exception e) { Log(e.GetType().Name + ": " + e.Message + " " + (e.StackTrace ?? "").Split('\n')[0].Trim()); }
		/// <summary>
		/// Draws nothing, unlike Unity, which shows the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position, deltaPosition;
		public TouchPhase phase;
	}

	public static class Input
	{
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static List<KeyValuePair<KeyCode, bool>> pending = new List<KeyValuePair<KeyCode, bool>>();
		static Dictionary<string, float> axes = new Dictionary<string, float>();
		public static Vector3 acceleration;
		public static Vector3 mousePosition;
		public static List<Touch> touches = new List<Touch>();
		public static int touchCount { get { return touches.Count; } }

		public static void SetKey(KeyCode key, bool pressed) { pending.Add(new KeyValuePair<KeyCode, bool>(key, pressed)); }
		public static void SetAxis(string axis, float value) { axes[axis] = value; }

		internal static void BeginFrame()
		{
			down.Clear(); up.Clear();
			foreach (KeyValuePair<KeyCode, bool> k in pending) {
				if (k.Value && held.Add(k.Key)) down.Add(k.Key);
				if (!k.Value && held.Remove(k.Key)) up.Add(k.Key);
			}
			pending.Clear();
		}

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }
		/// <summary>
		/// An axis never set gives 0 here, while Unity throws an ArgumentException for an axis
		/// missing from its input settings.
		/// </summary>
		public static float GetAxis(string axis) { float v; return axes.TryGetValue(axis, out v) ? v : 0f; }
		public static Touch GetTouch(int index) { return touches[index]; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		RightShift = 303, LeftShift, RightControl, LeftControl,
		Mouse0 = 323, Mouse1, Mouse2,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6,
		JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11
	}

	public sealed class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data { get { return new FormUrlEncodedContent(fields).ReadAsByteArrayAsync().Result; } }
	}

	public class WWW : IDisposable
	{
		static HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		public string url, error;
		public byte[] bytes = new byte[0];
		public bool isDone = true;
		public float progress = 1f;

		public WWW(string url) : this(url, (WWWForm)null) { }
		/// <summary>
		/// Blocks until the request finishes and leaves isDone true, unlike Unity's WWW, which runs
		/// asynchronously and sets isDone when done; failures go into error here instead of being
		/// thrown.
		/// </summary>
		public WWW(string url, WWWForm form)
		{
			this.url = url;
			Debug.Log("WWW " + (form == null ? "GET " : "POST ") + url);
			string target = url;
			string baseUrl = Environment.GetEnvironmentVariable("WWW_BASE_URL");
			if (!string.IsNullOrEmpty(baseUrl)) {
				Uri u = new Uri(url);
				target = baseUrl.TrimEnd('/') + u.PathAndQuery;
			}
			try {
				HttpResponseMessage r = form == null ? client.GetAsync(target).Result : client.PostAsync(target, new FormUrlEncodedContent(form.fields)).Result;
				bytes = r.Content.ReadAsByteArrayAsync().Result;
				if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
			}
			catch (Exception e) {
				error = (e.InnerException ?? e).Message;
			}
		}
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture {
			get {
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}
		/// <summary>
		/// Returns the same readable texture, unlike Unity, whose non-readable texture keeps no CPU
		/// copy.
		/// </summary>
		public Texture2D textureNonReadable { get { return texture; } }
		public void Dispose() { }
	}

	public class AndroidJavaObject : IDisposable
	{
		internal Type type;
		internal object instance;

		protected AndroidJavaObject() { }
		public AndroidJavaObject(string className, params object[] args)
		{
			type = Find(className);
			if (type != null && !(type.IsAbstract && type.IsSealed)) instance = Activator.CreateInstance(type, args);
		}

		static Type Find(string className)
		{
			try { Assembly.Load("Stubs"); } catch (Exception) { }
			return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null);
		}
		internal void Bind(string className) { type = Find(className); }

		object Invoke(object target, BindingFlags flags, string methodName, object[] args)
		{
			// A missing class or method gives null or default here, whereas Unity throws an
			// AndroidJavaException; calls go to .NET types found by reflection, not to Java
			// classes.
			if (type == null) return null;
			MethodInfo m = type.GetMethods(BindingFlags.Public | flags).FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == args.Length);
			if (m == null) return null;
			ParameterInfo[] ps = m.GetParameters();
			object[] converted = args.Select((a, i) => a == null || ps[i].ParameterType.IsInstanceOfType(a) ? a : Convert.ChangeType(a, ps[i].ParameterType)).ToArray();
			try {
				return m.Invoke(target, converted);
			}
			catch (TargetInvocationException e) {
				throw e.InnerException;
			}
		}
		static T As<T>(object v) { return v == null ? default(T) : (T)v; }

		public void Call(string methodName, params object[] args) { Invoke(instance, BindingFlags.Instance, methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return As<T>(Invoke(instance, BindingFlags.Instance, methodName, args)); }
		public void CallStatic(string methodName, params object[] args) { Invoke(null, BindingFlags.Static, methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return As<T>(Invoke(null, BindingFlags.Static, methodName, args)); }
		public T GetStatic<T>(string fieldName)
		{
			FieldInfo f = type == null ? null : type.GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
			return f == null ? default(T) : As<T>(f.GetValue(null));
		}
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { Bind(className); }
	}
}
