// Stand-in for the Unity engine's Object: names, ids, Unity null semantics, Destroy, Instantiate, FindFirstObjectByType.
// Leaves out native objects, asset loading and most Find variants.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        string _name = "";
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }
        public int GetInstanceID() => id;

        static bool Alive(Object o) => (object)o != null && !o.destroyed;

        public static implicit operator bool(Object o) => Alive(o);

        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null, bn = (object)b == null;
            if (an || bn) return an && bn || (an ? !Alive(b) : !Alive(a));
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj, float t = 0) => Engine.ScheduleDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is Component c) return (T)Clone(original, null, false, c.transform.position, c.transform.rotation);
            if (original is GameObject g) return (T)Clone(original, null, false, g.transform.position, g.transform.rotation);
            return (T)Clone(original, null, false, default, default);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, false, position, rotation);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, true, default, default);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (!worldPositionStays) return Instantiate(original, parent);
            var t = original is Component c ? c.transform : ((GameObject)(Object)original).transform;
            return (T)Clone(original, parent, false, t.position, t.rotation);
        }

        /// <summary>
        /// Checks only components on active game objects, so asking for GameObject or an asset type
        /// always gives null in this stub. Unity's version can return such objects too.
        /// </summary>
        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (var go in Engine.Objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components)
                    if (c is T t) return t;
            }
            return null;
        }

        // Copies the whole hierarchy (or the asset), re-pointing references inside it, then wakes the clone.
        // local = true: the original root's local pose is kept under the new parent; else position/rotation are world.
        static Object Clone(Object original, Transform parent, bool local, Vector3 position, Quaternion rotation)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                var asset = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = asset;
                Serialization.CopyFields(original, asset, map);
                asset.name = original.name + "(Clone)";
                if (asset is ScriptableObject so) Engine.WakeAsset(so);
                return asset;
            }
            var srcRoot = original is Component oc ? oc.gameObject : (GameObject)original;
            var root = CloneTree(srcRoot, map);
            root.building = true;
            foreach (var pair in map)
                if (pair.Key is Component sc && !(sc is Transform))
                {
                    Serialization.CopyFields(sc, pair.Value, map);
                    Serialization.Normalize(pair.Value, 0);
                }
            root.name = srcRoot.name + "(Clone)";
            var rt = root.transform;
            if (parent != null)
            {
                rt.parent_ = parent;
                parent.children.Add(rt);
            }
            if (!local)
            {
                rt.position = position;
                rt.rotation = rotation;
            }
            Engine.ChangeActivity(root, () => root.building = false);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, false) { layer = src.layer, activeSelf_ = src.activeSelf_ };
            map[src] = go;
            map[src.transform] = go.transform;
            var t = go.transform;
            t.localPosition_ = src.transform.localPosition_;
            t.localRotation_ = src.transform.localRotation_;
            t.localScale = src.transform.localScale;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (copy is Behaviour b) b.enabled_ = ((Behaviour)c).enabled_;
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.parent_ = t;
                t.children.Add(cc.transform);
            }
            return go;
        }
    }
}
