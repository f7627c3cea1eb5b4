using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Object = UnityEngine.Object;
using UIE = UnityEngine.UIElements;

namespace Player
{
    /// <summary>
    /// Plays the Unity player's part for Assembly-CSharp: the [RuntimeInitializeOnLoadMethod] hooks in the
    /// player's order, the scene (by name, or components added as a scene file would hold them), then
    /// frames and a person's input, one command a line.
    /// </summary>
    public sealed class UnityPlayer
    {
        public const string FirstScene = "LoginScene";
        public const string FirstScreen = "Script.LoginFolder.Server";

        private readonly TextWriter _out;
        private static readonly Assembly Scripts = Assembly.Load("Assembly-CSharp");

        public UnityPlayer(TextWriter output) { _out = output; }

        /// <summary>The objects that --add made, by type name.</summary>
        public Dictionary<string, Component> Added { get; } = new Dictionary<string, Component>();
        public bool Quit { get; private set; }
        /// <summary>The file that keeps PlayerPrefs between runs (the Player's; tests keep them in memory).</summary>
        public string PlayerPrefsFile { get; set; }
        public int ExitCode => Engine.Exceptions.Count > 0 ? 1 : 0;

        public int Run(string[] args, TextReader input)
        {
            try
            {
                Start(args);
                string line;
                while (!Quit && !Application.QuitRequested && (line = input.ReadLine()) != null) Execute(line);
                if (!Quit) Execute("show");
            }
            catch (Exception ex)
            {
                Engine.Exceptions.Add(ex);
                _out.WriteLine("[Exception] " + ex);
            }
            // The player writes its PlayerPrefs when it quits.
            PlayerPrefs.Save();
            return ExitCode;
        }

        public void Start(params string[] args)
        {
            Engine.Reset();
            if (PlayerPrefsFile != null) Engine.KeepPlayerPrefs(PlayerPrefsFile);
            Wiring.Clear();
            Engine.Output = _out.WriteLine;
            Engine.ExceptionReported = ex => _out.WriteLine("[Exception] " + ex);
            string scene = null;
            var adds = new List<string>();
            var fields = new List<string>();
            // A second --scene NAME starts what a scene that the app loads later holds: its --adds are put in each
            // time the app loads it, as its scene file would be.
            var later = new Dictionary<string, List<string>>();
            var current = adds;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : throw new ArgumentException(args[i] + " needs a value");
                switch (args[i])
                {
                    case "--scene": if (scene == null) scene = value; else later[value] = current = new List<string>(); break;
                    case "--add": current.Add(value); break;
                    case "--field": fields.Add(value); break;
                    default: throw new ArgumentException("unknown argument " + args[i]);
                }
                i++;
            }
            if (scene == null && adds.Count == 0)
            {
                // The first screen with the values its scene holds: the sign-in path and the scene it opens.
                scene = FirstScene; adds.Add(FirstScreen);
                fields.Insert(0, FirstScreen + ".loginUrl=https://apiservice.example/oauth/token");
                fields.Insert(1, FirstScreen + ".sceneName=MenuScene");
            }

            Engine.MissingPrefab = (path, type) => BlankPrefab(path, type, fields);
            bool firstLoaded = false;
            SceneManager.sceneLoaded += (loaded, mode) => { if (firstLoaded && later.TryGetValue(loaded.name, out var parts)) { foreach (var type in parts) Add(type, fields); Wire(); } };
            foreach (var stage in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                         RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
                Engine.RunInitializeHooks(Scripts, stage);
            Engine.LoadScene(scene ?? "Scene");
            firstLoaded = true;
            foreach (var type in adds) Add(type, fields);
            Wire();
            Engine.RunInitializeHooks(Scripts, RuntimeInitializeLoadType.AfterSceneLoad);
            Engine.Step(1);
        }

