/*
 * Lists the XY, YZ and XZ axis planes, with NONE meaning none of them.
 */
namespace CADModelSpace3D
{
    public enum AXISALIGNPLANETYPE { XY, YZ, XZ, NONE }
}
