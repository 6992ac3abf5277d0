namespace Infrastructure
{
    /// <summary>
    /// One step of a TileBasedMapGenerator run. Subclasses read their options from their config
    /// in the constructor and do their work in PerformStep, reading and writing the generator's
    /// shared data by the names their config gives.
    /// </summary>
    public abstract class TileMapGenStep
    {
        protected TileBasedMapGenerator gen;
        protected ConfigEntity config;

        protected TileMapGenStep(TileBasedMapGenerator gen, ConfigEntity config)
        {
            this.gen = gen;
            this.config = config;
        }

        /// <summary>
        /// The generator's types manager, so steps look types up as TypesManager.GetByKey.
        /// </summary>
        protected TypesManager TypesManager => gen.TypesManager;

        public abstract void PerformStep();

        /// <summary>
        /// The terrain ids shared by the steps of this generation.
        /// </summary>
        protected TileBasedMapGenerator.TerrainMapper GetTerrainMapper()
        {
            return gen.Terrains;
        }
    }
}
