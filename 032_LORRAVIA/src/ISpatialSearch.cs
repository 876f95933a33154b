/*
 * Assembly-internal contract that runs a spatial search for a primitive action in a project, given
 * wizard parameters, the picked node UID and the application duration.
 */
namespace LORRAVIA
{
    internal interface ISpatialSearch
    {
        SpatialSearchOutput DoSpatialSearch(
            GeometryNode primitive_action,
            CAD3DProject proj,
            BCApplicationWizardParameters wizard_params,
            string picked_geometry_node_uid,
            BoundaryApplicationDuration duration);
    }
}
