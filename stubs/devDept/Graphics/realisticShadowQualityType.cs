// Stand-in for devDept.Graphics.realisticShadowQualityType (outside library not served by any registry): the realistic shadow qualities.

namespace devDept.Graphics
{
    public enum realisticShadowQualityType
    {
        Default,
        Low,
        High,
    }
}
