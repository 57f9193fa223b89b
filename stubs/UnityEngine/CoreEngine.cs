// Stand-in for Unity's player loop: frames on a simulated clock, life-cycle messages, coroutines, Invoke, Destroy and scene loads; the engine is not available here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal class Invocation { public MonoBehaviour owner; public string method; public float at; public float repeat; }
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Invocation> invokes = new List<Invocation>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<MonoBehaviour> starting = new List<MonoBehaviour>();
		static List<Object> doomed = new List<Object>();
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		internal static bool building;
		static string pendingScene;
		public static Action<string> sceneLoader;
		public static bool quitRequested;

		public static IEnumerable<GameObject> Objects { get { return objects.Where(g => !g.destroyed); } }

		public static void LoadScene(string name) { pendingScene = name; }

		public static void LoadSceneNow(string name)
		{
			pendingScene = null;
			foreach (GameObject g in objects.Where(o => o.transform.parent == null && !o.keep).ToArray()) DestroyNow(g);
			Application.loadedLevelName = name;
			if (sceneLoader != null) sceneLoader(name);
		}

		public static void Run(float seconds)
		{
			int frames = Mathf.Max(1, Mathf.CeilToInt(seconds / Time.frameStep));
			for (int i = 0; i < frames && !quitRequested; i++) Step();
		}

		/// <summary>
		/// No FixedUpdate is sent and no physics step runs here; 2D trigger messages come from
		/// Triggers, after Update and coroutines, whereas Unity reports them from its physics step,
		/// which runs before Update.
		/// </summary>
		public static void Step()
		{
			Input.BeginFrame();
			Time.Advance();
			for (int i = 0; i < starting.Count; i++) {
				MonoBehaviour b = starting[i];
				if (b.started || b.destroyed || !b.isActiveAndEnabled) continue;
				b.started = true;
				Call(b, "Start", null);
			}
			starting.RemoveAll(b => b.started || b.destroyed);
			Message("Update");
			foreach (Invocation i in invokes.ToArray()) {
				if (i.at > Time.time || !invokes.Contains(i)) continue;
				if (!i.owner) { invokes.Remove(i); continue; }
				if (i.repeat > 0) i.at += i.repeat; else invokes.Remove(i);
				Call(i.owner, i.method, null);
			}
			RunCoroutines(false);
			Triggers();
			Message("LateUpdate");
			GUI.BeginFrame();
			Message("OnGUI");
			RunCoroutines(true);
			foreach (Object o in doomed.ToArray()) DestroyNow(o);
			doomed.Clear();
			PlayerPrefs.Flush();
			if (pendingScene != null) LoadSceneNow(pendingScene);
		}

		static HashSet<KeyValuePair<BoxCollider2D, BoxCollider2D>> touching = new HashSet<KeyValuePair<BoxCollider2D, BoxCollider2D>>();

		/// <summary>
		/// Any enabled pair where one box is a trigger reports here, even with no Rigidbody2D on
		/// either object, which Unity requires for trigger messages; layers are not consulted, and
		/// the overlap test uses axis-aligned boxes that ignore rotation.
		/// </summary>
		static void Triggers()
		{
			BoxCollider2D[] boxes = FindObjects(typeof(BoxCollider2D)).Cast<BoxCollider2D>().Where(b => b.enabled).ToArray();
			foreach (BoxCollider2D a in boxes)
				foreach (BoxCollider2D b in boxes) {
					if (a.GetInstanceID() >= b.GetInstanceID() || !(a.isTrigger || b.isTrigger)) continue;
					KeyValuePair<BoxCollider2D, BoxCollider2D> pair = new KeyValuePair<BoxCollider2D, BoxCollider2D>(a, b);
					bool now = a.box.Overlaps(b.box);
					if (now == touching.Contains(pair)) continue;
					if (now) touching.Add(pair); else touching.Remove(pair);
					Send(a.gameObject, now ? "OnTriggerEnter2D" : "OnTriggerExit2D", b);
					Send(b.gameObject, now ? "OnTriggerEnter2D" : "OnTriggerExit2D", a);
				}
		}

		public static void Away(float seconds)
		{
			foreach (MonoBehaviour b in Behaviours()) if (b.isActiveAndEnabled) Call(b, "OnApplicationPause", true);
			Time.realtimeSinceStartup += seconds;
			foreach (MonoBehaviour b in Behaviours()) if (b.isActiveAndEnabled) Call(b, "OnApplicationPause", false);
		}

		static IEnumerable<MonoBehaviour> Behaviours()
		{
			return objects.ToArray().SelectMany(g => g.components.ToArray()).OfType<MonoBehaviour>();
		}

		static void Message(string name)
		{
			foreach (MonoBehaviour b in Behaviours())
				if (b.started && b.isActiveAndEnabled && !b.destroyed) Call(b, name, null);
		}

		internal static MethodInfo Method(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
			methods[key] = m;
			return m;
		}

		internal static void Call(Component c, string name, object arg)
		{
			MethodInfo m = Method(c.GetType(), name);
			if (m == null) return;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new[] { arg != null && !ps[0].ParameterType.IsInstanceOfType(arg) ? Convert.ChangeType(arg, ps[0].ParameterType) : arg };
			try {
				object r = m.Invoke(c, args);
				if (r is IEnumerator) StartCoroutine((MonoBehaviour)c, (IEnumerator)r);
			}
			catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
		}

		internal static void Send(GameObject g, string name, object arg)
		{
			if (!g.activeInHierarchy) return;
			foreach (Component c in g.components.ToArray())
				if (c is MonoBehaviour) Call(c, name, arg);
		}

		internal static void Created(Component c)
		{
			if (!c.go.activeInHierarchy) return;
			Wake(c);
		}

		static void Wake(Component c)
		{
			if (!(c is MonoBehaviour) || c.destroyed) return;
			if (!c.awoken) { c.awoken = true; Call(c, "Awake", null); }
			if (((Behaviour)c).isEnabled && c.go.activeInHierarchy && !c.destroyed) {
				Call(c, "OnEnable", null);
				if (!c.started) starting.Add((MonoBehaviour)c);
			}
		}

		public static void Activate(IEnumerable<GameObject> built)
		{
			foreach (GameObject g in built.ToArray())
				if (g.activeInHierarchy)
					foreach (Component c in g.components.ToArray()) Wake(c);
		}

		internal static void ActiveChanged(GameObject g, bool nowActive)
		{
			foreach (GameObject o in g.Tree(true).ToArray()) {
				if (o != g && !o.active) continue;
				foreach (Component c in o.components.ToArray()) {
					if (!(c is MonoBehaviour)) continue;
					if (nowActive) Wake(c);
					else {
						if (((Behaviour)c).isEnabled && c.awoken) Call(c, "OnDisable", null);
						StopCoroutines((MonoBehaviour)c, x => true);
					}
				}
			}
		}

		internal static void EnabledChanged(Behaviour b, bool value)
		{
			if (!(b is MonoBehaviour)) return;
			if (value) Wake(b); else if (b.awoken) Call(b, "OnDisable", null);
		}

		internal static Transform TransformOf(Object o)
		{
			if (o is GameObject) return ((GameObject)o).transform;
			if (o is Component) return ((Component)o).transform;
			return null;
		}

		internal static bool IsEngineType(Type t) { return t.Assembly == typeof(Engine).Assembly || t.Assembly.GetName().Name == "Stubs"; }

		internal static Component ReplaceTransform(GameObject g, Type type)
		{
			Transform old = g.transform;
			if (old.GetType() == type) return old;
			Transform t = (Transform)Activator.CreateInstance(type);
			t.go = g;
			t.localPosition = old.localPosition; t.localRotation = old.localRotation; t.localScale = old.localScale;
			t.parentTransform = old.parentTransform;
			if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = t;
			t.children = old.children;
			foreach (Transform c in t.children) c.parentTransform = t;
			g.components[0] = t;
			return t;
		}

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			if (type == typeof(GameObject)) return Objects.Where(g => g.activeInHierarchy).Cast<Object>();
			return Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(c => type.IsInstanceOfType(c) && !c.destroyed).Cast<Object>();
		}

		internal static GameObject Find(string name)
		{
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			GameObject root = Objects.FirstOrDefault(g => g.activeInHierarchy && g.name == (slash < 0 ? path : path.Substring(0, slash)) && (slash < 0 || g.transform.parent == null));
			if (root == null || slash < 0) return root;
			Transform t = root.transform.Find(path.Substring(slash + 1));
			return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
		}

		internal static void Destroy(Object o)
		{
			if (!ReferenceEquals(o, null)) doomed.Add(o);
		}

		internal static void DestroyNow(Object o)
		{
			if (ReferenceEquals(o, null) || o.destroyed) return;
			if (o is Transform) o = ((Transform)o).gameObject;
			if (o is GameObject) {
				GameObject g = (GameObject)o;
				foreach (Transform child in g.transform.children.ToArray()) DestroyNow(child.gameObject);
				bool wasActive = g.activeInHierarchy;
				foreach (Component c in g.components.ToArray()) Dispose(c, wasActive);
				if (g.transform.parentTransform != null) g.transform.parentTransform.children.Remove(g.transform);
				objects.Remove(g);
			}
			else if (o is Component) {
				Component c = (Component)o;
				Dispose(c, c.go.activeInHierarchy);
				c.go.components.Remove(c);
			}
			o.destroyed = true;
		}

		static void Dispose(Component c, bool wasActive)
		{
			if (c is MonoBehaviour && c.awoken) {
				if (wasActive && ((Behaviour)c).isEnabled) Call(c, "OnDisable", null);
				Call(c, "OnDestroy", null);
				StopCoroutines((MonoBehaviour)c, x => true);
				invokes.RemoveAll(i => i.owner == c);
			}
			c.destroyed = true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { owner = owner, routine = routine };
			co.stack.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (Coroutine c in coroutines.Where(c => c.owner == owner && which(c)).ToArray()) {
				c.done = true;
				coroutines.Remove(c);
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.done || c.endOfFrame != endOfFrame) continue;
				if (!c.owner) { c.done = true; coroutines.Remove(c); continue; }
				if (c.resumeFrame > Time.frameCount || c.waitUntil > Time.time) continue;
				if (c.waitingFor != null && !c.waitingFor.done) continue;
				Advance(c);
			}
		}

		static void Advance(Coroutine co)
		{
			co.endOfFrame = false; co.waitingFor = null; co.waitUntil = 0;
			while (co.stack.Count > 0 && !co.done) {
				IEnumerator top = co.stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				}
				catch (Exception e) {
					Debug.LogException(e);
					more = false;
					co.stack.Clear();
				}
				if (!more) {
					if (co.stack.Count > 0) co.stack.Pop();
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
				co.resumeFrame = Time.frameCount + 1;
				if (y is WaitForSeconds) co.waitUntil = Time.time + ((WaitForSeconds)y).seconds;
				else if (y is WaitForEndOfFrame) { co.endOfFrame = true; co.resumeFrame = 0; }
				else if (y is Coroutine) co.waitingFor = (Coroutine)y;
				return;
			}
			co.done = true;
			coroutines.Remove(co);
		}

		internal static Object Clone(Object original, Transform parent)
		{
			if (original is GameObject || original is Component) {
				GameObject src = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
				Dictionary<Object, Object> map = new Dictionary<Object, Object>();
				bool was = building;
				building = true;
				GameObject copy = CopyTree(src, map);
				building = was;
				copy.name = src.name + "(Clone)";
				if (parent != null) copy.transform.SetParent(parent, false);
				foreach (KeyValuePair<Object, Object> pair in map)
					if (pair.Key is Component) CopyFields((Component)pair.Key, (Component)pair.Value, map);
				if (!building) {
					foreach (GameObject g in copy.Tree(true)) foreach (Component c in g.components) FillPlaceholders(c);
					Activate(copy.Tree(true));
				}
				return map[original];
			}
			Object o = (Object)original.GetType().GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
			o.name = original.name + "(Clone)";
			return o;
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(src.name, false) { tag = src.tag, layer = src.layer, active = src.active, isPlaceholder = src.isPlaceholder };
			map[src] = g;
			if (src.transform is RectTransform) ReplaceTransform(g, typeof(RectTransform));
			map[src.transform] = g.transform;
			foreach (Component c in src.components.Skip(1)) map[c] = g.Attach((Component)Activator.CreateInstance(c.GetType(), true));
			foreach (Transform child in src.transform.children) CopyTree(child.gameObject, map).transform.SetParent(g.transform, false);
			return g;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour) ((Behaviour)to).isEnabled = ((Behaviour)from).isEnabled;
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.Name == "parentTransform" || f.Name == "children") continue;
					if (!IsEngineType(t) && !Serialized(f)) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map));
				}
		}

		internal static bool Serialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			Object o = v as Object;
			if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			Type t = v.GetType();
			if (t.IsArray) {
				Array a = (Array)v, r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map), i);
				return r;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList r = (IList)Activator.CreateInstance(t);
				foreach (object x in (IList)v) r.Add(CopyValue(x, map));
				return r;
			}
			if (t.IsClass && t.IsSerializable && t != typeof(string) && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null) {
				object r = Activator.CreateInstance(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					f.SetValue(r, CopyValue(f.GetValue(v), map));
				return r;
			}
			return v;
		}

		internal static void FillPlaceholders(Component c) { Data.FillPlaceholders(c); }
	}

	public static class Time
	{
		/// <summary>
		/// These are plain fields moved forward by Advance at frameStep per frame,
		/// realtimeSinceStartup included, and Away adds to realtimeSinceStartup alone; in Unity
		/// they are read-only, and realtimeSinceStartup follows the wall clock.
		/// </summary>
		public static float time, deltaTime, unscaledDeltaTime, realtimeSinceStartup;
		public static float timeScale = 1f;
		/// <summary>
		/// captureFramerate is never read here; in Unity a nonzero value sets each frame's time
		/// step to its reciprocal, which this clock does anyway with targetFrameRate, or with 30
		/// frames a second when that value is not above zero.
		/// </summary>
		public static int frameCount, captureFramerate;
		internal static float frameStep { get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30); } }

		internal static void Advance()
		{
			frameCount++;
			unscaledDeltaTime = frameStep;
			deltaTime = frameStep * timeScale;
			time += deltaTime;
			realtimeSinceStartup += unscaledDeltaTime;
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done, endOfFrame;
		internal int resumeFrame;
		internal float waitUntil;
		internal Coroutine waitingFor;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
}
