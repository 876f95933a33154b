/*
 * Rebuilds geometry graph nodes while reading a legacy file. Most factories build one node type,
 * attach a shallow copy of the node's clean entity through GeometryNode.SetEntityData, and set its
 * external-divided flag and role. They then apply the stored properties stage by stage and restore
 * selection last. Stage and property keys are resolved through the reader's stages and
 * propertyData lookups, so both must already be filled before these factories run. Revolve,
 * sub-entity transformation and property applicator nodes skip those steps and only pass their
 * construction data to the node.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using Serilog;
using System;
using System.Collections.Generic;
using System.Windows;


namespace RS3
{
    public partial class RS3LegacyNodeReader
    {
        /// <summary>
        /// Each pair in appliedProperties is (stage key, property key). A property key equal to the
        /// fixed NULL_ sentinel string applies null for that stage instead of looking it up in
        /// propertyData. For example, the pair (stage key, sentinel) records an explicit null
        /// property for that stage, while any other key must exist in propertyData. The copied
        /// clean entity is cast to IIsosurface, so the cast throws InvalidCastException if
        /// CleanEntity does not implement it.
        /// </summary>
        private IsosurfaceNode CreateIsosurfaceNode(string UID, string Name, LabelModel label, bool isExternalDivided, string Role, List<Tuple<string, string>> appliedProperties, bool isSelected)
        {
            var n = new IsosurfaceNode(UID, Name, label, cad_project.GeomGraph, true,new RS3IsosurfaceData());

            var cleanEntity = (devDept.Eyeshot.Entities.IIsosurface)n.CleanEntity.ShallowCopy();
            GeometryNode.SetEntityData(cleanEntity, n);

            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (var pair in appliedProperties)
            {
                n.ApplyProperty(stages[pair.Item1], pair.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[pair.Item2]);
            }
            n.IsSelected = isSelected;
            return n;
        }


        /// <summary>
        /// Follows the same steps as the isosurface factory, but casts the clean entity copy to
        /// Mesh. It also colours the copy red and sets the byEntity colour method, so the entity's
        /// own colour is used instead of an inherited one.
        /// </summary>
        private YieldedElementSet CreateYieldedElementSet(string UID, string Name, LabelModel label, bool isExternalDivided, string Role, List<Tuple<string, string>> appliedProperties, bool isSelected)
        {
            var n = new YieldedElementSet(UID, Name, label, cad_project.GeomGraph, true);

            var cleanEntity = (devDept.Eyeshot.Entities.Mesh)n.CleanEntity.ShallowCopy();
            GeometryNode.SetEntityData(cleanEntity, n);
 

            cleanEntity.Color = System.Drawing.Color.Red;
            cleanEntity.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;

            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (var pair in appliedProperties)
            {
                n.ApplyProperty(stages[pair.Item1], pair.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[pair.Item2]);
            }
            n.IsSelected = isSelected;
            return n;
        }

        /// <summary>
        /// Like the yielded element set factory, this colours the copied mesh red. It leaves
        /// ColorMethod as the entity already has it.
        /// </summary>
        private ExteriorQueryNode CreateExteriorQueryNode(string UID, string Name, LabelModel label, bool isExternalDivided, string Role, List<Tuple<string, string>> appliedProperties, bool isSelected)
        {
            var n = new ExteriorQueryNode(UID, Name, label, cad_project.GeomGraph, true);

            var cleanEntity = (devDept.Eyeshot.Entities.Mesh)n.CleanEntity.ShallowCopy();
            GeometryNode.SetEntityData(cleanEntity, n);
 

            cleanEntity.Color = System.Drawing.Color.Red;

            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (var pair in appliedProperties)
            {
                n.ApplyProperty(stages[pair.Item1], pair.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[pair.Item2]);
            }
            n.IsSelected = isSelected;
            return n;
        }

        /// <summary>
        /// Follows the same construction and property steps as the other query factories, but
        /// applies no colour to the copied mesh.
        /// </summary>
        private ExcavationQueryNode CreateExcavationQueryNode(string UID, string Name, LabelModel label, bool isExternalDivided, string Role, List<Tuple<string, string>> appliedProperties, bool isSelected)
        {
            var n = new ExcavationQueryNode(UID, Name, label, cad_project.GeomGraph, true);

            var cleanEntity = (devDept.Eyeshot.Entities.Mesh)n.CleanEntity.ShallowCopy();
            GeometryNode.SetEntityData(cleanEntity, n);


            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (var pair in appliedProperties)
            {
                n.ApplyProperty(stages[pair.Item1], pair.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[pair.Item2]);
            }
            n.IsSelected = isSelected;
            return n;
        }

        /// <summary>
        /// Unlike the other factories, this one attaches the node to project.RS3ModelGraph rather
        /// than cad_project.GeomGraph. It passes a null argument together with resultMaterial to
        /// the constructor.
        /// </summary>
        private ModelFacetQueryNode CreateModelFacetQueryNode(string UID, string Name, LabelModel label, int resultMaterial, bool isExternalDivided, string Role, List<Tuple<string, string>> appliedProperties, bool isSelected)
        {
            ModelFacetQueryNode n = new ModelFacetQueryNode(UID, Name, label, project.RS3ModelGraph,
                 null, resultMaterial,true);

            var cleanEntity = (devDept.Eyeshot.Entities.Mesh)n.CleanEntity.ShallowCopy();
            GeometryNode.SetEntityData(cleanEntity, n);


            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (var pair in appliedProperties)
            {
                n.ApplyProperty(stages[pair.Item1], pair.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[pair.Item2]);
            }
            n.IsSelected = isSelected;
            return n;
        }

        /// <summary>
        /// Builds the node on cad_project.GeomGraph with the same null and resultMaterial arguments
        /// as the model facet query node, then runs the shared entity, role, property and selection
        /// steps.
        /// </summary>
        private DisplacementVectorsNode CreateDisplacementVectorsNode(string UID, string Name, LabelModel label, int resultMaterial, bool isExternalDivided, string Role, List<Tuple<string, string>> appliedProperties, bool isSelected)
        {
            DisplacementVectorsNode n = new DisplacementVectorsNode(UID, Name, label, cad_project.GeomGraph,
                 null, resultMaterial, true);

            var cleanEntity = (devDept.Eyeshot.Entities.Mesh)n.CleanEntity.ShallowCopy();
            GeometryNode.SetEntityData(cleanEntity, n);
 
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (var pair in appliedProperties)
            {
                n.ApplyProperty(stages[pair.Item1], pair.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[pair.Item2]);
            }
            n.IsSelected = isSelected;
            return n;
        }

        /// <summary>
        /// Matches the displacement vectors factory step for step; only the node type differs.
        /// </summary>
        private DeformationNode CreateDeformationNode(string UID, string Name, LabelModel label, int resultMaterial, bool isExternalDivided, string Role, List<Tuple<string, string>> appliedProperties, bool isSelected)
        {
            DeformationNode n = new DeformationNode(UID, Name, label, cad_project.GeomGraph,
                 null, resultMaterial, true);

            var cleanEntity = (devDept.Eyeshot.Entities.Mesh)n.CleanEntity.ShallowCopy();
            GeometryNode.SetEntityData(cleanEntity, n);

            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (var pair in appliedProperties)
            {
                n.ApplyProperty(stages[pair.Item1], pair.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[pair.Item2]);
            }
            n.IsSelected = isSelected;
            return n;
        }

        /// <summary>
        /// Only forwards the revolve parameters and always uses cad_project.GeomGraph with a null
        /// third argument. No role, properties, external-divided flag or selection are set here.
        /// </summary>
        private RevolveNode CreateRevolveNode(string UID, string Name, double startAngle, double deltaAngle, Vector3D revolvingAxis, Point3D center, int slices, double tolerance)
        {
            return new RevolveNode(UID, Name, null, cad_project.GeomGraph, startAngle, deltaAngle, revolvingAxis, center, slices, tolerance);
        }
		

        /// <summary>
        /// Passes two nulls ahead of the transformation. The node gets no entity copy, role,
        /// properties or selection state from this factory.
        /// </summary>
        private SubEntityTransformationNode CreateSubEntityTransformationNode(string UID, string Name, Transformation t)
        {
            return new SubEntityTransformationNode(UID, Name, null, null, t, cad_project.GeomGraph);
        }

        /// <summary>
        /// Picks the constructor overload by whether viewEntities is null, so callers may pass null
        /// when there are no view entities. Both overloads start with an empty GeometryNode list
        /// and receive the same parentPieces, appliedProperty, duration and graph.
        /// </summary>
        private PropertyApplicatorNode CreatePropertyApplicatorNode(string UID, string Name, List<EntityPiece> parentPieces, IList<Tuple<Entity, EntityLevel, List<int>>> viewEntities, PropertyData appliedProperty, BoundaryApplicationDuration duration)
        {
            PropertyApplicatorNode n;
            if (viewEntities == null) n = new PropertyApplicatorNode(UID, Name, new List<GeometryNode>(), parentPieces, appliedProperty, duration, cad_project.GeomGraph);
            else  n = new PropertyApplicatorNode(UID, Name, new List<GeometryNode>(), parentPieces, viewEntities, appliedProperty, duration, cad_project.GeomGraph);
            return n;
        }
    }
}
