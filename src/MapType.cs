namespace CALBERIA
{
    /// <summary>
    /// Biome ids as TerrainNoiseGen.GetMapType returns them: the index of the strongest splat layer.
    /// </summary>
    public static class MapType
    {
        public const int barren = 0;
        public const int grassland = 1;
        public const int sand = 2;
        public const int snow = 3;
    }
}
