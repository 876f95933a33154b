/*
 * Turns poor-quality tetrahedra of an IMesh3D into drawable Eyeshot FEM meshes. Elements are
 * picked per MeshQualityMetric with GetElementsByQualityMeasure, using the metric's list position
 * and its QueryMin/QueryMax range. UpdateQualityFemMesh gives each flagged element the average
 * colour of all metrics it fails and groups elements by that colour, one material each.
 * UpdateFemMesh instead builds an EdgyFemMesh with one white-based material, a colour list of the
 * active metrics, and a per-element flag list aligned with those colours. CreateFemMesh builds a
 * single-colour FemMesh from given element ids. The node itself starts with an empty Mesh and
 * exposes a FilterWithViewPlane flag that notifies only on change.
 */
using EntityOperators;
using EntityOperators.Map;
using LORRAVIA;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Fem;
using devDept.Geometry;
using devDept.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RS3
{
    public class MeshQualityGeometryNode : DerivedGeometryNode
    {
        /// <summary>
        /// Each instance gets a fresh GUID id and an empty Mesh(0, 0); view-plane filtering starts
        /// off.
        /// </summary>
        public MeshQualityGeometryNode(string name, MeshQualityOperationNode parent, CAD3DGraph graph):
            base(Guid.NewGuid().ToString(), name, null, new Mesh(0, 0), parent, graph)
        {
            FileLabel = "MeshQualityGeometryNode";
            SetOnlyApplicableRole();
            FilterWithViewPlane = false;
        }

        /// <summary>
        /// The body is empty, so preview stage changes cause no update on this node.
        /// </summary>
        public override void OnPreviewStagesChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {

        }

        /// <summary>
        /// Update the DerivedGeometryNode's FEMMesh based on input mesh 'msh' and Mesh Metric widgets provided by 'MeshMetrics'
        /// </summary>
        /// <param name="msh"></param>
        /// <param name="MeshMetrics"></param>
        /// <param name="fem"></param>
        /// <param name="TotalBadElements"></param>
        public static void UpdateQualityFemMesh(IMesh3D msh, IList<MeshQualityMetric> MeshMetrics, out FemMesh fem, out int TotalBadElements)
        {
            fem = null;
            TotalBadElements = 0;

            // On any missing or empty input, fem stays null and TotalBadElements stays 0.
            if (msh == null || msh.Nodes == null || msh.Elements == null || MeshMetrics == null || !MeshMetrics.Any())
                return;

            // One element index can collect several colours here, one for each drawn metric that
            // flags it.
            KeyedHashset<int, Color> elementIndexToColours = new KeyedHashset<int, Color>();
            for (int i = 0; i < MeshMetrics.Count; i++)
            {
                var MeshMetric = MeshMetrics[i];

                if (MeshMetric == null || !MeshMetric.Draw)
                    continue;

                // The list position i, not a field of the metric, is passed as the quality
                // measure, so reordering MeshMetrics changes which measure each entry queries.
                foreach (int elementIndex in msh.GetElementsByQualityMeasure(i, MeshMetrics[i].QueryMin, MeshMetrics[i].QueryMax))
                    elementIndexToColours.Add(elementIndex, ColourManagement.ConvertColour(MeshMetric.Colour));
            }

            // Integer division truncates each channel; for example, red (255,0,0) and blue
            // (0,0,255) average to (127,0,127).
            Tuple<int, int, int> average(IEnumerable<Color> colors)
            {
                if ((colors == null) || (!colors.Any()))
                {
                    return null;
                }
                var count = colors.Count();
                var r = (colors.Sum((color) => color.R) / count);
                var g = (colors.Sum((color) => color.G) / count);
                var b = (colors.Sum((color) => color.B) / count);
                return new Tuple<int, int, int>(r, g, b);
            }
            // Grouping by averaged colour lets every element with the same colour share a single
            // material below.
            KeyedHashset<Tuple<int, int, int>, int> rgbToElementIds = new KeyedHashset<Tuple<int, int, int>, int>();
            foreach (var kvp in elementIndexToColours)
            {
                var key1 = average(kvp.Value);
                if (key1 == null)
                    continue;
                rgbToElementIds.Add(key1, kvp.Key);
            }
            List<Element> elements = new List<Element>();
            foreach (var kvp in rgbToElementIds)
            {
                var mat = CreateMaterialForElement(kvp.Key.Item1, kvp.Key.Item2, kvp.Key.Item3);

                // Ids that are not valid element indices are skipped without error.
                foreach (int tetid in kvp.Value.Where((tetid) => msh.Elements.IsValidReadOnlyCollectionIndex(tetid)))
                {
                    var element = new Tetra4(msh.Elements[tetid][0], msh.Elements[tetid][1], msh.Elements[tetid][2], msh.Elements[tetid][3], mat);
                    elements.Add(element);
                }
            }

            // Every source node is copied so that tet indices stay valid, and DeleteUnusedNodes
            // then drops nodes that no kept element uses.
            fem = new FemMesh(msh.Nodes.Select((pt) => new Node(pt.X, pt.Y, pt.Z)).ToArray(), elements);
            fem.DeleteUnusedNodes();
            fem.Regen(0);
            fem.ColorMethod = colorMethodType.byEntity;
            // Counts the distinct flagged indices, including any that were skipped above as
            // invalid.
            TotalBadElements = elementIndexToColours.Keys.Count;
        }

        /// <summary>
        /// The name is the three values written one after another, so (255,0,0) gives "25500".
        /// Ambient and diffuse use half of each channel, and diffuse has alpha 80.
        /// </summary>
        public static Material CreateMaterialForElement(int r, int g, int b)
        {
            return new Material(r.ToString() + g.ToString() + b.ToString())
            {
                Ambient = Color.FromArgb(255, r / 2, g / 2, b / 2),
                Diffuse = Color.FromArgb(80, r / 2, g / 2, b / 2),
                Specular = Color.FromArgb(0, 0, 0, 0),
                Shininess = 0
            };
        }

        /// <summary>
        /// Returns false only for a null mesh or id list; otherwise it returns true even when no id
        /// is valid and the mesh is empty.
        /// </summary>
        public static bool CreateFemMesh(IMesh3D msh, IEnumerable<int> tetids, int r, int g, int b, out FemMesh fem)
        {
            fem = null;
            if (msh == null || tetids == null)
                return false;
            var mat = MeshQualityGeometryNode.CreateMaterialForElement(r, g, b);
            var elements = new List<Element>();
            foreach (int tetid in tetids.Where((tetid) => msh.Elements.IsValidReadOnlyCollectionIndex(tetid)))
            {
                var element = new Tetra4(msh.Elements[tetid][0], msh.Elements[tetid][1], msh.Elements[tetid][2], msh.Elements[tetid][3], mat);
                elements.Add(element);
            }

            fem = new FemMesh(msh.Nodes.Select((pt) => new Node(pt.X, pt.Y, pt.Z)).ToArray(), elements);
            fem.DeleteUnusedNodes();
            fem.Regen(0);
            fem.ColorMethod = colorMethodType.byEntity;
            return true;
        }

        /// <summary>
        /// Update EdgyFEMesh based on input mesh 'msh' and Mesh Metric widgets provided by 'MeshMetrics'
        /// </summary>
        /// <param name="msh"></param>
        /// <param name="MeshMetrics"></param>
        /// <param name="edgyFEMesh"></param>
        public static void UpdateFemMesh(IMesh3D msh, IList<MeshQualityMetric> MeshMetrics, out EdgyFemMesh edgyFEMesh, out int TotalBadElements)
        {
            // Unlike UpdateQualityFemMesh, this always hands back a non-null, empty mesh on early
            // return.
            edgyFEMesh = new EdgyFemMesh(0, 0, new List<Color>());
            TotalBadElements = 0;

            if (msh == null || msh.Nodes == null || msh.Elements == null || MeshMetrics == null || !MeshMetrics.Any())
                return;

            //number of widgets drawn
            List<bool> drawMeshMetrics = new List<bool>(MeshMetrics.Count);
            // One flag per metric, set later only when that metric actually flags an element.
            foreach (var MeshMetric in MeshMetrics)
            {
                drawMeshMetrics.Add(false);
            }

            //list of low quality element indices along with a bool list to know what widgets the element fails at.
            var lowQualityElements = new Dictionary<int, List<bool>>();

            // Each flagged element gets a bool list as long as MeshMetrics, and slot i is set;
            // with three metrics, an element failing metrics 0 and 2 holds [true,false,true].
            for (int i = 0; i < MeshMetrics.Count; i++)
                if (MeshMetrics[i].Draw)
                {
                    var lowQualityTetIndicesForMetric = msh.GetElementsByQualityMeasure(i, MeshMetrics[i].QueryMin, MeshMetrics[i].QueryMax);
                    foreach (var tetIndex in lowQualityTetIndicesForMetric)
                    {
                        if (!lowQualityElements.ContainsKey(tetIndex))
                        {
                            lowQualityElements[tetIndex] = new List<bool>(MeshMetrics.Count);
                            // populate bools to false 
                            for (int j = 0; j < MeshMetrics.Count; j++)
                                lowQualityElements[tetIndex].Add(false);
                        }
                        lowQualityElements[tetIndex][i] = true;
                    }

                    // if any low quality elements were found for this metric, mark the metric as active
                    if (lowQualityTetIndicesForMetric.Count > 0)
                        drawMeshMetrics[i] = true;
                }

            // if there are any low quality elements found, we will create an edgy fem mesh to display
            if (lowQualityElements.Count > 0)
            {
                //keep track of the active colours
                List<Color> edgyFemColours = new List<Color>();
                // Only metrics that flagged something get a colour, so positions are compacted: if
                // metrics 0 and 2 are active, the list is [c0, c2].
                for (int i = 0; i < MeshMetrics.Count; i++)
                {
                    if (drawMeshMetrics[i])
                        edgyFemColours.Add(ColourManagement.ConvertColour(MeshMetrics[i].Colour));
                }

                // Sized for all source nodes and for every flagged element, even though some may
                // be skipped below.
                edgyFEMesh = new EdgyFemMesh(msh.Nodes.Count, lowQualityElements.Count, edgyFemColours);

                //material for element faces is white on a fem mesh made up of multiple elements. Sets this to be blank
                var mat = new Material("Low_Quality_Element_Material_Colour");
                Color colour = Color.White;
                mat.Ambient = Color.FromArgb(255, colour.R / 2, colour.G / 2, colour.B / 2);
                mat.Diffuse = Color.FromArgb(80, colour.R / 2, colour.G / 2, colour.B / 2);
                mat.Specular = Color.FromArgb(0, 0, 0, 0);
                mat.Shininess = 0;

                // move over relevant nodes
                for (int i = 0; i < msh.Nodes.Count; i++)
                {
                    // Nodes are copied one to one by index so that the tet corner indices keep
                    // pointing at the right vertices.
                    edgyFEMesh.Vertices[i] = new Node(msh.Nodes[i].X, msh.Nodes[i].Y, msh.Nodes[i].Z);
                }

                // add relelvant elements
                int currElement = 0;
                var listOfFailedMetrics = new List<List<bool>>(lowQualityElements.Count);
                // currElement advances only when an element is actually added, so
                // listOfFailedMetrics[k] describes Elements[k]. Each stored list keeps only the
                // active metrics' flags: with active metrics 0 and 2, [false,false,true] becomes
                // [false,true], matching the colours [c0, c2].
                foreach (var kvp in lowQualityElements)
                {
                    //only works for tet mesh elements - do not think this is necessary because I think the 
                    //clearance mesh only works for tetramesh anyways
                    if (msh.Settings.IsTetMesh() && kvp.Key >= 0 && msh.Elements.Count > kvp.Key && msh.Elements[kvp.Key] != null)
                    {
                        var tet = msh.Elements[kvp.Key];
                        edgyFEMesh.Elements[currElement] = new Tetra4(tet[0], tet[1], tet[2], tet[3], mat);

                        //store the bools for the failed metrics
                        listOfFailedMetrics.Add(new List<bool>());
                        for (int i = 0; i < MeshMetrics.Count; i++)
                        {
                            if (drawMeshMetrics[i])
                            {
                                listOfFailedMetrics[currElement].Add(kvp.Value[i]);
                            }
                        }
                        ++currElement;
                    }
                }
                // Copies the outer list; the inner bool lists are shared.
                edgyFEMesh.ElementsToColoursDrawn = new List<List<bool>>(listOfFailedMetrics);

                edgyFEMesh.DeleteUnusedNodes();
                edgyFEMesh.Regen(0);
                edgyFEMesh.getVertices();

                edgyFEMesh.ColorMethod = colorMethodType.byEntity;
                // This count includes flagged elements skipped by the tet and index check above.
                TotalBadElements = lowQualityElements.Count;
            }
        }

        /// <summary>
        /// Filter with the viewplane. This is to say only low quality elements that
        /// are towards the current view plane will be shown. To improve performance.
        /// </summary>
        public bool FilterWithViewPlane
        {
            get { return _filterWithViewPlane; }
            set
            {
                // PropertyChanged is raised only when the value actually changes.
                if (_filterWithViewPlane != value)
                {
                    _filterWithViewPlane = value;
                    RaisePropertyChanged("FilterWithViewPlane");
                }
            }
        }
        private bool _filterWithViewPlane;

    }
}
