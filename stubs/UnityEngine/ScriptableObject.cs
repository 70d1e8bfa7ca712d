// Stand-in for the Unity engine's ScriptableObject: a data asset made in code.
// Leaves out asset files and OnDisable/OnDestroy on unload.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.WakeAsset(so);
            return so;
        }
    }
}
