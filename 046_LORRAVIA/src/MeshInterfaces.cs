/*
 * Declares small mesh-related contracts: constraint UIDs, geometry-processing arguments, whether a
 * mesh exists, refinement regions with their settings and active flag, element and joint element
 * IDs, joint-element generation, and an event for topographic element changes.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public interface IAdditionalMeshConstraint
    {
        string UID { get; }
    }

    public interface ICM2GeomProc
    {
        GeomProcArgs GeomArgs { get; }
    }

    public interface IMeshableModel
    {
        bool DoesMeshExist { get; }
    }

    /// <summary>
    /// Interface for mesh refinement regions.
    /// </summary>
    public interface IMeshRefinement
    {
        Entity RefinementRegion { get; }
        MeshRefinementSettings RefinementSettings { get; }
        bool Active { get; }
    }

    public interface IElement
    {
        int eID { get; }
        List<int> nIDs { get; }
    }

    /// <summary>
    /// Combines IStagedElement and IElement and adds a uID and a sub-entity index.
    /// </summary>
    public interface IJointElement : IStagedElement, IElement
    {
        string uID { get; }
        int subEntityIdx { get; }
    }

    /// <summary>
    /// Interface for meshers that generate joint elements.
    /// </summary>
    public interface IJointedMesher3D
    {
        StagedSolidJointer SolidJointer { get; }
        IReadOnlyList<int> GetElementAtStage(int eID, Stage s);
        JointElementGenerator JointElements { get; }
        void InitializeJointElementGenerator();
    }

    public interface IElementForTopographicChangedProvider
    {
        event ElementForTopographicChanged ElementForTopographicChangedEvent;
        Mesh GetMesh();

        /// <summary>
        /// The delegate is nested inside the interface, which needs C# 8 or later, so outside code
        /// names it IElementForTopographicChangedProvider.ElementForTopographicChanged.
        /// </summary>
        public delegate void ElementForTopographicChanged(Mesh mesh);
    }
}
