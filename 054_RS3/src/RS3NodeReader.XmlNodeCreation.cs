/*
 * Rebuilds four kinds of geometry-graph node (box region of interest, contour plane, Slide3D
 * result, SSR geometry) from their XML elements. Each method reads attributes and child elements
 * first, then passes a delegate to ConstructionHelper.AddAction that constructs the node. Inside
 * that delegate it applies the reader's Role, stage properties and selection state. The delegate
 * reads instance fields such as appliedProperties, stages, propertyData, Role and isSelected when
 * it runs, not when it is created, so those fields must still describe this node at that point.
 */
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Linq;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;
using System.Windows;
using devDept.Graphics;
using devDept.Eyeshot.Entities;
using Dallatix.Utilities;
using System.IO.Compression;
using CADModel;

namespace RS3
{
    public partial class RS3NodeReader : NodeReader
    {
        /// <summary>
        /// Box geometry is parsed eagerly, outside the delegate. A missing E1/E2/iDir child makes
        /// InnerText throw on null, and non-numeric text makes double.Parse throw, both before any
        /// node is queued.
        /// </summary>
        protected override void CreatePrimitiveBox(XmlDocument xml, XmlNode node)
        {
            //XML node properties
            XmlNode geomNode = node.SelectSingleNode("GeometryProperties");
            // createRidge is an optional attribute. When it is absent, param.createRidge keeps
            // whatever default PrimitiveBoxParameters gives it.
            XmlAttribute createRidgeAtt = geomNode.Attributes["createRidge"];

            string UID = node.Attributes["UID"].Value;
            string Name = node.Attributes["Name"].Value;

            string e1_x = geomNode.SelectSingleNode("E1_x").InnerText;
            string e1_y = geomNode.SelectSingleNode("E1_y").InnerText;
            string e1_z = geomNode.SelectSingleNode("E1_z").InnerText;

            string e2_x = geomNode.SelectSingleNode("E2_x").InnerText;
            string e2_y = geomNode.SelectSingleNode("E2_y").InnerText;
            string e2_z = geomNode.SelectSingleNode("E2_z").InnerText;

            string iDir_x = geomNode.SelectSingleNode("iDir_x").InnerText;
            string iDir_y = geomNode.SelectSingleNode("iDir_y").InnerText;
            string iDir_z = geomNode.SelectSingleNode("iDir_z").InnerText;

            PrimitiveBoxParameters param = new PrimitiveBoxParameters();

            // Invariant culture keeps "1.5" meaning one and a half on every machine. Under a
            // locale that uses a comma decimal separator, the dot would otherwise be misread.
            param.E1.X = double.Parse(e1_x, CultureInfo.InvariantCulture);
            param.E1.Y = double.Parse(e1_y, CultureInfo.InvariantCulture);
            param.E1.Z = double.Parse(e1_z, CultureInfo.InvariantCulture);

            param.E2.X = double.Parse(e2_x, CultureInfo.InvariantCulture);
            param.E2.Y = double.Parse(e2_y, CultureInfo.InvariantCulture);
            param.E2.Z = double.Parse(e2_z, CultureInfo.InvariantCulture);

            param.iDir.X = double.Parse(iDir_x, CultureInfo.InvariantCulture);
            param.iDir.Y = double.Parse(iDir_y, CultureInfo.InvariantCulture);
            param.iDir.Z = double.Parse(iDir_z, CultureInfo.InvariantCulture);

            if (createRidgeAtt != null)
                param.createRidge = bool.Parse(createRidgeAtt.InnerText);

            //parameters
            int GridSpacingX = 15;
            // The same 15-unit spacing on each axis is used both to generate the field points
            // below and in SetParameters inside the delegate, so the stored spacing matches the
            // generated grid.
            int GridSpacingY = 15;
            int GridSpacingZ = 15;

            List<CAD> origEntity = new List<CAD>();
            GeometryNode.GetEntityData(node.SelectSingleNode("OrigEntity"), entity, origEntity);
            List<CAD> cleanEntity = new List<CAD>();
            GeometryNode.GetEntityData(node.SelectSingleNode("CleanEntity"), Ca, cleanEntity);
            // Field points are computed once here at read time and captured by the delegate,
            // rather than being regenerated when the node is built.
            List<Point3D> fieldPoints = CADModel.FieldPointGenerator.GenerateFieldPoints(Ca[0] as devDept.Eyeshot.Entities.Mesh, GridSpacingX, GridSpacingY, GridSpacingZ);

            ConstructionHelper.AddAction(delegate ()
            {

                RegionOfInterestNode n = new RegionOfInterestNode(UID, Name, origEntity, cleanEntity, (CAD3DGraph)(cad_project.GeomGraph as RS3ModelGraph), true, RS3ModelGraph.REGION_OF_INTEREST_ROLE, param);
                n.SetParameters(GridSpacingX, GridSpacingY, GridSpacingZ, false);
                n.SetFieldPoints(fieldPoints, false);
                CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;

                //properties
                foreach (Tuple<string, string> s in appliedProperties)
                {
                    // Entries whose stage key is not in stages are skipped. The sentinel string
                    // applies a null property, and any other value is looked up in propertyData.
                    if(stages.Contains(s.Item1))
                        n.ApplyProperty(stages[s.Item1], s.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[s.Item2]);
                }

                n.IsSelected = isSelected;
            });
        }

