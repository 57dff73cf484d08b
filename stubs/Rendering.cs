/*
 * Stand-in for the Unity engine's meshes, renderers, materials, textures, lights, cameras, gizmos and
 * immediate-mode GUI (UnityEngine is not available here). Nothing is drawn: meshes and camera
 * projection do their real maths, and each GUI label's text is kept in Host.Labels for the frame.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0], m_normals = new Vector3[0];
        private Vector2[] m_uv = new Vector2[0], m_uv2 = new Vector2[0];
        private Vector4[] m_tangents = new Vector4[0];
        private int[] m_triangles = new int[0];
        public Bounds bounds;

        // The arrays are handed out and taken in as copies, as in Unity.
        public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = (Vector3[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])m_normals.Clone(); } set { m_normals = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_uv.Clone(); } set { m_uv = (Vector2[])value.Clone(); } }
        public Vector2[] uv2 { get { return (Vector2[])m_uv2.Clone(); } set { m_uv2 = (Vector2[])value.Clone(); } }
        public Vector4[] tangents { get { return (Vector4[])m_tangents.Clone(); } set { m_tangents = (Vector4[])value.Clone(); } }
        public int[] triangles
        {
            get { return (int[])m_triangles.Clone(); }
            set { m_triangles = (int[])value.Clone(); RecalculateBounds(); }
        }

        public void Clear()
        {
            m_vertices = new Vector3[0];
            m_normals = new Vector3[0];
            m_uv = new Vector2[0];
            m_uv2 = new Vector2[0];
            m_tangents = new Vector4[0];
            m_triangles = new int[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            bounds = new Bounds(m_vertices.Length > 0 ? m_vertices[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 v in m_vertices) bounds.Encapsulate(v);
        }

        /// <summary>Each vertex normal is the normalized sum of the (area-weighted) normals of its triangles.</summary>
        public void RecalculateNormals()
        {
            Vector3[] sums = new Vector3[m_vertices.Length];
            for (int i = 0; i + 2 < m_triangles.Length; i += 3)
            {
                int a = m_triangles[i], b = m_triangles[i + 1], c = m_triangles[i + 2];
                Vector3 n = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                sums[a] += n;
                sums[b] += n;
                sums[c] += n;
            }
            for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
            m_normals = sums;
        }
    }

    public class MeshFilter : Component
    {
        private Mesh m_mesh;
        public Mesh sharedMesh { get { return m_mesh; } set { m_mesh = value; } }
        public Mesh mesh
        {
            // Unity copies an assigned shared mesh on the first read of mesh and keeps that copy.
            // This stub returns the shared mesh itself, so edits through mesh also change
            // sharedMesh.
            get { return m_mesh ?? (m_mesh = new Mesh()); }
            set { m_mesh = value; }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material() { }
        public Material(Material source) { textures = new Dictionary<string, Texture>(source.textures); }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }
        public Texture GetTexture(string propertyName) { return textures.TryGetValue(propertyName, out Texture t) ? t : null; }
    }

    public class Renderer : Component
    {
        private bool m_instanced;
        public bool enabled = true;
        public Material sharedMaterial;

        /// <summary>This renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!m_instanced)
                {
                    Material m = sharedMaterial == null ? new Material() : new Material(sharedMaterial);
                    m.name = (sharedMaterial == null ? "Default-Material" : sharedMaterial.name) + " (Instance)";
                    sharedMaterial = m;
                    m_instanced = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; m_instanced = true; }
        }

        /// <summary>The world-space box around the mesh's bounds through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = filter.sharedMesh.bounds, world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    world.Encapsulate(transform.TransformPoint(Corner(local, i)));
                }
                return world;
            }
        }

        /// <summary>Corner i (0 to 7) of the box: bits 0, 1 and 2 of i pick the high x, y and z.</summary>
        private static Vector3 Corner(Bounds b, int i)
        {
            Vector3 e = b.extents;
            return b.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
        }

        /// <summary>True while enabled, on an active object, with part of its box in the main camera's view.</summary>
        public bool isVisible
        {
            get
            {
                // Unity counts a renderer visible when any camera, the scene view included, needs
                // to draw it. This stub asks only Camera.main whether one of the box's eight
                // corners or its centre is on screen in front of it, so a box wider than the view
                // reads as not visible.
                Camera cam = Camera.main;
                if (!enabled || !gameObject.activeInHierarchy || cam == null) return false;
                Bounds b = bounds;
                for (int i = 0; i < 9; i++)
                {
                    Vector3 s = cam.WorldToScreenPoint(i == 8 ? b.center : Corner(b, i));
                    if (s.z > 0 && s.x >= 0 && s.x <= Screen.width && s.y >= 0 && s.y <= Screen.height) return true;
                }
                return false;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class AudioListener : Behaviour { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The first enabled camera on an active object.</summary>
        public static Camera main
        {
            get
            {
                // Unity takes the first enabled camera tagged MainCamera. This stub ignores tags
                // and takes the first enabled camera on an active object in Host.scene's order.
                foreach (GameObject go in Host.scene)
                {
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled && go.activeInHierarchy) return cam;
                }
                return null;
            }
        }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        private float TanHalfFov { get { return MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
        private float Aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>The ray from the camera through a screen point ((0, 0) at the bottom left).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 local = new Vector3((2f * position.x / Screen.width - 1f) * TanHalfFov * Aspect,
                                        (2f * position.y / Screen.height - 1f) * TanHalfFov, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }

        /// <summary>Pixels from the bottom left, and z the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((local.x / (local.z * TanHalfFov * Aspect) + 1f) * 0.5f * Screen.width,
                               (local.y / (local.z * TanHalfFov) + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public static class Screen
    {
        /// <summary>Set by the host.</summary>
        public static int width { get; set; } = 1024;
        public static int height { get; set; } = 768;
    }

    public static class Gizmos
    {
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public class GUISkin : ScriptableObject { }

    [Serializable]
    public class GUIStyle { }

    public static class GUI
    {
        public static GUISkin skin { get; set; }
        public static Color color { get; set; } = Color.white;

        /// <summary>While the left button is held over the rect, the pointer's x from leftValue at its left edge to rightValue at its right; else the value, clamped.</summary>
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            float x = Input.mousePosition.x, y = Screen.height - Input.mousePosition.y;
            // Unity's slider keeps following a drag that leaves the rect and allows for the
            // thumb's width. This stub maps the pointer's x straight across the rect, and only
            // while the button is down inside it.
            if (Input.GetMouseButton(0) && x >= position.xMin && x <= position.xMax && y >= position.yMin && y <= position.yMax)
            {
                return Mathf.Lerp(leftValue, rightValue, (x - position.x) / position.width);
            }
            return Math.Clamp(value, Math.Min(leftValue, rightValue), Math.Max(leftValue, rightValue));
        }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginVertical() { }
        public static void EndVertical() { }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void FlexibleSpace() { }
        public static void Label(string text) { Host.Labels.Add(text); }
        public static void Label(string text, GUIStyle style) { Host.Labels.Add(text); }
        /// <summary>
        /// Returns the value unchanged whatever the input, where Unity's scrollbar lets the user
        /// move it.
        /// </summary>
        public static float HorizontalScrollbar(float value, float size, float leftValue, float rightValue) { return value; }
    }
}
