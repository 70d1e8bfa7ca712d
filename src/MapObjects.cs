/*
 * Serializable tree and rock prefab lists; terrain placement picks one entry per biome.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CALBERIA
{
    [System.Serializable]
    public class MapObjects
    {
        public string name;
        public List<GameObject> treeObjects;
        public List<GameObject> rockObjects;
    }
}
