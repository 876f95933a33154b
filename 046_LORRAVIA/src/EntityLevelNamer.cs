/*
 * Turns an EntityLevel into its display word (Edge, Face or Vertex), and turns any other value
 * into an empty string.
 */
namespace LORRAVIA
{
    public static class EntityLevelNamer
    {
        public static string getName(EntityLevel level)
        {
            switch (level)
            {
                case EntityLevel.EDGE:
                    return "Edge";
                case EntityLevel.FACE:
                    return "Face";
                case EntityLevel.VERTEX:
                    return "Vertex";
                default:
                    return "";
            }
        }
    }
}
