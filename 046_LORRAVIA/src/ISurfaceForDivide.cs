namespace LORRAVIA
{
    /// <summary>
    /// Marks a surface that divides the volumes it cuts (joints, persistent joint surfaces).
    /// </summary>
    public interface ISurfaceForDivide
    {
    }
}