        private static Type FindType(string name) =>
            Scripts.GetType(name) ?? typeof(Engine).Assembly.GetType(name)
            ?? Scripts.GetTypes().FirstOrDefault(t => t.Name == name) 
            ?? typeof(Engine).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t))
            ?? throw new ArgumentException("no type " + name);

        // As a scene file would: the component on its own object (TYPE@NAME: beside the components of the object
        // NAME, as a scene puts several on one object), its serialized values set before Awake.
        private Component Add(string typeName, List<string> fields, string prefab = null)
        {
            // PARENT/TYPE: the component goes on PARENT's child of the type's name (the blank that a field of
            // PARENT made, or a new one), as a scene nests a panel's parts.
            int slash = typeName.LastIndexOf('/'), at = typeName.IndexOf('@');
            var type = FindType(at < 0 ? typeName.Substring(slash + 1) : typeName.Substring(0, at));
            var parent = slash < 0 || at >= 0 ? null : Find(typeName.Substring(0, slash)).transform;
            var go = prefab != null ? new GameObject(prefab) : at >= 0 ? FindOrMake(typeName.Substring(at + 1)) : parent?.Find(type.Name)?.gameObject ?? new GameObject(type.Name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(false);
            if (IsUi(type)) go.AddComponent<RectTransform>();
            var component = go.AddComponent(type);
            // A renderer that a scene holds is drawn with a material, as a placeholder renderer is.
            if (component is Renderer drawn && drawn.sharedMaterial == null) drawn.sharedMaterial = new Material(Shader.Find("Standard")) { name = go.name };
            if (prefab == null) Added[typeName] = component;
            var empty = new HashSet<string>();
            var settings = new List<(FieldInfo row, string member, string value)>();
            foreach (var f in fields)
            {
                int eq = f.IndexOf('=');
                int dot = eq < 0 ? -1 : f.LastIndexOf('.', eq);
                if (dot < 0) throw new ArgumentException("--field wants TYPE.field=VALUE, not " + f);
                var owner = f.Substring(0, dot);
                object target = component;
                // A struct row is a copy: what is set in it is written back into its array, list or field.
                Action writeBack = null;
                if (owner != typeName && owner != type.Name)
                {
                    // TYPE.row.field or TYPE.rows[N].field: a field of a [Serializable] row that the component holds (an
                    // array or list of rows grows to hold row N), as the Inspector draws it.
                    string path = owner.StartsWith(typeName + ".") ? owner.Substring(typeName.Length + 1) : owner.StartsWith(type.Name + ".") ? owner.Substring(type.Name.Length + 1) : null;
                    // TYPE.ref.rows[N].member=VALUE: a path through the asset that a reference points at (its lists of rows
                    // and of other assets), set once the placeholders stand.
                    var asset = Serializer.SerializedFields(type).FirstOrDefault(x => path != null && path.StartsWith(x.Name + "."));
                    if (asset != null && typeof(ScriptableObject).IsAssignableFrom(asset.FieldType))
                    { settings.Add((asset, path.Substring(asset.Name.Length + 1) + "." + f.Substring(dot + 1, eq - dot - 1), f.Substring(eq + 1))); continue; }
                    // TYPE.group.rows[N].field: the rows sit in a [Serializable] group that the component holds.
                    object holder = component;
                    for (int d; path != null && (d = path.IndexOf('.')) > 0 && (path.IndexOf('[') < 0 || d < path.IndexOf('['));)
                    {
                        var group = Serializer.SerializedFields(holder.GetType()).FirstOrDefault(x => x.Name == path.Substring(0, d));
                        if (group == null || group.FieldType.IsValueType || (holder = group.GetValue(holder)) == null) { path = null; holder = component; }
                        else path = path.Substring(d + 1);
                    }
                    int bracket = path == null ? -1 : path.IndexOf('[');
                    var row = path == null ? null : SerializedMember(holder, bracket < 0 ? path : path.Substring(0, bracket));
                    if (row != null && bracket < 0 && holder == component && typeof(Object).IsAssignableFrom(row.FieldType)) { settings.Add((row, f.Substring(dot + 1, eq - dot - 1), f.Substring(eq + 1))); continue; }
                    if (row == null || (target = row.GetValue(holder)) == null) continue;
                    if (bracket >= 0 && target is Array rows)
                    {
                        int n = int.Parse(path.Substring(bracket + 1).TrimEnd(']'), CultureInfo.InvariantCulture);
                        if (n >= rows.Length)
                        {
                            var grown = Array.CreateInstance(rows.GetType().GetElementType(), n + 1);
                            rows.CopyTo(grown, 0);
                            for (int i = rows.Length; i <= n; i++) grown.SetValue(NewRow(grown.GetType().GetElementType()), i);
                            row.SetValue(holder, rows = grown);
                        }
                        target = rows.GetValue(n);
                        var boxed = target; var array = rows;
                        writeBack = () => array.SetValue(boxed, n);
                    }
                    else if (bracket >= 0 && target is IList list && !typeof(Object).IsAssignableFrom(list.GetType().GetGenericArguments()[0]))
                    {
                        // A list of rows grows the same way.
                        int n = int.Parse(path.Substring(bracket + 1).TrimEnd(']'), CultureInfo.InvariantCulture);
                        while (list.Count <= n) list.Add(NewRow(list.GetType().GetGenericArguments()[0]));
                        target = list[n];
                        var boxed = target;
                        writeBack = () => list[n] = boxed;
                    }
                    else { var boxed = target; writeBack = () => row.SetValue(holder, boxed); }
                    // A component in a row of references (a slider of the panel) takes its values as the Inspector shows them.
                    if (target == null || target is Object && !(target is Component)) continue;
                }
                var field = Serializer.SerializedFields(target.GetType()).FirstOrDefault(x => x.Name == f.Substring(dot + 1, eq - dot - 1));
                // TYPE.tag=TAG and TYPE.position=(X,Y,Z): the object's tag and place, as the scene gives a camera
                // "MainCamera" and sets it back from what it sees.
                if (field == null && target == component && f.Substring(dot + 1, eq - dot - 1) == "tag") { go.tag = f.Substring(eq + 1); continue; }
                if (field == null && target == component && f.Substring(dot + 1, eq - dot - 1) == "position") { go.transform.position = (Vector3)Parse(f.Substring(eq + 1), typeof(Vector3), go); continue; }
                // An engine component's setting that Unity serializes behind a property (a filter's mesh): set through it.
                // A script's event property takes its wiring the same way.
                if (field == null && target == component && type.GetProperty(f.Substring(dot + 1, eq - dot - 1)) is PropertyInfo setting && setting.CanWrite
                    && (type.Assembly == typeof(Engine).Assembly || IsEvent(setting.PropertyType)))
                { setting.SetValue(component, Parse(f.Substring(eq + 1), setting.PropertyType, go)); continue; }
                field = field ?? throw new ArgumentException("no serialized field " + f.Substring(0, eq));
                // "null": the scene's slot is left empty, so no blank fills it.
                if (f.Substring(eq + 1) == "null" && typeof(Object).IsAssignableFrom(field.FieldType)) { if (target == component) empty.Add(field.Name); continue; }
                field.SetValue(target, Parse(f.Substring(eq + 1), field.FieldType, go));
                if (target.GetType().IsValueType) writeBack?.Invoke();
            }
            FillPlaceholders(component, go, 0, empty);
            // TYPE.ref.member=VALUE: a setting of the object that a reference points at (a line's point count, a
            // slider's range), as the scene holds it; set once the placeholders stand, before Awake.
            foreach (var (row, path, value) in settings)
            {
                if (!(row.GetValue(component) is Object asset)) continue;
                object target = asset;
                var steps = path.Split('.');
                var chain = new List<(object holder, string step)>();
                foreach (var step in steps.Take(steps.Length - 1)) { chain.Add((target, step)); target = Member(target, step); }
                string member = steps[steps.Length - 1];
                // A member the component lacks is its object's place (a camera's position).
                if (target is Component part && target.GetType().GetMember(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Length == 0) target = part.transform;
                var property = target.GetType().GetProperty(member, BindingFlags.Instance | BindingFlags.Public);
                var field = target.GetType().GetField(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (property != null && property.CanWrite) property.SetValue(target, Parse(value, property.PropertyType, go));
                else if (field != null) field.SetValue(target, Parse(value, field.FieldType, go));
                else throw new ArgumentException($"no {member} on {row.Name}");
                // A struct on the path (a chapter's id) is a copy: it is written back into what holds it.
                for (int i = chain.Count - 1; i >= 0 && target.GetType().IsValueType; i--) { Member(chain[i].holder, chain[i].step, target); target = chain[i].holder; }
            }
            if (prefab == null) go.SetActive(true);
            return component;
        }

        // One step of a --field path into an asset: a member, or slot N of a list or array, grown as the Inspector grows
        // it; an empty slot or reference gets a new row, or a new blank asset of its type, whose members the path sets.
        private static object Member(object holder, string step, object store = null)
        {
            int bracket = step.IndexOf('[');
            string name = bracket < 0 ? step : step.Substring(0, bracket);
            var field = holder.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? throw new ArgumentException($"no {name} on {holder}");
            // With a value to store: it goes into that member or slot (a struct written back).
            if (store != null && bracket < 0) { field.SetValue(holder, store); return store; }
            if (store != null) { ((IList)field.GetValue(holder))[int.Parse(step.Substring(bracket + 1).TrimEnd(']'), CultureInfo.InvariantCulture)] = store; return store; }
            object Blank(Type type, string called)
            {
                if (!typeof(ScriptableObject).IsAssignableFrom(type)) return typeof(Object).IsAssignableFrom(type) ? null : NewRow(type);
                var made = ScriptableObject.CreateInstance(type);
                made.name = called;
                return made;
            }
            var value = field.GetValue(holder);
            if (bracket < 0)
            {
                if (value == null || value is Object o && !o) field.SetValue(holder, value = Blank(field.FieldType, name));
                return value;
            }
            int n = int.Parse(step.Substring(bracket + 1).TrimEnd(']'), CultureInfo.InvariantCulture);
            if (field.FieldType.IsArray)
            {
                var element = field.FieldType.GetElementType();
                var rows = value as Array ?? Array.CreateInstance(element, 0);
                if (n >= rows.Length) { var grown = Array.CreateInstance(element, n + 1); rows.CopyTo(grown, 0); field.SetValue(holder, rows = grown); }
                if (rows.GetValue(n) == null) rows.SetValue(Blank(element, name + n), n);
                return rows.GetValue(n);
            }
            var list = (IList)(value ?? Activator.CreateInstance(field.FieldType));
            field.SetValue(holder, list);
            var type = field.FieldType.GetGenericArguments()[0];
            while (list.Count <= n) list.Add(Blank(type, name + list.Count));
            if (list[n] == null) list[n] = Blank(type, name + n);
            return list[n];
        }

        // A serialized field by name, or the one behind a property of that name (an EventTrigger's triggers).
        private static FieldInfo SerializedMember(object holder, string name)
        {
            var fields = Serializer.SerializedFields(holder.GetType()).ToList();
            return fields.FirstOrDefault(x => x.Name == name)
                ?? (holder.GetType().GetProperty(name)?.GetValue(holder) is object value ? fields.FirstOrDefault(x => ReferenceEquals(x.GetValue(holder), value)) : null);
        }

        private static bool IsEvent(Type type) => type != null && typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(type);

        // An event's persistent listeners, as the scene wires them: the targets are found once every component stands.
        private static readonly List<Action> Wiring = new List<Action>();
        private static void Wire()
        {
            var wiring = Wiring.ToList();
            Wiring.Clear();
            foreach (var wire in wiring) wire();
        }

        // TARGETTYPE.Method, TARGETTYPE@NAME.Method or TARGETTYPE.Method(ARG): the component of that type on the
        // event's own object, on the object NAME or else in the scene; a method with no parameters is called as it
        // is, one with ARG with that fixed argument, and one without with the event's own arguments (dynamic).
        private static void Wire(UnityEngine.Events.UnityEventBase events, string target, string method, string argument, GameObject owner)
        {
            int at = target.IndexOf('@');
            string typeName = at < 0 ? target : target.Substring(0, at);
            var type = typeName == "GameObject" ? typeof(GameObject) : FindType(typeName);
            var go = at < 0 ? owner : FindOrMake(target.Substring(at + 1));
            var found = type == typeof(GameObject) ? (Object)go : go.GetComponent(type) ?? (at < 0 ? Object.FindObjectOfType(type, true) : null);
            if (found == null) throw new ArgumentException($"no {typeName} for the listener {target}.{method}");
            var methods = found.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == method).ToList();
            var fixedOne = methods.FirstOrDefault(m => m.GetParameters().Length == (argument == null ? 0 : 1));
            if (fixedOne == null && (argument != null || methods.Count == 0)) throw new ArgumentException($"no method {method} on {found.GetType().Name}");
            Engine.AddPersistentListener(events, found, method, fixedOne == null || argument == null ? null : Parse(argument, fixedOne.GetParameters()[0].ParameterType, (found as Component)?.gameObject ?? go), fixedOne == null);
        }

        // A new row, with the serialization defaults the Inspector gives it (an event, a list, a nested row).
        private static object NewRow(Type type)
        {
            var row = Activator.CreateInstance(type);
            if (!type.IsValueType) Serializer.ApplyDefaults(row);
            return row;
        }

        // Each serialized reference that nothing set gets a placeholder; a placeholder that carries a script's
        // component gets its own references filled the same way, a few levels deep. Public: a test that sets a
        // prefab's parts before Awake makes the component itself and fills the rest the same way.
        public static void FillPlaceholders(Component component, GameObject go, int depth = 0, ISet<string> empty = null)
        {
            foreach (var field in Serializer.SerializedFields(component.GetType()))
            {
                // An array of references sized in code gets a placeholder in each empty slot.
                if (field.FieldType.IsArray && typeof(Object).IsAssignableFrom(field.FieldType.GetElementType()) && field.GetValue(component) is Array slots)
                    for (int i = 0; i < slots.Length; i++)
                        if (!(slots.GetValue(i) as Object)) slots.SetValue(Placeholder(field.Name + i, field.FieldType.GetElementType(), go), i);
                if (!typeof(Object).IsAssignableFrom(field.FieldType) || field.GetValue(component) as Object || empty != null && empty.Contains(field.Name)) continue;
                var blank = Placeholder(field.Name, field.FieldType, go);
                if (blank == null) continue;
                field.SetValue(component, blank);
                if (depth < 3 && blank is Component c && c.GetType().Assembly == Scripts && c.gameObject != go)
                    FillPlaceholders(c, c.gameObject, depth + 1);
            }
        }

        // A blank object named after the field: a GameObject, or one carrying that component, under the new
        // object; a blank asset for anything else.
        private static Object Placeholder(string name, Type type, GameObject parent)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var concrete = Concrete(type);
                if (concrete == null) return null;
                var go = new GameObject(name);
                go.transform.SetParent(parent.transform, false);
                // A blank object in a UI object is UI too (a UI prefab or panel), with a RectTransform.
                if (concrete == typeof(GameObject) && parent.GetComponent<RectTransform>() != null) go.AddComponent<RectTransform>();
                if (concrete == typeof(GameObject)) return go;
                if (concrete.Assembly == Scripts && IsUi(concrete)) go.AddComponent<RectTransform>();
                // A button is drawn by the Image on its own object, as Unity makes one,
                if (concrete == typeof(Button)) go.AddComponent<Image>();
                var made = go.GetComponent(concrete) ?? go.AddComponent(concrete);
                // ... and that Image is its target graphic (button.image), as Unity sets it.
                if (made is Button madeButton) madeButton.targetGraphic = go.GetComponent<Image>();
                // A renderer in a scene is drawn with a material: the blank one (or the one the blank requires) gets a blank material.
                if (go.GetComponent<Renderer>() is Renderer renderer && renderer.sharedMaterial == null) renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = name };
                return made;
            }
            // An asset that ships (a view in a Resources folder) is the one the scene names.
            if (Resources.Load(name, type) is Object shipped) return shipped;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                var made = ScriptableObject.CreateInstance(type);
                made.name = name;
                return made;
            }
            if (type.IsAbstract) return null;
            var ctor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length).FirstOrDefault();
            if (ctor == null) return null;
            var asset = (Object)ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
            asset.name = name;
            return asset;
        }

        // A prefab that code loads from Resources by path, where none ships (prefabs, like scenes, are not written):
        // a blank template named after the path's last segment, carrying the type asked for, with the --field values
        // of its type and its other references filled as an added component's are. Left inactive, so that none of
        // its messages run: Resources holds it as an asset, and Instantiate gives active clones of it.
        private Object BlankPrefab(string path, Type type, List<string> fields)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (type != typeof(GameObject)) { var made = Concrete(type) is Type concrete ? Add(concrete.FullName, fields, name) : null; Wire(); return made; }
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        // A script that holds UI references sits on a UI object, and UI objects have RectTransforms.
        // (TextMeshPro, the world's text, is no sign of UI.)
        private static bool IsUi(Type type) => Serializer.SerializedFields(type).Any(f =>
            f.FieldType == typeof(RectTransform) || f.FieldType.Namespace == "UnityEngine.UI" || f.FieldType.Namespace == "TMPro" && f.FieldType != typeof(TextMeshPro));

        private static readonly Dictionary<Type, Type> Defaults = new Dictionary<Type, Type>
        {
            [typeof(TMP_Text)] = typeof(TextMeshProUGUI), [typeof(Graphic)] = typeof(Image), [typeof(MaskableGraphic)] = typeof(Image),
            [typeof(Selectable)] = typeof(Button), [typeof(Component)] = typeof(Transform), [typeof(Behaviour)] = typeof(Transform),
        };
        private static Type Concrete(Type type)
        {
            if (!type.IsAbstract && !type.IsInterface) return type;
            if (Defaults.TryGetValue(type, out var t)) return t;
            return typeof(Engine).Assembly.GetTypes().Concat(Scripts.GetTypes())
                .FirstOrDefault(x => type.IsAssignableFrom(x) && !x.IsAbstract && typeof(Component).IsAssignableFrom(x) && x.GetConstructor(Type.EmptyTypes) != null);
        }

        // A --field value: numbers, text, enums, vectors and colours as written; references by object name.
        private static object Parse(string text, Type type, GameObject owner)
        {
            if (type == typeof(string)) return text;
            if (type == typeof(bool)) return bool.Parse(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            float[] Floats() => text.Trim('(', ')').Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            if (type == typeof(Vector2)) { var v = Floats(); return new Vector2(v[0], v[1]); }
            if (type == typeof(Vector3)) { var v = Floats(); return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0f); }
            if (type == typeof(Color)) { if (ColorUtility.TryParseHtmlString(text, out var c)) return c; var v = Floats(); return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f); }
            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = text.Length == 0 ? new object[0] : text.Split(',').Select(x => Parse(x.Trim(), element, owner)).ToArray();
                if (type.IsArray) { var a = Array.CreateInstance(element, items.Length); for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i); return a; }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            // An event's wiring: persistent listeners, comma-separated.
            if (IsEvent(type))
            {
                var events = (UnityEngine.Events.UnityEventBase)Activator.CreateInstance(type);
                foreach (Match m in Regex.Matches(text, @"\s*([^,(]+)\.([^.,(]+)(?:\(([^)]*)\))?\s*(?:,|$)"))
                    Wiring.Add(() => Wire(events, m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Success ? m.Groups[3].Value : null, owner));
                return events;
            }
            // A text asset of the project: the file of that name, its text as the scene's asset holds it.
            if (type == typeof(TextAsset) && File.Exists(text)) return new TextAsset(File.ReadAllText(text)) { name = System.IO.Path.GetFileNameWithoutExtension(text) };
            if (typeof(Object).IsAssignableFrom(type))
            {
                // The object's own name: a reference to a component beside it, as Reset fills one in the editor.
                var found = owner.name == text ? owner.transform : owner.transform.Find(text) ?? GameObject.Find(text)?.transform;
                if (found != null)
                    return type == typeof(GameObject) ? found.gameObject : (object)found.GetComponent(type) ?? Placeholder(text, type, owner);
                if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) && Resources.Load(text, type) is Object shipped) return shipped;
                // An asset that another component already holds under that name is the same asset (a shared channel).
                if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject)
                    && Resources.FindObjectsOfTypeAll(type).FirstOrDefault(o => o.name == text) is Object held) return held;
                // PATH/NAME: the blank sits under a blank parent group, as a control in its panel would.
                int slash = text.LastIndexOf('/');
                if (slash > 0) return Placeholder(text.Substring(slash + 1), type, (GameObject)Parse(text.Substring(0, slash), typeof(GameObject), owner));
                return Placeholder(text, type, owner);
            }
            // A row the Inspector lists by its text, as a dropdown's options.
            return type.GetConstructor(new[] { typeof(string) })?.Invoke(new object[] { text })
                ?? throw new ArgumentException($"can't set a {type.Name} from the command line");
        }

        /// <summary>Carries out one input command.</summary>
        public void Execute(string line)
        {
            var words = Split(line);
            if (words.Count == 0) return;
            try
            {
                switch (words[0])
                {
                    case "click": if (ViewElement(words[1]) is UIE.VisualElement element) ClickElement(element); else Click(Find(words[1])); break;
                    case "drag": Drag(Find(words[1]), Float(words[2]), Float(words[3]), words.Count > 4 ? int.Parse(words[4], CultureInfo.InvariantCulture) : -1); break;
                    case "hover": Hover(Find(words[1])); break;
                    case "hold": Hold(Find(words[1]), Float(words[2])); break;
                    case "type": TypeInto(Find(words[1]), string.Join(" ", words.Skip(2))); break;
                    case "set": if (ViewElement(words[1]) is UIE.VisualElement control) SetElement(control, string.Join(" ", words.Skip(2))); else Set(Find(words[1]), string.Join(" ", words.Skip(2))); break;
                    case "key": Engine.PressKey(Key(words[1])); break;
                    case "frames": Engine.Step(int.Parse(words[1], CultureInfo.InvariantCulture)); return;
                    case "show": _out.Write(Show(words.Count > 1 ? words[1] : null)); return;
                    case "quit": Quit = true; return;
                    default: _out.WriteLine("? unknown command: " + words[0]); return;
                }
            }
            catch (Exception ex) when (ex is PlayerInputException || ex is ArgumentOutOfRangeException && words.Count < 2)
            {
                _out.WriteLine("? " + (ex is PlayerInputException ? ex.Message : "missing argument in: " + line));
                return;
            }
            catch (Exception ex) { Engine.Report(ex); }
            Engine.Step(1);
        }

        private sealed class PlayerInputException : Exception { public PlayerInputException(string message) : base(message) { } }

        private static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        private static List<string> Split(string line)
        {
            var words = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line.Trim())
            {
                if (c == '"') { quoted = !quoted; any = true; continue; }
                if (char.IsWhiteSpace(c) && !quoted) { if (any) words.Add(sb.ToString()); sb.Clear(); any = false; continue; }
                sb.Append(c); any = true;
            }
            if (any) words.Add(sb.ToString());
            return words;
        }

        private static KeyCode Key(string name)
        {
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            if (string.Equals(name, "enter", StringComparison.OrdinalIgnoreCase)) return KeyCode.Return;
            if (Enum.TryParse(name, true, out KeyCode key)) return key;
            throw new PlayerInputException("no key " + name);
        }

        /// <summary>An active object by name or path, as the person sees it; NAME#N is the Nth of that name.</summary>
        public static GameObject Find(string name)
        {
            var active = Engine.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.gameObject).ToList();
            // NAME#N: the Nth of several objects that share a name or path, in hierarchy order.
            int hash = name.LastIndexOf('#'), skip = 0;
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int nth) && nth > 0) { skip = nth - 1; name = name.Substring(0, hash); }
            var go = active.Where(g => g.name == name).Skip(skip).FirstOrDefault() ?? active.Where(g => Path(g) == name || Path(g).EndsWith("/" + name)).Skip(skip).FirstOrDefault();
            return go ?? throw new PlayerInputException("no active object " + name);
        }
        // TYPE@PATH where no object has that path: the object the scene names, under its named parents.
        private static GameObject FindOrMake(string path)
        {
            try { return Find(path); }
            catch (PlayerInputException)
            {
                // An inactive object (a template that the scene keeps hidden), else a new one under its named parents.
                var hidden = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(g => g.name == path || Path(g) == path);
                if (hidden != null) return hidden;
                int slash = path.LastIndexOf('/');
                var go = new GameObject(path.Substring(slash + 1));
                if (slash > 0) go.transform.SetParent(FindOrMake(path.Substring(0, slash)).transform, false);
                return go;
            }
        }
        private static string Path(GameObject g) => g.transform.parent == null ? g.name : Path(g.transform.parent.gameObject) + "/" + g.name;

        private static PointerEventData Pointer(GameObject target)
        {
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = 1, pointerId = -1 };
            var rt = target.transform as RectTransform;
            data.position = rt != null ? (Vector2)rt.position : (Vector2)target.transform.position;
            data.pressPosition = data.position;
            data.pointerCurrentRaycast = new RaycastResult { gameObject = target, screenPosition = data.position };
            data.pointerPressRaycast = data.pointerCurrentRaycast;
            InputState.PointerPosition = data.position;
            return data;
        }

        private static void Click(GameObject target)
        {
            var data = Pointer(target);
            data.pointerEnter = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerEnterHandler);
            data.pointerPress = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            data.eligibleForClick = true;
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            var clickTarget = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            // A world object with a collider takes the click as Unity's mouse messages.
            if (clickTarget == null && HasMessage(target, "OnMouseDown"))
            { foreach (var message in new[] { "OnMouseDown", "OnMouseUp", "OnMouseUpAsButton" }) target.SendMessage(message, SendMessageOptions.DontRequireReceiver); return; }
            if (clickTarget == null && !(target.transform is RectTransform) && Camera.main != null) { WorldPress(target); return; }
            if (clickTarget == null) throw new PlayerInputException(target.name + " takes no click");
            ExecuteEvents.Execute(clickTarget, data, ExecuteEvents.pointerClickHandler);
        }

        // The pointer moves onto a world object: Unity's OnMouseEnter for it, OnMouseExit for the one it leaves.
        private GameObject _hovered;
        private void Hover(GameObject target)
        {
            if (_hovered != null && _hovered != target) _hovered.SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver);
            if (Camera.main != null) InputState.Place(Camera.main.WorldToScreenPoint(target.transform.position));
            // Over a UI object, the pointer is where the event system's raycast finds it.
            InputState.PointerOver = target.transform is RectTransform ? target : null;
            if (_hovered != target) target.SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
            _hovered = target;
        }

        // A world object that a script finds itself (mouse button 0 polled at the pointer) is pressed where the
        // camera sees it: down one frame, up the next.
        private static void WorldPress(GameObject target)
        {
            // The pointer came to the object before it was pressed: no move of the mouse axes.
            InputState.Place(Camera.main.WorldToScreenPoint(target.transform.position));
            Engine.PressKey(KeyCode.Mouse0);
            Engine.Step(2);
        }

        // drag NAME DX DY BUTTON: the mouse dragged over the view from where the camera sees NAME with button
        // BUTTON (0 left, 1 right, 2 middle) held, as a person orbits or pans a camera.
        private static void Drag(GameObject target, float dx, float dy, int button = -1)
        {
            var data = Pointer(target);
            var dragTarget = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            if (button >= 0 || dragTarget == null && (HasMessage(target, "OnMouseDrag") || !(target.transform is RectTransform))) { MouseDrag(target, dx, dy, Math.Max(0, button)); return; }
            if (dragTarget == null) throw new PlayerInputException(target.name + " takes no drag");
            data.pointerPress = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            data.pointerDrag = dragTarget;
            ExecuteEvents.Execute(dragTarget, data, ExecuteEvents.initializePotentialDrag);
            ExecuteEvents.Execute(dragTarget, data, ExecuteEvents.beginDragHandler);
            data.dragging = true;
            data.delta = new Vector2(dx, dy);
            data.position += data.delta;
            InputState.PointerPosition = data.position;
            ExecuteEvents.Execute(dragTarget, data, ExecuteEvents.dragHandler);
            ExecuteEvents.Execute(dragTarget, data, ExecuteEvents.endDragHandler);
            data.dragging = false;
            if (data.pointerPress != null) ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
        }

        private static bool HasMessage(GameObject target, string message) =>
            target.GetComponents<MonoBehaviour>().Any(m => DeclaresMessage(m.GetType(), message));

        // A private message of a base class counts too, as Unity calls it.
        private static bool DeclaresMessage(Type type, string message)
        {
            for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                if (type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) != null) return true;
            return false;
        }

        // A world object is dragged with the mouse: pressed where the camera sees it (Unity's mouse messages for
        // its collider, the button for scripts that read it), then moved over a few frames with the button held, then released.
        private static void MouseDrag(GameObject target, float dx, float dy, int button = 0)
        {
            const int steps = 5;
            var camera = Camera.main;
            var start = camera != null ? camera.WorldToScreenPoint(target.transform.position) : target.transform.position;
            var key = KeyCode.Mouse0 + button;
            InputState.Place(start);
            Engine.PressKey(key);
            InputState.Hold(key);
            if (button == 0) target.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
            Engine.Step();
            for (int i = 1; i <= steps; i++)
            {
                InputState.PointerPosition = start + new Vector3(dx, dy, 0f) * i / steps;
                if (button == 0) target.SendMessage("OnMouseDrag", SendMessageOptions.DontRequireReceiver);
                Engine.Step();
            }
            InputState.Release(key);
            if (button == 0) target.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
        }

        // Typed into the field, then submitted, as Enter would.
        private static void TypeInto(GameObject target, string text)
        {
            var tmp = target.GetComponent<TMP_InputField>();
            var legacy = target.GetComponent<InputField>();
            if (tmp == null && legacy == null) throw new PlayerInputException(target.name + " takes no text");
            var data = new BaseEventData(EventSystem.current);
            if (tmp != null) { tmp.ActivateInputField(); tmp.text = text; tmp.OnSubmit(data); }
            else { legacy.ActivateInputField(); legacy.text = text; legacy.OnSubmit(data); }
        }

        // Pressed for a time, as a person's press-and-hold: pointer down, frames with the button held, pointer up
        // (and the click that a release over the object gives).
        private static void Hold(GameObject target, float seconds)
        {
            var data = Pointer(target);
            data.pointerPress = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler) ?? throw new PlayerInputException(target.name + " takes no press");
            data.eligibleForClick = true;
            InputState.Hold(KeyCode.Mouse0);
            Engine.Step(Mathf.RoundToInt(seconds / Engine.FrameTime));
            InputState.Release(KeyCode.Mouse0);
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(ExecuteEvents.GetEventHandler<IPointerClickHandler>(target), data, ExecuteEvents.pointerClickHandler);
        }

        // As a person's pointer changes a control: pressed and selected around the change, then released.
        private static void Set(GameObject target, string value)
        {
            var data = Pointer(target);
            data.pointerPress = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(target, data);
            try { Change(target, value); }
            finally { ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler); }
        }

        private static void Change(GameObject target, string value)
        {
            if (target.GetComponent<Slider>() is Slider slider) slider.value = Float(value);
            else if (target.GetComponent<Toggle>() is Toggle toggle) toggle.isOn = bool.Parse(value);
            else if (target.GetComponent<TMP_Dropdown>() is TMP_Dropdown tmp) tmp.value = Option(value, tmp.options.Select(o => o.text).ToList());
            else if (target.GetComponent<Dropdown>() is Dropdown dropdown) dropdown.value = Option(value, dropdown.options.Select(o => o.text).ToList());
            else if (target.GetComponent<Scrollbar>() is Scrollbar bar) bar.value = Float(value);
            else throw new PlayerInputException(target.name + " has no value to set");
        }
        // An element of an active UI document's view (UI Toolkit) by name, where no object has that name.
        private static UIE.VisualElement ViewElement(string name)
        {
            try { Find(name); return null; }
            catch (PlayerInputException)
            {
                return Object.FindObjectsOfType<UIE.UIDocument>().Where(d => d.isActiveAndEnabled)
                    .Select(d => UIE.UQueryExtensions.Q(d.rootVisualElement, name)).FirstOrDefault(e => e != null);
            }
        }

        private static void ClickElement(UIE.VisualElement element)
        {
            using (var down = UIE.PointerDownEvent.GetPooled()) element.SendEvent(down);
            using (var up = UIE.PointerUpEvent.GetPooled()) element.SendEvent(up);
            using (var click = UIE.ClickEvent.GetPooled()) element.SendEvent(click);
        }

        private static void SetElement(UIE.VisualElement element, string value)
        {
            switch (element)
            {
                case UIE.Slider s: s.value = Float(value); break;
                case UIE.SliderInt s: s.value = int.Parse(value, CultureInfo.InvariantCulture); break;
                case UIE.FloatField f: f.value = Float(value); break;
                case UIE.Toggle t: t.value = bool.Parse(value); break;
                case UIE.DropdownField d: d.index = Option(value, d.choices); break;
                default: throw new PlayerInputException(element.name + " has no value to set");
            }
        }

        private static int Option(string value, List<string> options)
        {
            int i = options.IndexOf(value);
            return i >= 0 ? i : int.TryParse(value, out var n) ? n : throw new PlayerInputException("no option " + value);
        }

        /// <summary>The active hierarchy under name (or every root): texts, control values and, outside a canvas, positions.</summary>
        public string Show(string name = null)
        {
            var sb = new StringBuilder();
            var roots = name == null ? Engine.Roots().ToList() : new List<GameObject> { Find(name) };
            foreach (var r in roots) Describe(r, 0, sb);
            return sb.ToString();
        }

        private static void Describe(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.activeInHierarchy) return;
            sb.Append(' ', depth * 2).Append(go.name);
            foreach (var c in go.GetComponents<Component>()) sb.Append(Value(c));
            if (go.GetComponentInParent<Canvas>() == null)
                sb.Append(" pos=").Append(go.transform.position.ToString());
            sb.AppendLine();
            if (go.GetComponent<UIE.UIDocument>() is UIE.UIDocument document && document.isActiveAndEnabled)
                foreach (var e in document.rootVisualElement.Children()) DescribeElement(e, depth + 1, sb);
            foreach (Transform child in go.transform) Describe(child.gameObject, depth + 1, sb);
        }

        // A UI document's shown elements: each with its name (or type), text and value.
        private static void DescribeElement(UIE.VisualElement e, int depth, StringBuilder sb)
        {
            if (e.style.display.value == UIE.DisplayStyle.None) return;
            sb.Append(' ', depth * 2).Append(string.IsNullOrEmpty(e.name) ? "(" + e.GetType().Name + ")" : e.name);
            switch (e)
            {
                case UIE.Button b: sb.Append(" [button").Append(b.enabledInHierarchy ? "" : " disabled").Append("] text=").Append(Quote(b.text)); break;
                case UIE.TextElement t: sb.Append(" text=").Append(Quote(t.text)); break;
                case UIE.Slider s: sb.Append($" [slider {s.value.ToString(CultureInfo.InvariantCulture)} of {s.lowValue.ToString(CultureInfo.InvariantCulture)}..{s.highValue.ToString(CultureInfo.InvariantCulture)}]"); break;
                case UIE.SliderInt s: sb.Append($" [slider {s.value} of {s.lowValue}..{s.highValue}]"); break;
                case UIE.Toggle t: sb.Append(t.value ? " [toggle on]" : " [toggle off]"); break;
                case UIE.FloatField f: sb.Append(" [field ").Append(f.value.ToString(CultureInfo.InvariantCulture)).Append(']'); break;
                case UIE.DropdownField d: sb.Append(" [dropdown ").Append(Quote(d.value)).Append(']'); break;
            }
            sb.AppendLine();
            foreach (var child in e.Children()) DescribeElement(child, depth + 1, sb);
        }

        private static string Quote(string s) => "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";

        private static string Value(Component c)
        {
            switch (c)
            {
                case TMP_InputField f: return $" [input {Quote(f.text)}{(f.IsInteractable() ? "" : " disabled")}]";
                case InputField f: return $" [input {Quote(f.text)}{(f.IsInteractable() ? "" : " disabled")}]";
                case TMP_Text t: return " text=" + Quote(t.text);
                case Text t: return " text=" + Quote(t.text);
                case Button b: return b.IsInteractable() ? " [button]" : " [button disabled]";
                case Toggle t: return $" [toggle {(t.isOn ? "on" : "off")}{(t.IsInteractable() ? "" : " disabled")}]";
                case Slider s: return $" [slider {s.value.ToString(CultureInfo.InvariantCulture)} of {s.minValue.ToString(CultureInfo.InvariantCulture)}..{s.maxValue.ToString(CultureInfo.InvariantCulture)}]";
                case Scrollbar s: return $" [scrollbar {s.value.ToString(CultureInfo.InvariantCulture)}]";
                case TMP_Dropdown d: return $" [dropdown {d.value} {Quote(d.options.Count > d.value ? d.options[d.value].text : "")}]";
                case Dropdown d: return $" [dropdown {d.value} {Quote(d.options.Count > d.value ? d.options[d.value].text : "")}]";
                default: return TextOf(c);
            }
        }

        // Text components of other packages (TEXDraw, TextMesh) show their text property.
        private static string TextOf(Component c)
        {
            var name = c.GetType().Name;
            if (name != "TEXDraw" && name != "TextMesh" && name != "TEXDraw3D") return "";
            var p = c.GetType().GetProperty("text");
            return p == null ? "" : " text=" + Quote(p.GetValue(c) as string);
        }
    }
}
