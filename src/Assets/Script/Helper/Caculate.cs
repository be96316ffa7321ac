using UnityEngine;

namespace DStore
{
    /// <summary>
    /// Positions and sizes worked out for the store and the decoration panels (RallaLin.Caculate is the same class).
    /// </summary>
    public class Caculate
    {
        /// <summary>
        /// A random point on an open grid of the floor the store shows (StoreLayoutManager's floor):
        /// open grids are "x_y" keys, each a square of store_grid_width starting at (x, y) * width.
        /// </summary>
        public static Vector3 GetRandomPositionInStore()
        {
            StoreLayoutManager layoutManager = GameObject.FindObjectOfType<StoreLayoutManager>();
            GameData.FloorData floorData = layoutManager.PlacementData.GetPlacementByFloor(layoutManager.floor);
            string grid = floorData.open_grid[Random.Range(0, floorData.open_grid.Count)];
            string[] index = grid.Split('_');
            float gridWidth = ConfigManager.GetData("store_grid_width").AsFloat;
            float x = (int.Parse(index[0]) + Random.value) * gridWidth;
            float z = (int.Parse(index[1]) + Random.value) * gridWidth;
            return new Vector3(x, 0f, z);
        }

        /// <summary>The scale that fits a sprite of that size inside the panel, keeping its shape.</summary>
        public static float GetAppearanceRatio(Vector2 panelSize, Vector2 spriteSize)
        {
            return Mathf.Min(panelSize.x / spriteSize.x, panelSize.y / spriteSize.y);
        }
    }
}
