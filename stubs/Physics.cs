/*
 * Stand-in for the Unity engine's physics queries (UnityEngine is not available here): ray casts
 * against the triangles of MeshColliders and the boxes of BoxColliders, layer masks, and the
 * CharacterController and Rigidbody components. No bodies are simulated: a Rigidbody only records
 * what it is told.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public struct LayerMask
    {
        private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };

        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        /// <summary>Unity's built-in layers; any other name gets the next free layer from 8 on its first lookup.</summary>
        public static int NameToLayer(string layerName)
        {
            if (!layers.TryGetValue(layerName, out int layer))
            {
                // Unity returns -1 for a layer name it has not defined. Here the first unknown
                // name gets 8, since the five built-in entries give max(8, 5 + 3), and the next
                // unknown name gets 9.
                layer = Math.Max(8, layers.Count + 3);
                layers[layerName] = layer;
            }
            return layer;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers);
        }

        /// <summary>The nearest hit on an enabled collider of an active object whose layer is in the mask.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            Ray ray = new Ray(origin, direction);
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (GameObject go in Host.scene)
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.components)
                {
                    if (c is Collider collider && collider.enabled && collider.Raycast(ray, out RaycastHit hit, maxDistance)
                        && (!found || hit.distance < hitInfo.distance))
                    {
                        hitInfo = hit;
                        found = true;
                    }
                }
            }
            return found;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        /// <summary>The nearest hit of the ray on this collider alone, within maxDistance.</summary>
        public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        protected bool Hit(Ray ray, float distance, Vector3 normal, float maxDistance, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit { point = ray.GetPoint(distance), normal = normal.normalized, distance = distance, collider = this };
            return distance <= maxDistance;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        /// <summary>Both faces of every triangle count; the normal faces back along the ray.</summary>
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (sharedMesh == null) return false;
            Vector3[] v = sharedMesh.vertices;
            int[] t = sharedMesh.triangles;
            for (int i = 0; i < v.Length; i++) v[i] = transform.TransformPoint(v[i]);
            float best = float.PositiveInfinity;
            Vector3 bestNormal = Vector3.zero;
            // The convex flag is not used, and back faces are hit too, whereas Unity's ray casts
            // pass through the back faces of mesh colliders by default and test a convex one
            // against its hull.
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 a = v[t[i]], e1 = v[t[i + 1]] - a, e2 = v[t[i + 2]] - a;
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-12f) continue;
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0 || u > 1) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(ray.direction, q) / det;
                if (w < 0 || u + w > 1) continue;
                float d = Vector3.Dot(e2, q) / det;
                if (d > 0 && d < best)
                {
                    best = d;
                    Vector3 n = Vector3.Cross(e1, e2);
                    bestNormal = Vector3.Dot(n, ray.direction) > 0 ? -n : n;
                }
            }
            return best < float.PositiveInfinity && Hit(ray, best, bestNormal, maxDistance, out hitInfo);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public Vector3 extents { get { return size * 0.5f; } set { size = value * 2f; } }

        /// <summary>A ray starting inside the box does not hit it.</summary>
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            // In local space the ray's parameter stays the world distance.
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            Vector3 e = extents;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < -e[i] || o[i] > e[i]) return false;
                    continue;
                }
                float t1 = (-e[i] - o[i]) / d[i], t2 = (e[i] - o[i]) / d[i];
                if (Math.Min(t1, t2) > near) { near = Math.Min(t1, t2); axis = i; }
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near > far || near <= 0) return false;
            Vector3 normal = Vector3.zero;
            normal[axis] = d[axis] > 0 ? -1f : 1f;
            return Hit(ray, near, transform.TransformDirection(normal), maxDistance, out hitInfo);
        }
    }

    /// <summary>
    /// Raycast is not overridden, so rays never hit this collider, unlike Unity, where it acts as a
    /// capsule of this radius and height.
    /// </summary>
    public class CharacterController : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
    }

    public class Rigidbody : Component
    {
        private bool sleeping = true;
        public bool isKinematic;
        /// <summary>The forces it was given, each with the point it was applied at.</summary>
        public readonly List<KeyValuePair<Vector3, Vector3>> forces = new List<KeyValuePair<Vector3, Vector3>>();

        public void WakeUp() { sleeping = false; }
        public bool IsSleeping() { return sleeping; }
        /// <summary>
        /// Recording a force leaves the sleeping flag as it is, whereas Unity wakes a sleeping body
        /// that is given a force.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position) { forces.Add(new KeyValuePair<Vector3, Vector3>(force, position)); }
    }
}
