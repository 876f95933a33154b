using System.Linq;

namespace LORRAVIA {
    public partial class DeveloperCommands : CommandList {
        /// <summary>
        /// The prompts shared by the commands that build block models from geometries.
        /// </summary>
        public static class CreateBlockModelFromGeometriesBaseUIC {
            /// <summary>
            /// Asks for the number of partitions along X, Y and Z, e.g. "10, 10, 5". Returns false,
            /// with all three at zero, when the prompt is cancelled or does not give three numbers.
            /// </summary>
            public static bool GetPartitionsFromUser(out (int X, int Y, int Z) partitions) {
                partitions = (0, 0, 0);

                if (!UserPromptUtility.GetValueFromUser("Enter the number of partitions along X, Y and Z (e.g. 10, 10, 5).", int.Parse, out var values)) {
                    return false;
                }

                int[] counts = values.ToArray();
                if (counts.Length != 3) {
                    return false;
                }

                partitions = (counts[0], counts[1], counts[2]);
                return true;
            }
        }
    }
}
