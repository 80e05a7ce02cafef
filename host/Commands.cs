// Typed commands that let a person (or a script) do every job: each names a component by its type, optionally `#N` for the
// Nth live one (oldest first), then a path of fields, e.g. `press MainUIManager.button_googlelogin`.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor.Host
{
	/// <summary>
	/// Each line is cut into a verb, an object path and the rest, the path is resolved by
	/// reflection over live objects, and the verb acts on the result; most verbs then run a second
	/// of frames so the game can react.
	/// </summary>
	public class Commands
	{
		/// <summary>
		/// Lets a path step reach public and non-public instance fields and properties alike.
		/// </summary>
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

		/// <summary>
		/// Printed for any verb not listed, so `help` or a typo shows it.
		/// </summary>
		public const string Help = @"commands:
  press Type[#N].field[.field]   invoke a Button's onClick, if a player could (a field path may index a list: .list.0)
  call Type[#N].Method [args]    call a public method (a coroutine is started on its component)
  type Type[#N].field text       set an input field's text
  toggle Type[#N].field on|off   set a Toggle
  tap X Y                        tap the screen at pixel X,Y
  key escape                     press a key (KeyCode name)
  wait SECONDS                   run frames
  show Type[#N].field[.field]    print a value (text, count, active state...)
  scene                          print the scene's objects
  quit";

		/// <summary>
		/// Receives replies, shown values and error lines; Main passes Console.Out.
		/// </summary>
		readonly TextWriter output;

		public Commands(TextWriter output)
		{
			this.output = output;
		}

		/// <summary>Runs one command line in the game's main-thread context; returns false on quit.</summary>
		public bool Run(string line)
		{
			bool goOn = true;
			// goOn stays true unless the callback sets it, so only `quit` makes Run return false.
			Engine.RunOnMain(() => goOn = RunCommand(line));
			return goOn;
		}

		bool RunCommand(string line)
		{
			// At most three words, so the last keeps its spaces: `type A.f hello world` gives
			// words[2] = "hello world". Blank lines and lines starting with # are skipped, which
			// lets a script file hold comments.
			string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
			{
				return true;
			}
			try
			{
				switch (words[0])
				{
					case "quit":
						return false;
					case "wait":
						// Parsed with the invariant culture, so "0.5" reads the same on every
						// machine; wait returns before the extra second below.
						Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
						return true;
					case "press":
						// A path that resolves to anything but a Button throws
						// InvalidCastException, which is reported as a typing error.
						Button button = (Button)Resolve(words[1]);
						// A player can't press a disabled button either, nor one hidden or under a CanvasGroup that takes no taps.
						if (!button.interactable)
						{
							output.WriteLine("disabled: " + words[1]);
							return true;
						}
						if (!Reachable(button))
						{
							output.WriteLine("hidden: " + words[1]);
							return true;
						}
						// The break, not a return, leads to the one-second run after the switch.
						button.onClick.Invoke();
						break;
					case "call":
						// Arguments are split on single spaces, and their count picks the
						// overload.
						Call(words[1], words.Length > 2 ? words[2].Split(' ') : new string[0]);
						break;
					case "type":
						object field = Resolve(words[1]);
						// `type` with no text empties the field.
						string text = words.Length > 2 ? words[2] : "";
						if (field is TMP_InputField tmp)
						{
							tmp.text = text;
						}
						else
						{
							((InputField)field).text = text;
						}
						break;
					// Any word other than "on", or none, switches the Toggle off.
					case "toggle":
						((Toggle)Resolve(words[1])).isOn = words[2] == "on";
						break;
					case "tap":
						Input.SimulateTap(new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0));
						break;
					case "key":
						// KeyCode names are matched ignoring case, so `escape` finds Escape.
						Input.SimulateKeyPress((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
						break;
					case "show":
						// `show` returns at once, so reading a value runs no frames.
						output.WriteLine(Describe(Resolve(words[1])));
						return true;
					case "scene":
						output.WriteLine("scene " + Engine.ActiveScene);
						// Root objects are the transforms with no parent; Transform is left out of
						// each object's component list.
						foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject))
						{
							output.WriteLine("  " + go.name + (go.activeSelf ? "" : " (inactive)") + ": "
								+ string.Join(", ", go.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name)));
						}
						return true;
					default:
						output.WriteLine(Help);
						return true;
				}
			}
			catch (Exception e)
			{
				// method.Invoke in Call wraps the called method's exception, so the inner one is
				// reported.
				Exception thrown = e is TargetInvocationException ? e.InnerException : e;
				output.WriteLine("error: " + thrown.Message);
				// A mistyped command is the typist's; anything else was thrown by the game's code, as a frame's would be.
				if (!(thrown is ArgumentException || thrown is InvalidCastException || thrown is FormatException))
				{
					Engine.Errors.Add(thrown);
				}
				return true;
			}
			// Let the game answer: the request, its reply and the screens it opens.
			Engine.Run(1f);
			return true;
		}

		void Call(string path, string[] args)
		{
			// The last dot splits target from method: `LobbyUIManager.panel_hire.Open` resolves
			// `LobbyUIManager.panel_hire` and calls `Open`.
			int dot = path.LastIndexOf('.');
			object target = Resolve(path.Substring(0, dot));
			string name = path.Substring(dot + 1);
			// The first public instance method with that name and argument count is taken;
			// same-count overloads are not told apart.
			MethodInfo method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length)
				?? throw new ArgumentException(target.GetType().Name + " has no public " + name + " of " + args.Length + " arguments");
			object[] values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
			object result = method.Invoke(target, values);
			// A returned IEnumerator is started as a coroutine on the target, which must be a
			// MonoBehaviour.
			if (result is IEnumerator routine)
			{
				((MonoBehaviour)target).StartCoroutine(routine);
			}
			else if (result != null)
			{
				output.WriteLine(Describe(result));
			}
		}

		/// <summary>
		/// A button counts as hidden when its object is inactive in the hierarchy, or when it or
		/// any ancestor carries a CanvasGroup that does not block raycasts.
		/// </summary>
		static bool Reachable(Button button)
		{
			if (!button.gameObject.activeInHierarchy)
			{
				return false;
			}
			for (Transform t = button.transform; t != null; t = t.parent)
			{
				if (t.gameObject.GetComponents<CanvasGroup>().Any(g => !g.blocksRaycasts))
				{
					return false;
				}
			}
			return true;
		}

		static object Convert(string value, Type type)
		{
			if (type.IsEnum)
			{
				// Enum arguments are matched by exact name or by number.
				return Enum.Parse(type, value);
			}
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		/// <summary>Type[#N] then fields, properties or list indices, e.g. LobbyUIManager.panel_hire.gameObject, UnitInfoPanel.emptySlots.0.button.</summary>
		public static object Resolve(string path)
		{
			// In `UnitInfoPanel#1.emptySlots.0`, the head is split on '#' into the type and the
			// index 1.
			string[] parts = path.Split('.');
			string[] head = parts[0].Split('#');
			// The type is looked up in the EllaLor namespace first, then UnityEngine, in every
			// loaded assembly.
			Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("EllaLor." + head[0]) ?? a.GetType("UnityEngine." + head[0]))
				.FirstOrDefault(t => t != null) ?? throw new ArgumentException("no component type " + head[0]);
			// FindObjectsOfTypeAll also returns inactive objects, and sorting by instance ID gives
			// #N its order.
			UnityEngine.Object[] found = Resources.FindObjectsOfTypeAll(type).OrderBy(o => o.GetInstanceID()).ToArray();
			int index = head.Length > 1 ? int.Parse(head[1]) : 0;
			if (index >= found.Length)
			{
				throw new ArgumentException(found.Length + " live " + head[0]);
			}
			object value = found[index];
			foreach (string part in parts.Skip(1))
			{
				// A numeric step indexes only a list; on anything else it is taken as a member
				// name.
				if (value is IList list && int.TryParse(part, out int i))
				{
					value = list[i];
					continue;
				}
				Type t = value.GetType();
				FieldInfo field = t.GetField(part, Members);
				// A field hides a property of the same name.
				PropertyInfo property = field == null ? t.GetProperty(part, Members) : null;
				if (field == null && property == null)
				{
					throw new ArgumentException(t.Name + " has no " + part);
				}
				value = field != null ? field.GetValue(value) : property.GetValue(value);
			}
			return value;
		}

		static string Describe(object value)
		{
			// Cases are tried in order, so text widgets show their text and collections only their
			// count.
			switch (value)
			{
				case null: return "null";
				case TMP_Text t: return t.text;
				case Text t: return t.text;
				case TMP_InputField f: return f.text;
				case InputField f: return f.text;
				case Toggle t: return t.isOn ? "on" : "off";
				case Button b: return b.interactable ? "enabled" : "disabled";
				case GameObject go: return go.activeInHierarchy ? "active" : "inactive";
				case string s: return s;
				case ICollection c: return c.Count + " entries";
				default: return value.ToString();
			}
		}
	}
}
