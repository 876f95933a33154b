// Stand-in for devDept.Eyeshot.Entities.booleanFailureType (outside library not served by any registry): how a
// cut or boolean operation on an entity ended.
namespace devDept.Eyeshot.Entities
{
    public enum booleanFailureType
    {
        CorrectlyExecuted,
        Success = CorrectlyExecuted,
        CuttingPlaneOutsideObject,
        ItemDoesNotExist
    }
}
