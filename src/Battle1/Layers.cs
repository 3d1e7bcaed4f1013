/*
 * Indexes layers; the six before LAYERS_COUNT make it six, and special layers follow it.
 */
using UnityEngine;


namespace Battle1
{
    public enum Layers
    {
        LAYER_HERO_5 = 0,
        LAYER_HERO_10,
        LAYER_DUMMY_1,
        LAYER_ENEMY_5,
        LAYER_ENEMY_10,
        LAYER_DUMMY_2,
        LAYERS_COUNT,
        /// <summary>
        /// Evaluates to 7, so the members after it take 8, 9 and 10.
        /// </summary>
        LAYERS_CAMERAS = LAYERS_COUNT + 1,
        LAYERS_BOSS,
        LAYERS_UIDS, // Layer from getUidByMask()
        LAYERS_ENTITY, // to skip _uid entities
    }
}
