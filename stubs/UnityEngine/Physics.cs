// Stand-in for Unity's physics queries: the ground is each active Terrain's heightfield (on the terrain object's layer),
// every other active GameObject on a layer in the mask is a sphere of radius 0.5. No rigidbodies, colliders or triggers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Transform transform;
    }

    public static class Physics
    {
        private const float ObjectRadius = 0.5f;
        private const float Step = 0.05f;

        private struct Body
        {
            public GameObject go;
            public Terrain terrain;
            public bool still;
            public Vector3 position;
        }

        private static int cacheFrame = -1, cacheCount = -1;
        private static readonly List<Body> cache = new List<Body>();
        private static readonly List<Body> bodies = new List<Body>();

        // Active bodies on a layer in the mask that may reach within `reach` of `centre`. The object list is taken once a
        // frame; objects without scripts (scenery) are assumed not to move within the frame, so their positions are kept.
        private static List<Body> Bodies(int layerMask, Vector3 centre, float reach)
        {
            var objects = Engine.Objects;
            if (cacheFrame != Time.frameCount || cacheCount != objects.Count)
            {
                cache.Clear();
                foreach (var go in objects)
                {
                    var terrain = go.GetComponent<Terrain>();
                    bool still = terrain == null && go.GetComponent<MonoBehaviour>() == null;
                    cache.Add(new Body { go = go, terrain = terrain, still = still, position = still ? go.transform.position : default });
                }
                cacheFrame = Time.frameCount;
                cacheCount = objects.Count;
            }
            bodies.Clear();
            float r = reach + ObjectRadius;
            foreach (var b in cache)
            {
                if ((layerMask & (1 << b.go.layer)) == 0 || (b.still && (b.position - centre).sqrMagnitude > r * r))
                    continue;
                if (b.go.activeInHierarchy && (b.terrain == null || (b.terrain.enabled && b.terrain.terrainData != null)))
                    bodies.Add(b);
            }
            return bodies;
        }

        // Distance from p to the ground along the local surface normal (negative below ground).
        private static float GroundDistance(Terrain t, Vector3 p, out Vector3 normal)
        {
            TerrainData d = t.terrainData;
            Vector3 o = t.transform.position;
            float x = p.x - o.x, z = p.z - o.z;
            float hx = (d.SampleHeight(x + 1, z) - d.SampleHeight(x - 1, z)) * 0.5f;
            float hz = (d.SampleHeight(x, z + 1) - d.SampleHeight(x, z - 1)) * 0.5f;
            normal = new Vector3(-hx, 1, -hz).normalized;
            return (p.y - o.y - d.SampleHeight(x, z)) * normal.y;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask)
        {
            foreach (var b in Bodies(layerMask, position, radius))
            {
                if (b.terrain != null ? GroundDistance(b.terrain, position, out _) <= radius
                    : (b.go.transform.position - position).magnitude <= radius + ObjectRadius)
                    return true;
            }
            return false;
        }

        // Sweeps the sphere and reports the first contact. A sphere that starts touching the ground hits at distance 0
        // only when moving into it; one that starts inside an object sphere ignores that object, as in Unity.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            if (direction.magnitude < 1e-6f)
                return false;
            Vector3 dir = direction.normalized;
            bool found = false;
            foreach (var b in Bodies(layerMask, origin, maxDistance + radius))
            {
                RaycastHit hit;
                if (b.terrain != null ? CastGround(b.terrain, origin, radius, dir, maxDistance, out hit)
                    : CastSphere(b.go.transform, origin, radius, dir, maxDistance, out hit))
                {
                    if (!found || hit.distance < hitInfo.distance)
                        hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        private static bool CastGround(Terrain t, Vector3 origin, float radius, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            float gap = GroundDistance(t, origin, out Vector3 normal) - radius;
            float d = 0;
            if (gap <= 0)
            {
                if (Vector3.Dot(dir, normal) >= 0)
                    return false;
            }
            else
            {
                // March until the sphere touches, then halve the last step a few times.
                float prev = 0;
                while (gap > 0)
                {
                    if (d >= maxDistance)
                        return false;
                    prev = d;
                    d = Math.Min(d + Step, maxDistance);
                    gap = GroundDistance(t, origin + dir * d, out normal) - radius;
                }
                for (int i = 0; i < 8; i++)
                {
                    float mid = (prev + d) * 0.5f;
                    if (GroundDistance(t, origin + dir * mid, out Vector3 n) - radius > 0)
                        prev = mid;
                    else
                    {
                        d = mid;
                        normal = n;
                    }
                }
            }
            hit.distance = d;
            hit.normal = normal;
            hit.point = origin + dir * d - normal * radius;
            hit.transform = t.transform;
            return true;
        }

        private static bool CastSphere(Transform target, Vector3 origin, float radius, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Vector3 centre = target.position, rel = origin - centre;
            float r = radius + ObjectRadius;
            float c = Vector3.Dot(rel, rel) - r * r;
            if (c < 0)
                return false;
            float b = Vector3.Dot(rel, dir), disc = b * b - c;
            if (disc < 0)
                return false;
            float d = -b - MathF.Sqrt(disc);
            if (d < 0 || d > maxDistance)
                return false;
            hit.distance = d;
            hit.normal = (origin + dir * d - centre).normalized;
            hit.point = centre + hit.normal * ObjectRadius;
            hit.transform = target;
            return true;
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            foreach (var body in Bodies(layerMask, center, halfExtents.magnitude))
            {
                if (BoxOverlaps(body, center, halfExtents, orientation))
                    return true;
            }
            return false;
        }

        // Sweeps the turned box in small steps; every body it touches is reported once, at the first touching distance.
        // With maxDistance 0 this is an overlap test.
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.magnitude < 1e-6f ? Vector3.zero : direction.normalized;
            float step = Math.Max(0.05f, Math.Min(halfExtents.x, Math.Min(halfExtents.y, halfExtents.z)));
            foreach (var body in Bodies(layerMask, center, halfExtents.magnitude + maxDistance))
            {
                for (float d = 0; ; d = Math.Min(d + step, maxDistance))
                {
                    if (BoxOverlaps(body, center + dir * d, halfExtents, orientation))
                    {
                        Vector3 p = body.go.transform.position;
                        hits.Add(new RaycastHit { point = p, normal = -dir, distance = d, transform = body.go.transform });
                        break;
                    }
                    if (d >= maxDistance)
                        break;
                }
            }
            return hits.ToArray();
        }

        // Ground: any corner or the centre of the box below the ground. Object: the sphere touches the box.
        private static bool BoxOverlaps(Body body, Vector3 center, Vector3 half, Quaternion orientation)
        {
            if (body.terrain != null)
            {
                for (int i = 0; i < 9; i++)
                {
                    Vector3 corner = i == 8 ? Vector3.zero
                        : new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                    if (GroundDistance(body.terrain, center + orientation * corner, out _) <= 0)
                        return true;
                }
                return false;
            }
            Vector3 local = Quaternion.Inverse(orientation) * (body.go.transform.position - center);
            Vector3 closest = new Vector3(Math.Clamp(local.x, -half.x, half.x), Math.Clamp(local.y, -half.y, half.y), Math.Clamp(local.z, -half.z, half.z));
            return (local - closest).magnitude <= ObjectRadius;
        }
    }
}
