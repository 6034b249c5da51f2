// Stand-in for the Unity engine (Resources and the asset types): see README.md. Nothing is drawn:
// textures, materials, meshes, renderers and particles keep their values and show nothing.
// Resources.Load<GameObject> builds a prefab by the rule of README.md from Resources/prefabs.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8, RGB24, RGBA32, ARGB32, RGB565 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject o = (ScriptableObject)Activator.CreateInstance(type, true);
            o.name = type.Name;
            return o;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] data) { bytes = data; text = System.Text.Encoding.UTF8.GetString(data); }
        public string text { get; }
        public byte[] bytes { get; }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// isDone and progress are fixed at done here, because every load finishes at once, while
        /// in Unity they report an operation that may still be running.
        /// </summary>
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
    }

    /// <summary>A Resources.LoadAsync request; the stand-in loads at once.</summary>
    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        /// <summary>The Resources folder that the build copies beside the program.</summary>
        static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, null); }
        public static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue((path, type), out Object cached) && cached) return cached;
            Object asset = Make(path, type);
            if (asset != null) loaded[(path, type)] = asset;
            return asset;
        }

        static Object Make(string path, Type type)
        {
            string folder = Path.GetDirectoryName(Path.Combine(Root, path));
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (type == null) type = file == null ? typeof(GameObject) : file.EndsWith(".png") ? typeof(Texture2D) : typeof(TextAsset);
            // A path with no asset still gives an object here (a GameObject built by the prefab
            // rule, or, further down, a blank of the asked type), whereas Unity's Resources.Load
            // returns null for a path it cannot find.
            if (type == typeof(GameObject) || type == typeof(Object)) return Prefabs.Build(path);
            if (type == typeof(TextAsset)) return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return Settings(ScriptableObject.CreateInstance(type), file);
            if (typeof(Component).IsAssignableFrom(type)) return Prefabs.Build(path).GetComponent(type);
            // Art that is not here: a blank placeholder of the asked type.
            Object blank = type == typeof(Texture2D) || type == typeof(Texture) ? new Texture2D(1, 1) : (Object)Activator.CreateInstance(type, true);
            blank.name = Path.GetFileName(path);
            return blank;
        }

        /// <summary>A settings asset: its fields from the file's "Field: value" lines (as a .asset lists them).</summary>
        static Object Settings(ScriptableObject asset, string file)
        {
            if (file == null) return asset;
            foreach (string line in File.ReadAllLines(file))
            {
                int colon = line.IndexOf(':');
                FieldInfo f = colon < 0 ? null : asset.GetType().GetField(line.Substring(0, colon).Trim());
                if (f != null) f.SetValue(asset, Convert.ChangeType(line.Substring(colon + 1).Trim(), f.FieldType, System.Globalization.CultureInfo.InvariantCulture));
            }
            return asset;
        }

        /// <summary>Loads at once: the request is already done.</summary>
        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, null); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { asset = Load(path, type) }; }

        /// <summary>
        /// This only drops the asset from the load cache, so the next Load of its path makes a new
        /// one; nothing is freed, unlike in Unity.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var pair in loaded.Where(p => ReferenceEquals(p.Value, assetToUnload)).ToList()) loaded.Remove(pair.Key);
        }
        /// <summary>
        /// This does nothing and returns void, whereas Unity's version frees unreferenced assets
        /// and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    /// <summary>
    /// The prefab rule: a prefab is described by the lines of Resources/prefabs.txt that name it
    /// ("Name: Type Type" for its root, "Name/child/...: Type" for a child; an entry
    /// "Type.Method(argument)" is a click handler, see PrefabCall; "!inactive" starts the object
    /// hidden; "=name" gives it a second name that fields are wired by); a prefab with no line
    /// carries the MonoBehaviour named like it, if there is one; anything else is an empty object.
    /// Each serialized Component or GameObject field left null is then wired as a prefab would be.
    /// </summary>
    static class Prefabs
    {
        static List<KeyValuePair<string, string[]>> lines;
        // "=name" entries of the prefab being built: a second name that fields are wired by.
        static readonly Dictionary<Transform, string> aliases = new Dictionary<Transform, string>();

        static List<KeyValuePair<string, string[]>> Lines()
        {
            if (lines != null) return lines;
            lines = new List<KeyValuePair<string, string[]>>();
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", "prefabs.txt");
            if (File.Exists(file))
                foreach (string raw in File.ReadAllLines(file))
                {
                    string line = raw.Trim();
                    int colon = line.IndexOf(':');
                    if (line.Length == 0 || line.StartsWith("#") || colon < 0) continue;
                    lines.Add(new KeyValuePair<string, string[]>(line.Substring(0, colon).Trim(),
                        line.Substring(colon + 1).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)));
                }
            return lines;
        }

        public static GameObject Build(string path)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            GameObject root = new GameObject(name, true);
            List<KeyValuePair<string, string[]>> own = Lines().Where(l => l.Key == name || l.Key.StartsWith(name + "/")).ToList();
            if (own.Count == 0)
            {
                Type t = FindType(name);
                if (t != null && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract) root.AttachSilently(t);
            }
            foreach (KeyValuePair<string, string[]> line in own)
            {
                GameObject target = root;
                foreach (string part in line.Key.Split('/').Skip(1))
                {
                    Transform child = target.transform.Find(part);
                    if (child == null)
                    {
                        child = new GameObject(part, true).transform;
                        child.SetParentRaw(target.transform);
                    }
                    target = child.gameObject;
                }
                foreach (string typeName in line.Value)
                {
                    if (typeName == "!inactive")
                    {
                        target.SetActiveSilently(false);
                        continue;
                    }
                    if (typeName.StartsWith("="))
                    {
                        aliases[target.transform] = typeName.Substring(1);
                        continue;
                    }
                    int eq = typeName.IndexOf('=');
                    if (eq > 0)
                    {
                        // "field=value" (after the components) sets a serialized field, an enum by its name,
                        // a GameObject "." to the object itself; "localPosition=x|y|z" places the object.
                        string value = typeName.Substring(eq + 1);
                        if (typeName.StartsWith("localPosition="))
                        {
                            float[] xyz = value.Split('|').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                            target.transform.localPosition = new Vector3(xyz[0], xyz[1], xyz[2]);
                        }
                        foreach (Component c in target.GetComponents<Component>())
                        {
                            FieldInfo f = c.GetType().GetField(typeName.Substring(0, eq), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                            if (f != null) f.SetValue(c, f.FieldType == typeof(GameObject) && value == "." ? target
                                : f.FieldType.IsEnum ? Enum.Parse(f.FieldType, value) : Convert.ChangeType(value, f.FieldType, System.Globalization.CultureInfo.InvariantCulture));
                        }
                        continue;
                    }
                    if (typeName.Contains("("))
                    {
                        ((PrefabCall)target.AttachSilently(typeof(PrefabCall))).call = typeName;
                        continue;
                    }
                    Type t = FindType(typeName);
                    if (t == null) Debug.LogError("prefabs.txt: no component type " + typeName);
                    else target.AttachSilently(t);
                }
            }
            foreach (Component c in root.GetComponentsInChildren<Component>(true)) Wire(c);
            aliases.Clear();
            return root;
        }

        /// <summary>Null Component and GameObject fields get the object below named after the field
        /// (with that component, added if it lacks it), else the component on the object or an
        /// ancestor, else a new child named after the field carrying that type. Null arrays of them
        /// get the components of that type below the object named after the field if there is one,
        /// else below this object (the children, for GameObject[]).</summary>
        static void Wire(Component c)
        {
            if (c is Transform) return;
            foreach (FieldInfo f in Cloner.SerializedFields(c.GetType()))
            {
                Type t = f.FieldType;
                Type e = t.IsArray ? t.GetElementType() : null;
                if (e != null && f.GetValue(c) == null && (e == typeof(GameObject) || typeof(Component).IsAssignableFrom(e)))
                {
                    List<Object> below = new List<Object>();
                    Transform holder = Named(c.transform, f.Name) ?? c.transform;
                    foreach (Transform sub in holder.Children())
                        if (e == typeof(GameObject)) below.Add(sub.gameObject);
                        else foreach (Component found in sub.gameObject.GetComponentsInChildren<Component>(true)) if (e.IsInstanceOfType(found)) below.Add(found);
                    Array array = Array.CreateInstance(e, below.Count);
                    for (int i = 0; i < below.Count; i++) array.SetValue(below[i], i);
                    f.SetValue(c, array);
                    continue;
                }
                bool isObject = t == typeof(GameObject), isComponent = typeof(Component).IsAssignableFrom(t);
                if (!isObject && !isComponent || f.GetValue(c) as Object != null) continue;
                Transform named = Named(c.transform, f.Name);
                if (named != null)
                {
                    if (isObject) { f.SetValue(c, named.gameObject); continue; }
                    Component on = named.gameObject.GetComponent(t);
                    if (on == null && !t.IsAbstract)
                    {
                        on = named.gameObject.AttachSilently(t);
                        Wire(on);
                    }
                    f.SetValue(c, on);
                    continue;
                }
                if (isComponent)
                {
                    Component found = null;
                    for (Transform p = c.transform; p != null && found == null; p = p.parent) found = p.gameObject.GetComponent(t);
                    if (found != null || t.IsAbstract) { f.SetValue(c, found); continue; }
                }
                GameObject child = new GameObject(f.Name, true);
                child.transform.SetParentRaw(c.transform);
                if (isObject) { f.SetValue(c, child); continue; }
                Component added = child.AttachSilently(t);
                f.SetValue(c, added);
                Wire(added);
            }
        }

        /// <summary>The first object below t (nearest first) of that name.</summary>
        static Transform Named(Transform t, string name)
        {
            Queue<Transform> queue = new Queue<Transform>(t.Children());
            while (queue.Count > 0)
            {
                Transform next = queue.Dequeue();
                if (next.name == name || aliases.TryGetValue(next, out string alias) && alias == name) return next;
                foreach (Transform child in next.Children()) queue.Enqueue(child);
            }
            return null;
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        internal static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type found)) return found;
            List<Assembly> assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
            foreach (Assembly a in assemblies.ToArray())
                foreach (AssemblyName reference in a.GetReferencedAssemblies())
                    if (!assemblies.Any(x => x.GetName().Name == reference.Name))
                        try { assemblies.Add(Assembly.Load(reference)); } catch (IOException) { }
            foreach (Assembly a in assemblies)
            {
                Type[] all;
                try { all = a.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
                foreach (Type t in all)
                    if (typeof(Component).IsAssignableFrom(t) && (t.FullName == name || t.Name == name) && (found == null || t.FullName == name))
                        found = t;
            }
            return types[name] = found;
        }
    }

    /// <summary>
    /// A prefab button's handler, given in prefabs.txt as "Type.Method(argument)": a click calls
    /// the static method (a property's setter is set_Name), or the method of the nearest object up
    /// the button's parents carrying the type, else of the scene's object of
    /// that type, with the argument (one at most; parameters left out take their default values).
    /// </summary>
    sealed class PrefabCall : MonoBehaviour
    {
        [SerializeField] internal string call;

        void OnClick()
        {
            MethodInfo method = Method(out object[] args);
            method.Invoke(method.IsStatic ? null : Owner(method.DeclaringType) ?? FindObjectOfType(method.DeclaringType), args);
        }

        // The button's own object or nearest ancestor carrying the type (a cell's button calls its cell).
        Object Owner(Type type)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.GetComponent(type) is Component c) return c;
            return null;
        }

        /// <summary>A setter's button (a switch) shows "chosen" while its property holds the button's value.</summary>
        public string chosen
        {
            get
            {
                MethodInfo method = Method(out object[] args);
                PropertyInfo p = method.IsSpecialName && method.Name.StartsWith("set_") ? method.DeclaringType.GetProperty(method.Name.Substring(4)) : null;
                return p != null && method.IsStatic && Equals(p.GetValue(null), args[0]) ? "chosen" : null;
            }
        }

        MethodInfo Method(out object[] args)
        {
            int dot = call.IndexOf('.'), open = call.IndexOf('(');
            string typeName = call.Substring(0, dot);
            Type type = Prefabs.FindType(typeName) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            MethodInfo method = type.GetMethod(call.Substring(dot + 1, open - dot - 1), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            string argument = call.Substring(open + 1, call.Length - open - 2);
            args = method.GetParameters().Select((p, i) => i == 0 && argument.Length > 0
                ? Convert.ChangeType(argument, p.ParameterType, System.Globalization.CultureInfo.InvariantCulture) : p.DefaultValue).ToArray();
            return method;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>A pixel buffer; EncodeToPNG writes a real PNG of it.</summary>
    public class Texture2D : Texture
    {
        Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            // The format and mipmap arguments are ignored, and every texture keeps full RGBA
            // pixels, so an alpha set on an RGB24 texture survives here, unlike in Unity.
            pixels = new Color32[width * height];
        }

        public static Texture2D blackTexture
        {
            get
            {
                Texture2D t = new Texture2D(4, 4);
                for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = new Color32(0, 0, 0, 255);
                return t;
            }
        }

        /// <summary>
        /// Coordinates outside the texture throw here, or land on the next row when only x
        /// overflows (x = width, y = 0 writes row 1, column 0), whereas Unity clamps or repeats
        /// them by the wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
        public Color[] GetPixels() { return pixels.Select(p => (Color)p).ToArray(); }
        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
        public void SetPixels(Color[] colors) { for (int i = 0; i < pixels.Length; i++) pixels[i] = colors[i]; }
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, pixels.Length); }
        public void Apply() { }

        /// <summary>An RGBA PNG, rows from the top as PNG lays them out (the texture's row 0 is its bottom).</summary>
        public byte[] EncodeToPNG()
        {
            byte[] raw = new byte[(width * 4 + 1) * height];
            for (int row = 0; row < height; row++)
            {
                int o = row * (width * 4 + 1);
                for (int x = 0; x < width; x++)
                {
                    Color32 p = pixels[(height - 1 - row) * width + x];
                    raw[o + 1 + x * 4] = p.r; raw[o + 2 + x * 4] = p.g; raw[o + 3 + x * 4] = p.b; raw[o + 4 + x * 4] = p.a;
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            BigEndian(header, 0, (uint)width); BigEndian(header, 4, (uint)height);
            header[8] = 8; header[9] = 6;
            Chunk(png, "IHDR", header);
            MemoryStream z = new MemoryStream();
            using (var deflate = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Optimal, true)) deflate.Write(raw, 0, raw.Length);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] b = new byte[4];
            BigEndian(b, 0, (uint)data.Length); s.Write(b, 0, 4);
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body, 0, body.Length);
            BigEndian(b, 0, Crc32(body)); s.Write(b, 0, 4);
        }
        static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte d in data)
            {
                crc ^= d;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// This always gives a shader of that name, whereas Unity gives null for a name it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        Material() { } // a blank placeholder that Resources.Load makes
        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// Only the shader, render queue and main texture are copied, so values set with
        /// SetTexture, SetFloat or SetColor are lost, while Unity's copy constructor takes all the
        /// properties.
        /// </summary>
        public Material(Material source) { shader = source.shader; renderQueue = source.renderQueue; mainTexture = source.mainTexture; }
        public Shader shader { get; set; }
        public int renderQueue { get; set; }
        /// <summary>
        /// The main texture is kept apart from the named properties, so SetTexture("_MainTex") does
        /// not change it here, though in Unity both refer to the same texture by default.
        /// </summary>
        public Texture mainTexture { get; set; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public Texture GetTexture(string name) { return properties.TryGetValue(name, out object v) ? v as Texture : null; }
        public void SetFloat(string name, float value) { properties[name] = value; }
        public float GetFloat(string name) { return properties.TryGetValue(name, out object v) && v is float f ? f : 0f; }
        public void SetColor(string name, Color value) { properties[name] = value; }
    }

    public sealed class Mesh : Object { }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// The getter gives the shared material itself, whereas Unity's getter makes a copy for
        /// this renderer on first use; here a change reaches every renderer that shares the
        /// material.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }
    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }
    /// <summary>
    /// The mesh getter likewise gives the shared mesh, whereas Unity's getter duplicates it for
    /// this filter.
    /// </summary>
    public class MeshFilter : Component { public Mesh sharedMesh { get; set; } public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } } }

    public class Collider : Component { public bool enabled { get; set; } = true; }
    public class BoxCollider : Collider { public Vector3 size { get; set; } public Vector3 center { get; set; } }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Any Camera found counts here, whatever its tag, whereas Unity's Camera.main is the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get { return FindObjectOfType<Camera>(); } }
        public float orthographicSize { get; set; } = 1f;
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
    }

    public sealed class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Play succeeds with no clip, and isPlaying stays true until Stop; the clip name of the
        /// overload below is ignored. In Unity, Play with no clip returns false, and isPlaying
        /// turns false when the animation ends.
        /// </summary>
        public bool Play() { isPlaying = true; return true; }
        public bool Play(string animation) { return Play(); }
        public void Stop() { isPlaying = false; }
    }

    /// <summary>Particles are not simulated: Play and Stop keep the state, and the modules their values.</summary>
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }
        public struct MainModule
        {
            internal ParticleSystem system;
            public MinMaxGradient startColor { get { return system.startColorValue; } set { system.startColorValue = value; } }
        }
        public struct TextureSheetAnimationModule
        {
            internal ParticleSystem system;
            public float flipU { get { return system.flip.x; } set { system.flip.x = value; } }
            public float flipV { get { return system.flip.y; } set { system.flip.y = value; } }
        }

        MinMaxGradient startColorValue = new MinMaxGradient(Color.white);
        Vector2 flip;

        public MainModule main { get { return new MainModule { system = this }; } }
        public TextureSheetAnimationModule textureSheetAnimation { get { return new TextureSheetAnimationModule { system = this }; } }
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        /// <summary>
        /// withChildren is ignored, so only this system's flag changes, whereas Unity's Play(true)
        /// also plays child systems.
        /// </summary>
        public void Play(bool withChildren) { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Stop(bool withChildren) { isPlaying = false; }
        public void Pause() { isPlaying = false; }
    }

    /// <summary>No Android runtime here: a Java object answers every call with its type's default.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }
        protected readonly string className;
        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public void Call(string methodName, params object[] args) { }
        public T Get<T>(string fieldName) { return default(T); }
        public T GetStatic<T>(string fieldName) { return default(T); }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public void CallStatic(string methodName, params object[] args) { }
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
