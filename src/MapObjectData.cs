/*
 * A Unity asset, created from the Terrain menu, that holds a list of map objects along with the
 * materials used for trees and for rocks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CALBERIA
{
    [CreateAssetMenu(fileName = "New Map Object Data Set", menuName = "Terrain/Map Object Data")]
    public class MapObjectData : ScriptableObject
    {
        public List<MapObjects> mapObjects;
        public List<Material> treeObjectMaterials;
        public List<Material> rockObjectMaterials;
    }
}
