// Stand-in for the Unity engine's SceneManager: scenes are builders the host registers; a loaded scene is built at the start of the next frame, before its Start pass.
// Leaves out additive and async loading, scene objects and DontDestroyOnLoad.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        internal static int pending = -1;

        /// <summary>Host: the code that builds scene buildIndex.</summary>
        public static void RegisterScene(int buildIndex, Action build) => builders[buildIndex] = build;

        public static void LoadScene(int sceneBuildIndex)
        {
            if (builders.ContainsKey(sceneBuildIndex)) pending = sceneBuildIndex;
            else Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been registered");
        }

        internal static void LoadPending()
        {
            if (pending < 0) return;
            int index = pending;
            pending = -1;
            Engine.DestroyAll();
            try
            {
                builders[index]();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
