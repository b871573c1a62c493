// Stand-in for the Unity engine: state of the visual asset types (Shader, Material, Mesh, Texture2D) and Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        private static readonly List<string> propertyNames = new List<string>();

        // Built-in shaders the scripts look up, with the properties each declares.
        private static readonly Dictionary<string, string[]> builtinShaders = new Dictionary<string, string[]>
        {
            { "Standard", new[] { "_Color", "_MainTex", "_Glossiness", "_Metallic", "_EmissionColor" } },
            { "Unlit/Color", new[] { "_Color" } },
            { "Sprites/Default", new[] { "_MainTex", "_Color" } },
            { "UI/Default", new[] { "_MainTex", "_Color" } },
            { "Hidden/Internal-Colored", new[] { "_Color" } },
            { "Universal Render Pipeline/Lit", new[] { "_BaseColor", "_BaseMap", "_Smoothness", "_Metallic", "_EmissionColor" } },
            { "Universal Render Pipeline/Unlit", new[] { "_BaseColor", "_BaseMap" } }
        };

        private string[] declaredProperties = new string[0];

        internal Shader(string shaderName, string[] properties)
        {
            name = shaderName;
            declaredProperties = properties ?? new string[0];
        }

        /// <summary>A built-in shader by its full name, or null when the name is unknown.</summary>
        public static Shader Find(string name)
        {
            string[] properties;
            if (name == null || !builtinShaders.TryGetValue(name, out properties))
            {
                return null;
            }
            return new Shader(name, properties);
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!propertyIds.TryGetValue(name, out id))
            {
                id = propertyNames.Count;
                propertyNames.Add(name);
                propertyIds[name] = id;
            }
            return id;
        }

        internal static string IDToProperty(int id)
        {
            return id >= 0 && id < propertyNames.Count ? propertyNames[id] : "";
        }

        internal bool Declares(string property)
        {
            return Array.IndexOf(declaredProperties, property) >= 0;
        }
    }

    /// <summary>A shader plus a bag of named property values.</summary>
    public partial class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<string, object> pair in source.properties)
            {
                properties[pair.Key] = pair.Value;
            }
        }

        public Shader shader { get; set; }

        /// <summary>The main colour: "_BaseColor" on shaders that declare it, otherwise "_Color".</summary>
        public Color color
        {
            get { return GetColor(MainColorProperty); }
            set { SetColor(MainColorProperty, value); }
        }

        private string MainColorProperty
        {
            get { return shader != null && shader.Declares("_BaseColor") ? "_BaseColor" : "_Color"; }
        }

        public bool HasProperty(string name)
        {
            return properties.ContainsKey(name) || (shader != null && shader.Declares(name));
        }

        public void SetColor(string name, Color value)
        {
            properties[name] = value;
        }

        public void SetColor(int nameID, Color value)
        {
            SetColor(Shader.IDToProperty(nameID), value);
        }

        public Color GetColor(string name)
        {
            object value;
            return properties.TryGetValue(name, out value) && value is Color ? (Color)value : Color.white;
        }

        public void SetFloat(string name, float value)
        {
            properties[name] = value;
        }

        public void SetFloat(int nameID, float value)
        {
            SetFloat(Shader.IDToProperty(nameID), value);
        }

    }

    /// <summary>Mesh data arrays, bounds and blend shape names; nothing is uploaded anywhere.</summary>
    public partial class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private Vector2[] uvArray = new Vector2[0];
        private int[] triangleArray = new int[0];
        private readonly List<string> blendShapeNames = new List<string>();

        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set { vertexArray = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvArray.Clone(); }
            set { uvArray = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public int[] triangles
        {
            get { return (int[])triangleArray.Clone(); }
            set { triangleArray = value != null ? (int[])value.Clone() : new int[0]; }
        }

        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds result = new Bounds(vertexArray[0], Vector3.zero);
            for (int i = 1; i < vertexArray.Length; i++)
            {
                result.Encapsulate(vertexArray[i]);
            }
            bounds = result;
        }

        public int blendShapeCount
        {
            get { return blendShapeNames.Count; }
        }

        public int GetBlendShapeIndex(string blendShapeName)
        {
            return blendShapeNames.IndexOf(blendShapeName);
        }

    }

    /// <summary>A texture whose pixels are kept in memory.</summary>
    public partial class Texture2D : Texture
    {
        private Color[] pixels;

        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[Math.Max(0, width) * Math.Max(0, height)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        public void Apply()
        {
        }
    }

    /// <summary>
    /// Loads assets from folders named "Resources" under the scripts' src/ folder: a file whose path
    /// (without extension) matches gives a new asset of the asked type named after the file.
    /// </summary>
    public static partial class Resources
    {
        private static readonly Dictionary<string, Object> builtinResources = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            string file = FindResourceFile(path);
            if (file == null)
            {
                return null;
            }
            string assetName = Path.GetFileNameWithoutExtension(file);
            Object asset;
            if (typeof(T) == typeof(Shader))
            {
                // A shader file declares its full name in its first line: Shader "Group/Name".
                Match match = Regex.Match(File.ReadAllText(file), "Shader\\s+\"([^\"]+)\"");
                asset = new Shader(match.Success ? match.Groups[1].Value : assetName, new string[0]);
            }
            else if (typeof(T) == typeof(Texture2D) || typeof(T) == typeof(Texture))
            {
                asset = new Texture2D(1, 1);
            }
            else if (!typeof(T).IsAbstract && typeof(T).GetConstructor(Type.EmptyTypes) != null)
            {
                asset = (Object)Activator.CreateInstance(typeof(T));
            }
            else
            {
                return null;
            }
            if (!(asset is Shader))
            {
                asset.name = assetName;
            }
            return (T)asset;
        }

        /// <summary>An engine built-in asset, such as the "LegacyRuntime.ttf" font; the same object each time.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            Object asset;
            if (!builtinResources.TryGetValue(path, out asset))
            {
                asset = (Object)Activator.CreateInstance(typeof(T));
                asset.name = Path.GetFileNameWithoutExtension(path);
                builtinResources[path] = asset;
            }
            return asset as T;
        }

        private static string FindResourceFile(string path)
        {
            string srcFolder = FindSourceFolder();
            if (srcFolder == null || string.IsNullOrEmpty(path))
            {
                return null;
            }
            string relative = path.Replace('/', Path.DirectorySeparatorChar);
            foreach (string folder in Directory.GetDirectories(srcFolder, "Resources", SearchOption.AllDirectories))
            {
                string directory = Path.GetDirectoryName(Path.Combine(folder, relative));
                string fileName = Path.GetFileName(relative);
                if (!Directory.Exists(directory))
                {
                    continue;
                }
                foreach (string candidate in Directory.GetFiles(directory, fileName + ".*"))
                {
                    if (!candidate.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }

        /// <summary>Walks up from the program's folder to the first folder holding a src/ folder.</summary>
        private static string FindSourceFolder()
        {
            DirectoryInfo directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (directory != null)
            {
                string candidate = Path.Combine(directory.FullName, "src");
                if (Directory.Exists(candidate))
                {
                    return candidate;
                }
                directory = directory.Parent;
            }
            // Built to an artifacts path elsewhere: the src/ folder beside the stand-in's project.
            foreach (AssemblyMetadataAttribute metadata in typeof(Resources).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
            {
                if (metadata.Key == "SourceFolder" && Directory.Exists(metadata.Value))
                {
                    return Path.GetFullPath(metadata.Value);
                }
            }
            return null;
        }
    }
}