        protected override void CreateContourPlaneNode(XmlDocument xml, XmlNode node)
        {
            // The contour plane data comes from the element's first child, so that child must be
            // the data element and must be present.
            ContourPlaneNodeData data = new ContourPlaneNodeData(node.FirstChild);

            //XML node properties
            string UID = node.Attributes["UID"].Value;
            string Name = node.Attributes["Name"].Value;

            ContourPlaneNode newNode = null;

            ConstructionHelper.AddAction(delegate ()
            {
                newNode = new ContourPlaneNode(Name, cad_project.GeomGraph, data);

                CAD3DGraph.SetIsExternalDivided(newNode, isExternalDivided);
                newNode.Role = Role;

                //properties
                foreach (Tuple<string, string> s in appliedProperties)
                {
                    if(stages.Contains(s.Item1))
                        newNode.ApplyProperty(stages[s.Item1], s.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[s.Item2]);
                }

                newNode.IsSelected = isSelected;
            });
        }

        protected override void CreateSlide3DResultNode(XmlDocument xml, XmlNode node)
        {
            //XML node properties
            string UID = node.Attributes["UID"].Value;
            string Name = node.Attributes["Name"].Value;
            
            List<CAD> origEntity = new List<CAD>();
            GeometryNode.GetEntityData(node.SelectSingleNode("OrigEntity"), entity, origEntity);
            List<CAD> cleanEntity = new List<CAD>();
            GeometryNode.GetEntityData(node.SelectSingleNode("CleanEntity"), Ca, cleanEntity);
            LabelModel label = new LabelModel(node.SelectSingleNode("Label"));

            Slide3DResultNode n = null;

            ConstructionHelper.AddAction(delegate ()
            {
                // Unlike the other node kinds, the label is parsed from a "Label" child element.
                // The remaining two flags are passed as false and true.
                n = new Slide3DResultNode(UID, Name, origEntity, cleanEntity, label, cad_project.GeomGraph, false, true);

                // cleanEntity is handed to SetEntityData only after the node exists, because the
                // call takes the new node as its second argument.
                GeometryNode.SetEntityData(cleanEntity, n);

                n.Role = Role;

                //properties
                foreach (Tuple<string, string> s in appliedProperties)
                {
                    // Here stage keys are not checked against stages, and every stage gets a null
                    // property regardless of Item2. Each stage key in appliedProperties must
                    // therefore be resolvable by stages.
                    n.ApplyProperty(stages[s.Item1], null);
                }

                // Selection is always cleared for this node kind instead of taking isSelected, and
                // SetIsExternalDivided is not called.
                n.IsSelected = false;
            });
        }

        protected override void CreateSSRGeomNode(XmlDocument xml, XmlNode node)
        {
            //XML node properties
            string UID = node.Attributes["UID"].Value;
            string Name = node.Attributes["Name"].Value;
            
            List<CAD> origEntity = new List<CAD>();
            GeometryNode.GetEntityData(node.SelectSingleNode("OrigEntity"), entity, origEntity);
            List<CAD> cleanEntity = new List<CAD>();
            GeometryNode.GetEntityData(node.SelectSingleNode("CleanEntity"), Ca, cleanEntity);

            SSRGeomNode n = null;

            ConstructionHelper.AddAction(delegate ()
            {
                // The fifth constructor argument is passed as null, where the Slide3D node
                // receives a label.
                n = new SSRGeomNode(UID, Name, origEntity, cleanEntity, null, cad_project.GeomGraph, true);

                GeometryNode.SetEntityData(cleanEntity, n);
                CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;

                //properties
                foreach (Tuple<string, string> s in appliedProperties)
                {
                    // As with Slide3D, there is no stages.Contains filter. The property value,
                    // however, follows the same sentinel-or-propertyData rule as the box and
                    // contour plane nodes.
                    n.ApplyProperty(stages[s.Item1], s.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[s.Item2]);
                }

                n.IsSelected = isSelected;
            });
        }
    }
}
