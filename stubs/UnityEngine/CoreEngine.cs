// Stand-in for Unity's player loop: frames, lifecycle messages, coroutines, Invoke, Destroy, scenes and serialized-reference placeholders.
//
// Engine API (used by the host and the tests):
//   Engine.RegisterScene(string name, Action build)  a scene builder; SceneManager.LoadScene(name) runs it at the end of the frame.
//   Engine.LoadScene(string name)                    loads a scene now (outside a frame), e.g. the first scene.
//   Engine.Step()                                    runs one frame of FrameTime (1/30 s; deltaTime = FrameTime * timeScale).
//   Engine.Run(float seconds)                        steps that many seconds of frames (unscaled).
//   Engine.RunUntil(Func<bool> cond, float maxSeconds)  steps until cond() holds (checked before each frame); returns cond().
//   Engine.Reset()                                   destroys every object, stops coroutines/invokes, resets time, Random, Input and errors
//                                                    (scene builders stay registered).
//   Engine.FillReferences(Component c)               fills c's unassigned serialized references with placeholders.
//   Engine.NewPlaceholder(string name)               a blank placeholder GameObject (GetComponent<T> adds a filled-in T).
//   Engine.ComponentAdded                            called with each component added or made as a placeholder (not cloned), so the
//                                                    host can add what a scene's objects hold beside it.
//   Engine.RunOnMain(Action body)                    runs game code now inside the main-thread context (use it to press buttons
//                                                    or call handlers between frames, so ContinueWith/await land on the main thread).
//   Engine.Post(Action action)                       queues an action for the start of the next frame.
//   Engine.Errors                                    exceptions thrown by game code during frames (also logged with Debug.LogError).
//   Engine.LogToConsole                              false silences Debug.Log* console output.
//   Engine.QuitRequested                             set by Application.Quit().
//   Engine.ActiveScene                               name of the current scene.
// A frame: queued task continuations, Start, FixedUpdate (fixed step 0.02 s), Update, coroutines, Invoke timers, LateUpdate,
// end-of-frame coroutines, the destroy queue, a pending scene load. It runs as a Task on a main-thread TaskScheduler (and a
// matching SynchronizationContext), so ContinueWith/await inside a frame continue on the caller's thread at the next frame.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Drives frames, lifecycle messages and scenes; see the top of this file.
	/// </summary>
	public static class Engine
	{
		public const float FrameTime = 1f / 30f;
		/// <summary>Blank placeholders in an unset array of art.</summary>
		public const int ArtArrayLength = 8;
		private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static readonly List<Exception> Errors = new List<Exception>();
		public static bool LogToConsole = true;
		public static bool QuitRequested;
		public static string ActiveScene { get; private set; } = "";
		public static Action<Component> ComponentAdded;

		private static readonly Assembly stubs = typeof(Engine).Assembly;
		private static readonly List<GameObject> objects = new List<GameObject>();
		private static readonly List<Component> components = new List<Component>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<Invocation> invokes = new List<Invocation>();
		private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		private static readonly Dictionary<Component, int> placeholderDepth = new Dictionary<Component, int>();
		private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
		private static readonly MainScheduler scheduler = new MainScheduler();
		private static readonly MainContext context = new MainContext();
		private static string pendingScene;
		private static List<KeyValuePair<Component, bool>> built;
		private static int nextOrder;
		private static float fixedAccumulator;
		internal static Thread mainThread;
		internal static bool inFrame;

		private sealed class Invocation
		{
			public MonoBehaviour owner;
			public string name;
			public float due;
			public bool cancelled;
		}

		#region control surface
		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		public static void LoadScene(string name) { RunOnMain(() => LoadSceneNow(name)); }

		public static void Step() { RunOnMain(Frame); }

		public static void Run(float seconds)
		{
			int frames = (int)Math.Round(seconds / FrameTime);
			for (int i = 0; i < frames; i++)
			{
				Step();
			}
		}

		public static bool RunUntil(Func<bool> cond, float maxSeconds)
		{
			int frames = (int)Math.Round(maxSeconds / FrameTime);
			for (int i = 0; i < frames && !cond(); i++)
			{
				Step();
			}
			return cond();
		}

		public static void Reset()
		{
			RunOnMain(() =>
			{
				foreach (GameObject go in objects.ToArray())
				{
					if (go.transform.parentValue == null)
					{
						DestroyNow(go);
					}
				}
			});
			objects.Clear();
			components.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			placeholderDepth.Clear();
			while (posted.TryDequeue(out _))
			{
			}
			pendingScene = null;
			built = null;
			fixedAccumulator = 0f;
			Time.Reset();
			Random.InitState(0);
			Input.Reset();
			Resources.Reset();
			PlayerPrefs.Reset();
			Errors.Clear();
			QuitRequested = false;
			ActiveScene = "";
		}

		/// <summary>
		/// Runs game code now in the main-thread context (TaskScheduler and SynchronizationContext), as a frame does, so its
		/// ContinueWith/await continue at the next frame. Exceptions propagate to the caller.
		/// </summary>
		public static void RunOnMain(Action body)
		{
			SynchronizationContext previous = SynchronizationContext.Current;
			bool wasInFrame = inFrame;
			mainThread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(context);
			inFrame = true;
			try
			{
				Task task = new Task(body);
				task.RunSynchronously(scheduler);
				if (task.IsFaulted)
				{
					ExceptionDispatchInfo.Capture(task.Exception.InnerException).Throw();
				}
			}
			finally
			{
				inFrame = wasInFrame;
				SynchronizationContext.SetSynchronizationContext(previous);
			}
		}

		/// <summary>
		/// Queues an action for the start of the next frame (after the clocks advance); exceptions are logged.
		/// </summary>
		public static void Post(Action action) { posted.Enqueue(action); }

		private sealed class MainScheduler : TaskScheduler
		{
			protected override void QueueTask(Task task) { Post(() => Run(task)); }

			private void Run(Task task)
			{
				TryExecuteTask(task);
				if (task.IsFaulted)
				{
					ReportException(task.Exception.InnerException);
				}
			}

			protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
			{
				return inFrame && Thread.CurrentThread == mainThread && TryExecuteTask(task);
			}

			protected override IEnumerable<Task> GetScheduledTasks() { return null; }
		}

		private sealed class MainContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) { Engine.Post(() => d(state)); }

			public override void Send(SendOrPostCallback d, object state) { d(state); }

			public override SynchronizationContext CreateCopy() { return this; }
		}
		#endregion

		#region frame
		private static void Frame()
		{
			Time.Advance(FrameTime);
			int queued = posted.Count;
			for (int i = 0; i < queued && posted.TryDequeue(out Action action); i++)
			{
				Guard(action);
			}
			Input.BeginFrame();

			Component[] snapshot = components.ToArray();
			foreach (Component c in snapshot)
			{
				if (c is MonoBehaviour mb && !mb.started && mb.awoken && IsRunning(mb))
				{
					mb.started = true;
					if (CallMessage(mb, "Start") is IEnumerator routine && IsRunning(mb))
					{
						StartCoroutine(mb, routine);
					}
				}
			}

			if (Time.timeScale > 0f)
			{
				float deltaTime = Time.deltaTime;
				fixedAccumulator += deltaTime;
				while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
				{
					fixedAccumulator -= Time.fixedDeltaTime;
					Time.deltaTime = Time.fixedDeltaTime;
					SendRunning("FixedUpdate");
				}
				Time.deltaTime = deltaTime;
			}

			SendRunning("Update");
			ResumeCoroutines(false);
			RunInvokes();
			SendRunning("LateUpdate");
			ResumeCoroutines(true);

			for (int i = 0; i < destroyQueue.Count; i++)
			{
				if (destroyQueue[i].Value <= Time.time)
				{
					Object obj = destroyQueue[i].Key;
					destroyQueue.RemoveAt(i--);
					DestroyNow(obj);
				}
			}
			if (pendingScene != null)
			{
				string name = pendingScene;
				pendingScene = null;
				LoadSceneNow(name);
			}
			objects.RemoveAll(o => o.destroyed);
			components.RemoveAll(c => c.destroyed);
			coroutines.RemoveAll(c => c.done);
			invokes.RemoveAll(i => i.cancelled);
		}

		private static bool IsRunning(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.enabledValue && mb.gameObjectValue.activeInHierarchy;
		}

		private static void SendRunning(string message)
		{
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour mb && mb.started && IsRunning(mb) && FindMethod(mb.GetType(), message) != null)
				{
					CallMessage(mb, message);
				}
			}
		}

		private static void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				ReportException(e);
			}
		}

		internal static void ReportException(Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null)
			{
				e = e.InnerException;
			}
			Errors.Add(e);
			Debug.LogException(e);
		}
		#endregion

		#region messages
		private static MethodInfo FindMethod(Type type, string name)
		{
			(Type, string) key = (type, name);
			if (methods.TryGetValue(key, out MethodInfo found))
			{
				return found;
			}
			for (Type t = type; t != null && found == null && t != typeof(Object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(AllInstance))
				{
					if (m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition)
					{
						found = m;
						break;
					}
				}
			}
			methods[key] = found;
			return found;
		}

		/// <summary>
		/// Calls a parameterless message by name (any access level, inherited); exceptions are logged.
		/// </summary>
		internal static object CallMessage(object target, string name)
		{
			MethodInfo m = FindMethod(target.GetType(), name);
			if (m == null)
			{
				return null;
			}
			try
			{
				return m.Invoke(target, null);
			}
			catch (Exception e)
			{
				ReportException(e);
				return null;
			}
		}

		internal static object CallMethod(MonoBehaviour target, string name)
		{
			if (FindMethod(target.GetType(), name) == null)
			{
				Debug.LogError("Trying to call method " + target.GetType().Name + "." + name + " that couldn't be found.");
				return null;
			}
			return CallMessage(target, name);
		}
		#endregion

		#region objects and lifecycle
		internal static void Register(GameObject go)
		{
			objects.Add(go);
			components.Add(go.transform);
		}

		internal static void RegisterTransform(Transform t) { components.Add(t); }

		internal static IEnumerable<GameObject> LiveObjects()
		{
			for (int i = 0; i < objects.Count; i++)
			{
				GameObject go = objects[i];
				if (!go.destroyed && !go.isAsset)
				{
					yield return go;
				}
			}
		}

		internal static Object[] FindObjects(Type type, bool includeInactive)
		{
			List<Object> found = new List<Object>();
			if (typeof(GameObject).IsAssignableFrom(type))
			{
				foreach (GameObject go in LiveObjects())
				{
					if (includeInactive || go.activeInHierarchy)
					{
						found.Add(go);
					}
				}
			}
			else
			{
				for (int i = 0; i < components.Count; i++)
				{
					Component c = components[i];
					if (!c.destroyed && type.IsInstanceOfType(c) && (includeInactive || c.gameObjectValue.activeInHierarchy))
					{
						found.Add(c);
					}
				}
			}
			Type element = typeof(Object).IsAssignableFrom(type) ? type : typeof(Object);
			Object[] result = (Object[])Array.CreateInstance(element, found.Count);
			found.CopyTo(result);
			return result;
		}

		internal static Component AddComponent(GameObject go, Type type, bool fill)
		{
			if (Object.IsNull(go))
			{
				throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform) && !(go.transform is RectTransform))
				{
					go.ReplaceTransform(new RectTransform());
				}
				return go.transform;
			}
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsGenericTypeDefinition)
			{
				Debug.LogError("AddComponent: " + type + " is not a concrete component type.");
				return null;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(go, c);
			ComponentAdded?.Invoke(c);
			fill |= built != null;
			if (fill && (go.isAsset || built == null))
			{
				FillReferences(c);
			}
			if (go.isAsset)
			{
				return c;
			}
			if (built != null)
			{
				built.Add(new KeyValuePair<Component, bool>(c, fill));
			}
			else if (go.activeInHierarchy)
			{
				Activate(c);
			}
			return c;
		}

		private static void Attach(GameObject go, Component c)
		{
			c.gameObjectValue = go;
			c.order = nextOrder++;
			go.components.Add(c);
			if (!go.isAsset)
			{
				components.Add(c);
			}
		}

		/// <summary>
		/// Awake (once), then OnEnable if enabled, for a component whose object is active.
		/// </summary>
		private static void Activate(Component c)
		{
			if (!c.awoken)
			{
				c.awoken = true;
				CallMessage(c, "Awake");
			}
			if (c is Behaviour b && b.enabledValue && !b.enableCalled && !b.destroyed && b.gameObjectValue.activeInHierarchy)
			{
				b.enableCalled = true;
				CallMessage(b, "OnEnable");
			}
		}

		private static void Deactivate(Component c)
		{
			if (c is Behaviour b && b.enableCalled)
			{
				b.enableCalled = false;
				CallMessage(b, "OnDisable");
			}
			if (c is MonoBehaviour mb)
			{
				StopCoroutines(mb, co => true);
			}
		}

		internal static void UpdateEnabled(Behaviour b)
		{
			if (built != null || !b.awoken || b.destroyed || b.gameObjectValue.isAsset || !b.gameObjectValue.activeInHierarchy)
			{
				return;
			}
			if (b.enabledValue && !b.enableCalled)
			{
				b.enableCalled = true;
				CallMessage(b, "OnEnable");
			}
			else if (!b.enabledValue && b.enableCalled)
			{
				b.enableCalled = false;
				CallMessage(b, "OnDisable");
			}
		}

		/// <summary>
		/// Applies a change of active state or parent, then sends Awake/OnEnable/OnDisable to the objects whose
		/// activeInHierarchy changed.
		/// </summary>
		internal static void ChangeActive(GameObject go, Action change)
		{
			if (built != null || go.isAsset)
			{
				change();
				return;
			}
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go, tree);
			bool[] before = new bool[tree.Count];
			for (int i = 0; i < tree.Count; i++)
			{
				before[i] = tree[i].activeInHierarchy;
			}
			change();
			for (int i = 0; i < tree.Count; i++)
			{
				bool after = tree[i].activeInHierarchy;
				if (after == before[i])
				{
					continue;
				}
				foreach (Component c in tree[i].components.ToArray())
				{
					if (c.destroyed)
					{
						continue;
					}
					if (after && tree[i].activeInHierarchy)
					{
						Activate(c);
					}
					else if (!after)
					{
						Deactivate(c);
					}
				}
			}
		}

		private static void CollectTree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.transform.children)
			{
				CollectTree(child.gameObject, list);
			}
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (Object.IsNull(obj))
			{
				return;
			}
			if (obj is GameObject go && go.isAsset || obj is Component c && c.gameObjectValue.isAsset)
			{
				Debug.LogError("Destroying assets is not permitted to avoid data loss.");
				return;
			}
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj))
			{
				return;
			}
			if (obj is GameObject go)
			{
				List<GameObject> tree = new List<GameObject>();
				CollectTree(go, tree);
				go.transform.parentValue?.children.Remove(go.transform);
				go.transform.parentValue = null;
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components.ToArray())
					{
						Deactivate(c);
					}
				}
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components.ToArray())
					{
						Teardown(c);
					}
					g.destroyed = true;
				}
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
			}
			else if (obj is Component comp)
			{
				Deactivate(comp);
				Teardown(comp);
				comp.gameObjectValue.components.Remove(comp);
			}
			else
			{
				obj.destroyed = true;
			}
		}

		private static void Teardown(Component c)
		{
			if (c.destroyed)
			{
				return;
			}
			if (c.awoken && !(c is Transform))
			{
				CallMessage(c, "OnDestroy");
			}
			if (c is MonoBehaviour mb)
			{
				StopCoroutines(mb, co => true);
				CancelInvoke(mb, null);
			}
			c.destroyed = true;
			placeholderDepth.Remove(c);
		}
		#endregion

		#region scenes
		internal static void RequestScene(string name) { pendingScene = name; }

		private static void LoadSceneNow(string name)
		{
			if (!scenes.TryGetValue(name, out Action build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered with Engine.RegisterScene.");
				return;
			}
			foreach (GameObject go in LiveObjects())
			{
				if (go.transform.parentValue == null && !go.dontDestroyOnLoad)
				{
					DestroyNow(go);
				}
			}
			ActiveScene = name;
			List<KeyValuePair<Component, bool>> list = new List<KeyValuePair<Component, bool>>();
			built = list;
			try
			{
				build();
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i].Value && !list[i].Key.destroyed)
					{
						FillReferences(list[i].Key);
					}
				}
			}
			finally
			{
				built = null;
			}
			foreach (KeyValuePair<Component, bool> entry in list)
			{
				Component c = entry.Key;
				if (!c.destroyed && c.gameObjectValue.activeInHierarchy)
				{
					Activate(c);
				}
			}
		}
		#endregion

		#region placeholders
		/// <summary>
		/// A blank placeholder GameObject (with a RectTransform); GetComponent of a type it lacks adds one.
		/// </summary>
		public static GameObject NewPlaceholder(string name)
		{
			GameObject go = new GameObject(name, true);
			go.isPlaceholder = true;
			return go;
		}

		internal static GameObject NewAssetPlaceholder(string name)
		{
			GameObject go = new GameObject(name, true, true);
			go.isPlaceholder = true;
			return go;
		}

		internal static Component AddPlaceholderComponent(GameObject go, Type type)
		{
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.IsGenericTypeDefinition
				|| type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour))
			{
				return null;
			}
			// A blank prefab is one kind of thing: it carries no second game component of the same family (e.g. a tree
			// thing asked whether it is a tombstone thing answers no).
			foreach (Component c in go.GetComponents<Component>())
			{
				if (c.GetType().Assembly != stubs && type.Assembly != stubs && SharedGameBase(c.GetType(), type))
				{
					return null;
				}
			}
			return AddComponent(go, type, true);
		}

		private static bool SharedGameBase(Type a, Type b)
		{
			for (Type t = a.BaseType; t != null && t.Assembly != stubs; t = t.BaseType)
			{
				if (t.IsAssignableFrom(b))
				{
					return true;
				}
			}
			return false;
		}

		private static bool IsSerialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
				&& (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
		}

		/// <summary>
		/// Fills each unassigned serialized reference of c (public or [SerializeField] fields of a UnityEngine.Object type):
		/// a GameObject field gets a child placeholder; a game component type gets the scene's one instance of it (made on a
		/// new root placeholder if absent); an engine component type gets a child placeholder carrying one (a CanvasGroup goes on
		/// c's own object); other asset types get a blank instance when they have a parameterless constructor; abstract types are
		/// left alone. Unset lists, arrays and [Serializable] class fields are filled as the comments below say.
		/// </summary>
		public static void FillReferences(Component c)
		{
			placeholderDepth.TryGetValue(c, out int depth);
			if (depth > 4)
			{
				return;
			}
			for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(AllInstance))
				{
					Type ft = f.FieldType;
					// Unity deserializes an unset list as an empty one. An unset array of art (prefabs, transforms, textures,
					// engine components) gets blank placeholders, enough for the style and slot indices the data uses. Other
					// arrays, game components' among them, stay empty: the scene builders set those the code needs.
					if (IsSerialized(f) && (ft.IsArray || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))) && f.GetValue(c) == null)
					{
						Type et = ft.IsArray ? ft.GetElementType() : null;
						bool art = et != null && (et == typeof(GameObject) || (typeof(Object).IsAssignableFrom(et) && et.Assembly == stubs && !et.IsAbstract));
						Array array = et == null ? null : Array.CreateInstance(et, art ? ArtArrayLength : 0);
						for (int i = 0; array != null && i < array.Length; i++)
						{
							array.SetValue(MakePlaceholder(c, f.Name + "_" + i, et, depth + 1), i);
						}
						f.SetValue(c, array ?? Activator.CreateInstance(ft));
						continue;
					}
					// Unity deserializes an unset string as "", never null.
					if (IsSerialized(f) && ft == typeof(string) && f.GetValue(c) == null)
					{
						f.SetValue(c, "");
						continue;
					}
					// A field of a [Serializable] class is never null after Unity deserializes it.
					if (IsSerialized(f) && ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft != typeof(string) && ft.IsDefined(typeof(SerializableAttribute), false)
						&& !typeof(System.Collections.IEnumerable).IsAssignableFrom(ft) && f.GetValue(c) == null)
					{
						f.SetValue(c, CreateBlank(ft));
						continue;
					}
					if (!IsSerialized(f) || !typeof(Object).IsAssignableFrom(ft) || ft.IsAbstract || ft == typeof(Object)
						|| ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour) || f.GetValue(c) != null)
					{
						continue;
					}
					Object value = MakePlaceholder(c, f.Name, ft, depth + 1);
					if (value != null)
					{
						f.SetValue(c, value);
					}
				}
			}
		}

		private static Object MakePlaceholder(Component owner, string name, Type type, int depth)
		{
			// A field named as a prefab references an asset, not a scene object: it stays out of the scene and its
			// components run nothing until it is instantiated.
			if (name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
			{
				GameObject asset = NewAssetPlaceholder(name);
				return type == typeof(GameObject) ? asset : asset.GetComponent(type);
			}
			if (type == typeof(GameObject))
			{
				return NewChildPlaceholder(owner, name);
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (type.Assembly != stubs)
				{
					Object[] existing = FindObjects(type, true);
					if (existing.Length > 0)
					{
						return existing[0];
					}
					return AddComponent(NewPlaceholder(type.Name), type, true);
				}
				// A panel's CanvasGroup sits on the panel itself, over the buttons it holds.
				GameObject child = type == typeof(CanvasGroup) ? owner.gameObjectValue : NewChildPlaceholder(owner, name);
				if (typeof(Transform).IsAssignableFrom(type))
				{
					return child.transform;
				}
				Component engineComponent = (Component)Activator.CreateInstance(type, true);
				placeholderDepth[engineComponent] = depth;
				Attach(child, engineComponent);
				ComponentAdded?.Invoke(engineComponent);
				if (child.isAsset || built == null)
				{
					FillReferences(engineComponent);
				}
				if (!child.isAsset)
				{
					if (built != null)
					{
						built.Add(new KeyValuePair<Component, bool>(engineComponent, true));
					}
					else if (child.activeInHierarchy)
					{
						Activate(engineComponent);
					}
				}
				return engineComponent;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				ScriptableObject so = ScriptableObject.CreateInstance(type);
				so.name = name;
				return so;
			}
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				Object blank = (Object)Activator.CreateInstance(type, true);
				blank.name = name;
				return blank;
			}
			return null;
		}

		private static GameObject NewChildPlaceholder(Component owner, string name)
		{
			GameObject child = owner.gameObjectValue.isAsset ? NewAssetPlaceholder(name) : NewPlaceholder(name);
			Transform parent = owner.transform;
			child.transform.parentValue = parent;
			parent.children.Add(child.transform);
			return child;
		}
		#endregion

		#region instantiate
		internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			if (Object.IsNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject ?? (original as Component)?.gameObjectValue;
			if (source == null)
			{
				Object copy = (Object)CreateBlank(original.GetType());
				CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Component> made = new List<Component>();
			GameObject clone = CloneTree(source, map, made);
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map, 0);
				}
			}
			clone.name = source.name + "(Clone)";
			Transform ct = clone.transform;
			if (placed)
			{
				ct.localPositionValue = position;
				ct.localRotationValue = rotation;
			}
			else if (parent == null)
			{
				ct.localPositionValue = source.transform.position;
				ct.localRotationValue = source.transform.rotation;
			}
			if (parent != null)
			{
				ct.parentValue = parent;
				parent.children.Add(ct);
				if (placed)
				{
					ct.position = position;
					ct.rotation = rotation;
				}
			}
			if (built != null)
			{
				foreach (Component c in made)
				{
					built.Add(new KeyValuePair<Component, bool>(c, false));
				}
			}
			else if (!clone.isAsset)
			{
				foreach (Component c in made)
				{
					if (!c.destroyed && c.gameObjectValue.activeInHierarchy)
					{
						Activate(c);
					}
				}
			}
			return original is GameObject ? clone : map[original];
		}

		private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<Component> made)
		{
			GameObject clone = new GameObject(source.name, source.transform is RectTransform);
			clone.tag = source.tag;
			clone.layer = source.layer;
			clone.activeSelfValue = source.activeSelfValue;
			clone.isPlaceholder = source.isPlaceholder;
			clone.transform.CopyLocal(source.transform);
			map[source] = clone;
			map[source.transform] = clone.transform;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed)
				{
					continue;
				}
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				Attach(clone, copy);
				if (c is Behaviour b)
				{
					((Behaviour)copy).enabledValue = b.enabledValue;
				}
				map[c] = copy;
				made.Add(copy);
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject childClone = CloneTree(child.gameObject, map, made);
				childClone.transform.parentValue = clone.transform;
				clone.transform.children.Add(childClone.transform);
			}
			return clone;
		}

		private static object CreateBlank(Type type)
		{
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				return Activator.CreateInstance(type, true);
			}
			return RuntimeHelpers.GetUninitializedObject(type);
		}

		/// <summary>
		/// Copies what Unity's Instantiate copies: serialized fields of game types, all fields of engine types; references
		/// into the cloned hierarchy are remapped, lists/arrays/[Serializable] objects copied, engine events made fresh.
		/// </summary>
		private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
				&& t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == stubs;
				foreach (FieldInfo f in t.GetFields(AllInstance))
				{
					if (f.IsInitOnly || f.IsLiteral || (!engine && !IsSerialized(f)))
					{
						continue;
					}
					f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
				}
			}
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null || value is string || value is Delegate || value.GetType().IsValueType)
			{
				return value;
			}
			if (value is Object o)
			{
				return map.TryGetValue(o, out Object mapped) ? mapped : o;
			}
			Type vt = value.GetType();
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(vt.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
				}
				return copy;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(vt);
				foreach (object item in (IList)value)
				{
					copy.Add(CopyValue(item, map, depth));
				}
				return copy;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				IDictionary copy = (IDictionary)Activator.CreateInstance(vt);
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					copy[entry.Key] = CopyValue(entry.Value, map, depth);
				}
				return copy;
			}
			if (vt.Assembly == stubs)
			{
				return vt.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(vt) : value;
			}
			if (vt.IsDefined(typeof(SerializableAttribute), false) && depth < 6 && vt.Assembly != typeof(object).Assembly)
			{
				object copy = CreateBlank(vt);
				CopyFields(value, copy, map, depth + 1);
				return copy;
			}
			return value;
		}
		#endregion

		#region coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (owner.destroyed || !owner.gameObjectValue.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(owner, routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in coroutines)
			{
				if (co.owner == (object)owner && !co.done && match(co))
				{
					co.done = true;
				}
			}
		}

		/// <summary>
		/// Runs a coroutine until its next yield; a nested IEnumerator runs at once, its parent resumes when it ends.
		/// </summary>
		private static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					ReportException(e);
					co.done = true;
					return;
				}
				if (co.done)
				{
					return;
				}
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count == 0)
					{
						co.done = true;
						return;
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				co.wait = current;
				co.yieldFrame = Time.frameCount;
				if (current is WaitForSeconds ws)
				{
					co.resumeAt = Time.time + ws.seconds;
				}
				return;
			}
		}

		private static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done)
				{
					continue;
				}
				if (co.owner.destroyed || !co.owner.gameObjectValue.activeInHierarchy)
				{
					co.done = true;
					continue;
				}
				if ((co.wait is WaitForEndOfFrame) != endOfFrame || (!endOfFrame && co.yieldFrame == Time.frameCount))
				{
					continue;
				}
				if (Ready(co))
				{
					Advance(co);
				}
			}
		}

		private static bool Ready(Coroutine co)
		{
			switch (co.wait)
			{
				case WaitForSeconds _:
					return Time.time >= co.resumeAt;
				case Coroutine other:
					return other.done;
				case CustomYieldInstruction custom:
					try
					{
						return !custom.keepWaiting;
					}
					catch (Exception e)
					{
						ReportException(e);
						co.done = true;
						return false;
					}
				default:
					return true;
			}
		}
		#endregion

		#region invoke
		internal static void AddInvoke(MonoBehaviour owner, string name, float time)
		{
			invokes.Add(new Invocation { owner = owner, name = name, due = Time.time + time });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string name)
		{
			foreach (Invocation i in invokes)
			{
				if (i.owner == (object)owner && (name == null || i.name == name))
				{
					i.cancelled = true;
				}
			}
		}

		private static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (i.cancelled || Time.time < i.due)
				{
					continue;
				}
				if (i.owner.destroyed)
				{
					i.cancelled = true;
					continue;
				}
				i.cancelled = true;
				CallMethod(i.owner, i.name);
			}
		}
		#endregion
	}

	/// <summary>
	/// A running coroutine; yield it to wait until it ends.
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal float resumeAt;
		internal int yieldFrame;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}
	}

	public class YieldInstruction
	{
	}

	/// <summary>
	/// Waits the given seconds of scaled time.
	/// </summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>
	/// A yield instruction that waits while keepWaiting is true (checked once a frame).
	/// </summary>
	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}

	public class MissingReferenceException : Exception
	{
		public MissingReferenceException(string message) : base(message) { }
	}

	/// <summary>
	/// Simulated clocks: each frame advances them by a fixed step.
	/// </summary>
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; private set; }

		internal static void Advance(float step)
		{
			frameCount++;
			realtimeSinceStartup += step;
			deltaTime = step * timeScale;
			time += deltaTime;
		}

		internal static void Reset()
		{
			deltaTime = 0f;
			time = 0f;
			realtimeSinceStartup = 0f;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
		}
	}
}
