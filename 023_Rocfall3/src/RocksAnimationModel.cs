/*
 * Holds the rock-path animation options: how rocks are chosen (by ID or by the current path
 * filter), which ID is used, auto zoom, and one-path animation.
 */
namespace Rocfall3
{
    public class RocksAnimationModel
    {
        public enum eRockSelection
        {
            [LORRAVIA.DescriptionWithFileLabel("By Rock ID", "ByRockID")]
            BY_ROCK_ID,

            [LORRAVIA.DescriptionWithFileLabel("Currently Filtered Paths", "UseFilter")]
            USE_FILTER,
        }

        /// <summary>
        /// Defaults: filtered paths, rock ID 0, no auto zoom, one path at a time.
        /// </summary>
        public RocksAnimationModel()
        {
            rockSelection = eRockSelection.USE_FILTER;
            rockID = 0;
            automaticallyZoomToPath = false;
            isAnimatingOnePath = true;
        }

        public eRockSelection rockSelection { get; set; }
        public int rockID { get; set; }

        public bool automaticallyZoomToPath { get; set; }
        public bool isAnimatingOnePath { get; set; }
    }
}
