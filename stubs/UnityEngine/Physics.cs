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

        private static int cacheFrame = -1, cacheCount = -1;
        private static readonly List<(GameObject go, Terrain terrain)> cache = new List<(GameObject, Terrain)>();
        private static readonly List<(GameObject go, Terrain terrain)> bodies = new List<(GameObject, Terrain)>();

        // Active objects on a layer in the mask, with their Terrain if they have one (rebuilt once a frame).
        private static List<(GameObject go, Terrain terrain)> Bodies(int layerMask)
        {
            var objects = Engine.Objects;
            if (cacheFrame != Time.frameCount || cacheCount != objects.Count)
            {
                cache.Clear();
                foreach (var go in objects)
                    cache.Add((go, go.GetComponent<Terrain>()));
                cacheFrame = Time.frameCount;
                cacheCount = objects.Count;
            }
            bodies.Clear();
            foreach (var b in cache)
            {
                if (b.go && (layerMask & (1 << b.go.layer)) != 0 && b.go.activeInHierarchy
                    && (b.terrain == null || (b.terrain.enabled && b.terrain.terrainData != null)))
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
            foreach (var (go, terrain) in Bodies(layerMask))
            {
                if (terrain != null ? GroundDistance(terrain, position, out _) <= radius
                    : (go.transform.position - position).magnitude <= radius + ObjectRadius)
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
            foreach (var (go, terrain) in Bodies(layerMask))
            {
                RaycastHit hit;
                if (terrain != null ? CastGround(terrain, origin, radius, dir, maxDistance, out hit)
                    : CastSphere(go.transform, origin, radius, dir, maxDistance, out hit))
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
            foreach (var body in Bodies(layerMask))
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
            foreach (var body in Bodies(layerMask))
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
        private static bool BoxOverlaps((GameObject go, Terrain terrain) body, Vector3 center, Vector3 half, Quaternion orientation)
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
