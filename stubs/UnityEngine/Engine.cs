// Stand-in for the Unity engine (not Unity itself): meshes, renderers, materials, colliders,
// cameras, input, resources, layers and the attributes the scripts carry. Nothing is rendered and
// there is no physics: the host sends trigger messages itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;
    }

    public sealed class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];
        private Vector3[] m_normals = new Vector3[0];
        private Vector2[] m_uv = new Vector2[0];
        private List<int[]> m_subMeshes = new List<int[]> { new int[0] };

        public Bounds bounds { get; private set; }

        public Vector3[] vertices
        {
            get => (Vector3[])m_vertices.Clone();
            set => m_vertices = (Vector3[])value.Clone();
        }

        public Vector3[] normals
        {
            get => (Vector3[])m_normals.Clone();
            set => m_normals = (Vector3[])value.Clone();
        }

        public Vector2[] uv
        {
            get => (Vector2[])m_uv.Clone();
            set => m_uv = (Vector2[])value.Clone();
        }

        /// <summary>
        /// All submeshes' indices together; setting makes one submesh.
        /// </summary>
        public int[] triangles
        {
            get => m_subMeshes.SelectMany(t => t).ToArray();
            // Assigning triangles leaves the bounds as they were in this stub, so bounds change
            // only through RecalculateBounds; Unity recalculates them when triangles are assigned.
            set => m_subMeshes = new List<int[]> { (int[])value.Clone() };
        }

        public int subMeshCount
        {
            get => m_subMeshes.Count;
            set
            {
                while (m_subMeshes.Count < value)
                    m_subMeshes.Add(new int[0]);
                m_subMeshes.RemoveRange(value, m_subMeshes.Count - value);
            }
        }

        public Rendering.IndexFormat indexFormat { get; set; }

        public int[] GetTriangles(int submesh) => (int[])m_subMeshes[submesh].Clone();

        public void SetTriangles(List<int> triangles, int submesh)
        {
            // A 16-bit index buffer supports up to 65535 vertices: triangles that need more are
            // refused.
            if (indexFormat == Rendering.IndexFormat.UInt16 && triangles.Any(i => i > 65535))
            {
                Debug.LogError("Mesh.SetTriangles: indices above 65535 need IndexFormat.UInt32");
                return;
            }
            // Unity's SetTriangles recalculates bounds by default and refuses indices beyond the
            // vertex count; this stub does neither and checks only the 16-bit limit.
            m_subMeshes[submesh] = triangles.ToArray();
        }

        public void SetVertices(List<Vector3> inVertices) => m_vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => m_normals = inNormals.ToArray();
        /// <summary>
        /// The channel is ignored in this stub, so every channel overwrites uv, while Unity keeps
        /// channel 0 as uv and the higher channels separate.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) => m_uv = uvs.ToArray();

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            var min = new Vector3(m_vertices.Min(v => v.x), m_vertices.Min(v => v.y), m_vertices.Min(v => v.z));
            var max = new Vector3(m_vertices.Max(v => v.x), m_vertices.Max(v => v.y), m_vertices.Max(v => v.z));
            bounds = new Bounds { center = (min + max) / 2, size = max - min };
        }
    }

    public sealed class MeshFilter : Component
    {
        [field: SerializeField]
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            // The mesh getter returns the shared mesh itself in this stub; Unity's gives the
            // filter its own copy on first access.
            get => sharedMesh;
            set => sharedMesh = value;
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader in this stub, even a name no shader has, where Unity's
        /// Shader.Find returns null.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader?.name ?? "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_colors = new Dictionary<string, Color>(source.m_colors);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public void SetColor(string name, Color value) => m_colors[name] = value;
        public Color GetColor(string name) => m_colors.TryGetValue(name, out var c) ? c : Color.white;
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : default;
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] m_materials = new Material[0];
        private readonly MaterialPropertyBlock m_block = new MaterialPropertyBlock();

        [field: SerializeField]
        public bool enabled { get; set; } = true;

        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set => m_materials = (Material[])value.Clone();
        }

        public Material[] materials
        {
            // The array is new, but its entries are the shared materials themselves in this stub;
            // Unity's materials getter gives this renderer its own copy of each.
            get => (Material[])m_materials.Clone();
            set => m_materials = (Material[])value.Clone();
        }

        public Material sharedMaterial
        {
            get => m_materials.FirstOrDefault();
            set => m_materials = new[] { value };
        }

        public Material material
        {
            // The shared first material is returned itself in this stub; Unity's material getter
            // creates a copy for this renderer.
            get => m_materials.FirstOrDefault();
            set => m_materials = new[] { value };
        }

        public void GetMaterials(List<Material> m)
        {
            m.Clear();
            m.AddRange(m_materials);
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.colors.Clear();
            foreach (var pair in m_block.colors)
                properties.colors[pair.Key] = pair.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_block.colors.Clear();
            foreach (var pair in properties.colors)
                m_block.colors[pair.Key] = pair.Value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
        [field: SerializeField]
        public bool isTrigger { get; set; }

        [field: SerializeField]
        public bool enabled { get; set; } = true;
    }

    public sealed class BoxCollider : Collider
    {
        [field: SerializeField]
        public Vector3 size { get; set; } = Vector3.one;

        [field: SerializeField]
        public Vector3 center { get; set; }
    }

    public sealed class MeshCollider : Collider
    {
        [field: SerializeField]
        public bool convex { get; set; }

        [field: SerializeField]
        public Mesh sharedMesh { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        /// <summary>
        /// The first enabled camera tagged MainCamera in the scene.
        /// </summary>
        public static Camera main =>
            FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>
        /// The camera that rendered the last frame; null before the first frame.
        /// </summary>
        public static Camera current { get; internal set; }

        /// <summary>
        /// A plain perspective projection: pixels from the bottom left, z the depth in front of
        /// the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var f = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            var aspect = (float)pixelWidth / pixelHeight;
            var ndcX = local.x * f / aspect / local.z;
            var ndcY = local.y * f / local.z;
            return new Vector3((ndcX + 1f) / 2f * pixelWidth, (ndcY + 1f) / 2f * pixelHeight, local.z);
        }
    }

    public static class Input
    {
        internal static bool s_mouseDown;

        /// <summary>
        /// Only button 0 can report a press in this stub; Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && s_mouseDown;

        internal static void EndFrame()
        {
            s_mouseDown = false;
            EventSystems.EventSystem.s_pointerOverUI = false;
        }
    }

    public static class Application
    {
        public static bool isPlaying { get; set; } = true;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

        public static Object Load(string path) => s_assets.TryGetValue(path, out var asset) ? asset : null;
    }

    public struct LayerMask
    {
        private static string[] s_layers;

        /// <summary>
        /// Layers 0..31 as the project's settings name them (ProjectSettings/TagManager.asset
        /// beside the program); -1 for a name no layer has.
        /// </summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(Layers(), layerName);

        private static string[] Layers()
        {
            if (s_layers != null)
                return s_layers;
            var layers = new List<string>();
            var file = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset");
            if (File.Exists(file))
            {
                bool inLayers = false;
                foreach (var line in File.ReadAllLines(file))
                {
                    var t = line.Trim();
                    if (t.EndsWith(":"))
                        inLayers = t == "layers:";
                    else if (inLayers && t.StartsWith("-"))
                        layers.Add(t.Substring(1).Trim());
                }
            }
            else
            {
                layers.AddRange(new[] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" });
            }
            while (layers.Count < 32)
                layers.Add("");
            return s_layers = layers.ToArray();
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
    }
}

namespace UnityEngine
{
    public sealed class LineRenderer : Renderer
    {
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16,
        UInt32
    }
}
