/*
 * Turns flow lines through the stress field into coloured ribbon meshes. ComputeValues first
 * computes the flow lines, then, in a long action, offsets each flow-line point to both sides
 * along the intermediate principal direction and joins those vertices into triangles. It stores
 * the vertices and triangles on the mesh entity and each vertex's major principal stress magnitude
 * on the query node. ComputeColours then sets the contour range from those magnitudes and, through
 * viewGeometries in another long action, rebuilds each vertex as a point coloured from that range.
 * StressRibbonEntity is the mesh drawn, and it is rendered without lighting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Serialization;
using Color = System.Drawing.Color;
using Point3D = devDept.Geometry.Point3D;

namespace LORRAVIA
{
    /// <summary>
    /// Base class for the results stress ribbons, visualising the stress field as ribbons.
    /// </summary>
    public abstract class StressRibbonQueryView : FlowLineQueryView
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="geometry">The model data</param>
        /// <param name="context">The view context to use for Eyeshot</param>
        /// <param name="labelFactory">What to use to construct label views</param>
        public StressRibbonQueryView(StressRibbonQueryNode geometry, CADProjectViewContext context, ILabelFactory labelFactory) : base(geometry, context, labelFactory, getNewContourEntity(context))
        {
            
        }

        /// <summary>
        /// Static because it is called inside the base-constructor arguments, before this instance
        /// can run instance code.
        /// </summary>
        protected static Entity getNewContourEntity(CADProjectViewContext context)
        {
            return new StressRibbonEntity(context);
        }

        protected StressRibbonEntity FlowEntity
        {
            get
            {
                // Null when there is no viewed geometry or its entity is not a ribbon mesh.
                return ViewedGeometry?.Entity as StressRibbonEntity;
            }
        }

        /// <summary>
        /// Compute the points to use in the ribbons only
        /// </summary>
        public override void ComputeValues()
        {
            computeFlowLine();
            int oldProg, prog = 0;
            List<IndexTriangle> triangles = new List<IndexTriangle>();
            ILongActionHandler longActionHandler = ProjectViewContext.CAD3DProject.LongActionHandler;
            int count = _flowLineList.Count;
            // An empty flow-line list leaves the vertices, triangles and _resultsComputed
            // untouched.
            if (count <= 0) // maybe cancelled or some other reason by this point. Maybe it never happens but a check here can't hurt
            {
                return;
            }

            List<Tuple<Point3D, double>> verticesAndMajorMagnitudes = new List<Tuple<Point3D, double>>();
            //using Tuple to get around _pointList and _magList being mutually exclusive. They're not quite reduncant but would result in a lot of work
            //to get the even a slightly different behaviour from eachother
            
            getGraphableLocalContext();
            longActionHandler.SetupLongAction("Computing stress values", true);
            longActionHandler.DoLongAction((sender, e) =>
            {
                RFCBackgroundWorker worker = (RFCBackgroundWorker)sender;
                worker.ReportProgress(0, "0%");
                for (int j = 0; j < count; ++j)
                {
                    {
                        oldProg = prog;
                        // Progress is reported only when the percentage rises by at least one.
                        // With 250 lines, j = 2 gives 0 and j = 3 gives 1, so a report goes out
                        // about every two or three lines.
                        prog = (int)((j * 100.0) / count);
                        if (prog >= oldProg + 1)
                        {
                            worker.ReportProgress(prog, prog.ToString() + "%");
                        }
                    }

                    // This is the index of the first vertex of this flow line, so its triangles
                    // refer only to its own vertices.
                    int startingIndex = verticesAndMajorMagnitudes.Count;
                    for (int i = 0; i < _flowLineList[j].Count; ++i)
                    {
                        // get stress and set point here
                        //these values should have already been calculated
                        StressRibbonQueryNode.StressRibbonDerivativeAtPoint flow_point = (StressRibbonQueryNode.StressRibbonDerivativeAtPoint)_flowLineList[j][i].Item2;
                        Point3D centrePoint = _flowLineList[j][i].Item1;
                        // Each centre point yields a left and a right vertex. The ribbon width is
                        // therefore twice WIDTH_SCALE_FACTOR times the length of the intermediate
                        // direction vector, and both vertices carry the point's major magnitude.
                        Point3D pointL = centrePoint - WIDTH_SCALE_FACTOR * flow_point.stressPrincipalIntermedDir;
                        Point3D pointR = centrePoint + WIDTH_SCALE_FACTOR * flow_point.stressPrincipalIntermedDir;

                        verticesAndMajorMagnitudes.Add(new Tuple<Point3D, double>(pointL, flow_point.stressPrincipalMajorMagn));
                        verticesAndMajorMagnitudes.Add(new Tuple<Point3D, double>(pointR, flow_point.stressPrincipalMajorMagn));
                    }

                    // Consecutive point pairs form a quad that is split into two triangles. With
                    // start s, vertices L0 = s, R0 = s+1, L1 = s+2 and R1 = s+3 give (s, s+1, s+2)
                    // and (s+3, s+2, s+1). A line of n points adds 2(n-1) triangles, and a single
                    // point adds none.
                    for (int i = 0; i < _flowLineList[j].Count - 1; ++i)
                    {
                        int index = startingIndex + 2 * i;
                        triangles.Add(new IndexTriangle(index, index + 1, index + 2));
                        triangles.Add(new IndexTriangle(index + 3, index + 2, index + 1));
                    }

                }
                worker.ReportProgress(100, "100%");
            }, null);
            
            // Both arrays come from the one tuple list, so magnitude i belongs to vertex i.
            // viewGeometries relies on that alignment when colouring.
            FlowEntity.Vertices = verticesAndMajorMagnitudes.Select(x => x.Item1).ToArray();
            LineQueryNode.MajorMagnitudes = verticesAndMajorMagnitudes.Select(x => x.Item2).ToArray();
            FlowEntity.Triangles = triangles.ToArray();
            _resultsComputed = true;


        }

        protected override void updateOtherGeometries()
        {
            
        }


        protected override string getVariableName()
        {
            return "Major Principal Stress: ";
        }

        protected override ColourTable.BuiltInTable getColourTable()
        {
            return ColourTable.BuiltInTable.JET_RIGHT_HALF;
        }

        
        public override void ComputeColours()
        {
            double[] magnitudes = LineQueryNode?.MajorMagnitudes;
            // The range has to be set from the stored magnitudes before viewGeometries maps each
            // magnitude to a colour.
            GetContourRange(magnitudes);// computes contour range
            InvalidateColours();

            DoWorkEventArgs e = new DoWorkEventArgs(true);
            var project = (Project)CADContext.CADProject;
            project.LongActionHandler.SetupLongAction("Computing Ribbon Colours", true);
            project.LongActionHandler.DoLongAction(viewGeometries, e); // calls the below function with the same as two of the arguments here
            drawLegend();
            CRange.PropertyChangedExtended += listenContourRangePropertyChanged;
        }

        protected override void viewGeometries(object sender, DoWorkEventArgs e)
        {
            RFCBackgroundWorker worker = sender as RFCBackgroundWorker;
            worker.WorkerReportsProgress = true; // need to put this in as it's not set by default for ContourQueryView objects
            worker.ReportProgress(0, "0%");
           
            InvalidateColours(); // trigger contour range recompute
            int prog = 0, oldProg;
            // The loop also indexes majorMagnitudes by i, which holds as long as both arrays come
            // from the same ComputeValues run.
            int count = FlowEntity.Vertices.Count();
            double[] majorMagnitudes = LineQueryNode.MajorMagnitudes;
            List<PointRGB> newVertices = new List<PointRGB>();
            for (int i = 0; i < count; ++i)
            {
                devDept.Geometry.Point3D point = FlowEntity.Vertices[i];
                double magnitude = majorMagnitudes[i];
                System.Windows.Media.Color colour = CRange.getColourForValue(magnitude);
                newVertices.Add(new PointRGB(point.X, point.Y, point.Z, colour.ToDrawingColor()));
                oldProg = prog;
                prog = (int)((i * 100.0) / count);
                if (prog >= oldProg + 1)
                {
                    worker.ReportProgress(prog, prog.ToString() + "%");
                }
            }
            // Swapping in PointRGB vertices at the same positions gives each vertex its own
            // colour; Regen then rebuilds the entity's drawing data.
            FlowEntity.Vertices = newVertices.ToArray();
            FlowEntity.Regen(0);
            worker.ReportProgress(100, "100%");
        }

        public override Color GetColour()
        {
            // A highlighted node takes precedence over a selected one; otherwise the turquoise
            // default is used.
            Color colour = StressRibbonEntity.DEFAULT_COLOUR;
            if (GeometryNode.IsHighlighted)
            {
                colour = ColourManagement.HIGHLIGHT_COLOUR;
            }
            else if (GeometryNode.IsSelected)
            {
                colour = ColourManagement.SELECTED_COLOUR;
            }
            return colour;
        }

        public override string getGraphableEntityTypeName(bool plural)
        {
            string name;
            if (plural)
            {
                name = "Stress Ribbons";
            }
            else
            {
                name = "Stress Ribbon";
            }

            return name;
        }
    }

    /// <summary>
    /// The mesh object to use for stress ribbons
    /// </summary>
    public class StressRibbonEntity : LORRAVIAContourMesh
    {
        public const float LINE_WIDTH = 5f,
            LINE_WIDTH_SELECTED = 5f;

        public static readonly Color DEFAULT_COLOUR = Color.Turquoise;

        

        public StressRibbonEntity(CADProjectViewContext context) : base(context, null, null) {
            this.LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
            LineWeight = LINE_WIDTH;
            LineTypeMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
            
            ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity; 
            DrawContours = true;
            
        }

        protected override void SetShader(devDept.Eyeshot.DrawParams d)
        {
            if (d.ShaderParams != null)
            {
                // Lighting is turned off only for the base shader setup, so the ribbons show
                // unshaded contour colours. The saved value is then put back on the shared
                // parameters. Without ShaderParams, no shader is set at all.
                bool lighting = d.ShaderParams.Lighting; // save old value
                d.ShaderParams.Lighting = false; // switch to no lighting
                base.SetShader(d);
                d.ShaderParams.Lighting = lighting; // switch back to original value
            }
        }

        protected override void Render(devDept.Eyeshot.RenderParams data)
        {
            // Nothing is drawn while the mesh is rebuilding.
            if (is_rebuilding)
                return;
            // FILLED_OUTLINES draws the mesh and then the contour outline over it. Draw modes not
            // listed here draw nothing.
            switch (DrawMode)
            {
                case ContourDrawMode.FILLED_OUTLINES:
                    Draw(data);
                    DrawContourOutline(data);
                    break;
                case ContourDrawMode.OUTLINES:
                    DrawContourOutline(data);
                    break;
                case ContourDrawMode.POLYGONS:
                    Draw(data);
                    break;
            }
        }

        
    }
}
