
/*
 * Opens a window for assigning water to materials in a project.
 */
namespace LORRAVIA
{
    public interface IAssignWaterToMaterials
    {
        void ShowAssignWaterToMaterialWindow(CAD3DWorkspace workspace, CAD3DProject proj);
       
    }
}
