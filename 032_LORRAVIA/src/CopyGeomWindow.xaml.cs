/*
 * Builds a linear (1-D) or grid (2-D) pattern of copies of the selected geometry nodes, previews
 * it, and keeps the copy count shown in the window up to date. The constructor wires the input
 * controls to handlers and seeds both copy directions, at the X and Y axes through the centroid.
 * Each handler updates the shared state (twoD, firstPoint/firstVector, secondPoint/secondVector)
 * and then calls HandleDataChanged, which clones every node's CleanEntity and shifts the clones
 * along the unit copy directions. For the "choose" axis mode, the validate buttons call GetAxis.
 * It turns the picked edge, face or vertices into recentPoint and recentVector, which the click
 * handlers copy into the direction state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Printing;
using System.Windows.Media;
using System.Windows.Media.Converters;
using System.Windows.Media.Effects;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;
using LORRAVIA.CSVControls;
using LORRAVIA.UserInterface;
using devDept.Eyeshot;
using LORRAVIA.View.GeometryCreationWindows;

namespace LORRAVIA
{
    #region interface

    public partial class CopyGeomWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Says where a copy direction comes from. The three fixed axes write a unit vector into
        /// the disabled input boxes. CUSTOM_AXIS reads the editable X/Y/Z boxes. CHOOSE_AXIS waits
        /// for the validate button, which derives the direction from the picked entities.
        /// </summary>
        public enum AxisTypeEnum
        {
            X_AXIS,
            Y_AXIS,
            Z_AXIS,
            CUSTOM_AXIS,
            CHOOSE_AXIS
        }
        #region public variables
        /// <summary>
        /// Shown whenever the two directions are judged co-linear by the equality checks below.
        /// </summary>
        public string COLINEAR_ERROR_MSG = "1-D and 2-D axes cannot be co-linear";
        #endregion

        /// <summary>
        /// Used only in the constructor, where twice its value seeds both spacing fields.
        /// </summary>
        private double maxBoxSize;
        /// <summary>
        /// These are the nodes whose CleanEntity is cloned for every copy in the preview.
        /// </summary>
        public IList<GeometryNode> sel;
        /// <summary>
        /// Supplies the display properties for copies and guide lines, and holds the TemporaryGeom
        /// preview that receives the built entities.
        /// </summary>
        public CAD3DGraph GeomGraph;
        /// <summary>
        /// Written only by GetAxis when a selection yields two points. The validation click
        /// handlers read it, together with recentVector, as the new direction origin and vector.
        /// </summary>
        private Point3D recentPoint;
        private Vector3D recentVector;

        /// <summary>
        /// selectedEntities are the picked sub-entities (edges, faces or vertices) that GetAxis
        /// reads. sel holds the nodes to copy. centroid anchors the guide lines for both
        /// directions.
        /// </summary>
        public CopyGeomWindow(Window parent, Vector3D offset, IList<IViewIndependentEntityWrapper> selectedEntities, Point3D centroid, double maxBoxSize, CAD3DGraph geomGraph, IList<GeometryNode> sel, bool showPreview=true) : base(parent, offset)
        {
            InitializeComponent();

            // Setting the window itself as the DataContext lets the XAML bind to the *_value
            // properties and the axis-type properties declared on this class.
            DataContext = this;

            this.maxBoxSize = maxBoxSize;
            GeomGraph = geomGraph;
            this.sel = sel;
            ShowPreview = showPreview; 

            // These defaults must match firstVector/secondVector and the input box values set
            // further down (1,0,0 and 0,1,0). Otherwise the axis selectors and the preview would
            // disagree when the window opens.
            FirstAxisType = AxisTypeEnum.X_AXIS;
            SecondAxisType = AxisTypeEnum.Y_AXIS;

            // UI EVENT HANDLERS
            one_D_button.Checked += CopyModeChanged;
            two_D_button.Checked += CopyModeChanged;

            one_D_validate.Click += this.OnOneDValidationClicked;
            two_D_validate.Click += this.OnTwoDValidationClicked;

            one_D_copies.EditValueChanged += this.OnDataChanged;
            one_D_spacing.EditValueChanged += this.OnDataChanged;
            two_D_copies.EditValueChanged += this.OnDataChanged;
            two_D_spacing.EditValueChanged += this.OnDataChanged;
            one_D_input_X.EditValueChanged += this.OnDataChanged;
            one_D_input_Y.EditValueChanged += this.OnDataChanged;
            one_D_input_Z.EditValueChanged += this.OnDataChanged;
            two_D_input_X.EditValueChanged += this.OnDataChanged;
            two_D_input_Y.EditValueChanged += this.OnDataChanged;
            two_D_input_Z.EditValueChanged += this.OnDataChanged;

            // geometry
            this._selectedEntities = selectedEntities;
            // The window starts in 1-D mode. The 2-D group stays disabled until CopyModeChanged
            // enables it.
            twoD = false;
            Centroid = centroid;
            firstPoint = Centroid;
            secondPoint = Centroid;
            firstVector = Vector3D.AxisX;
            secondVector = Vector3D.AxisY;

            // UI STUFF
            one_D_input_X.Value = 1;
            one_D_input_Y.Value = 0;
            one_D_input_Z.Value = 0;

            // The component boxes stay read-only for the preset axes. OneDAxisChanged and
            // TwoDAxisChanged enable them only for CUSTOM_AXIS.
            one_D_input_X.IsEnabled = false;
            one_D_input_Y.IsEnabled = false;
            one_D_input_Z.IsEnabled = false;

            two_D_input_X.Value = 0;
            two_D_input_Y.Value = 1;
            two_D_input_Z.Value = 0;

            two_D_input_X.IsEnabled = false;
            two_D_input_Y.IsEnabled = false;
            two_D_input_Z.IsEnabled = false;

            one_D_button.IsChecked = true;

            // The default spacing is twice the largest box size, rounded to an integer. For
            // example, maxBoxSize 7.3 gives 14.6, which becomes 15.
            one_D_spacing.Value = Convert.ToInt32(maxBoxSize * 2);
            one_D_validate.IsEnabled = false;

            two_D_group.IsEnabled = false;
            two_D_spacing.Value = Convert.ToInt32(maxBoxSize * 2);
            two_D_validate.IsEnabled = false;

            // This is only an initial value. HandleDataChanged overwrites it with the real count
            // on every recompute.
            total_copies.Value = 1;
        }

        /// <summary>
        /// Returns false only in 2-D mode when the two direction vectors compare equal, for example
        /// X_AXIS chosen for both. In 1-D mode it always returns true, so callers can run it
        /// without checking the mode first.
        /// </summary>
        public bool checkCoLinearity()
        {
            if (twoD)
            {
                if (firstVector.Equals(secondVector))
                {
                    return false;
                }
            }

            return true;
        }

        #region data binding properties

        /// <summary>
        /// The casts truncate the control values, so a spacing box can hold a fraction while the
        /// copy counts are read as whole numbers.
        /// </summary>
        public int two_D_copy_value { get { return (int) two_D_copies.Value; } }

        public int one_D_copy_value { get { return (int)one_D_copies.Value; } }

        /// <summary>
        /// IsChecked is a nullable bool, and reading .Value throws InvalidOperationException when
        /// it is null.
        /// </summary>
        public bool two_D_button_value { get { return two_D_button.IsChecked.Value; } }

        public double one_D_spacing_value { get { return (double)(one_D_spacing.Value); } }

        public double two_D_spacing_value { get { return (double)(two_D_spacing.Value); } }


        #endregion


        /// <summary>
        /// Gets whether a preview should be created as data is changed
        /// </summary>
        public bool ShowPreview { get; }

        /// <summary>
        /// Rebuilds the whole preview list from scratch on every call. Nothing from a previous
        /// preview is reused, so SetPreview always receives a complete set. The copy-count box is
        /// updated whether or not ShowPreview is set.
        /// </summary>
        private void HandleDataChanged()
       {
            // The gray-named but black property is used only for the direction guide lines, not
            // for the copies.
            PropertyData grayPropData = GeomGraph.GetDefaultProperty("Black", Colors.Black);
           
            List<Tuple<Entity, string, PropertyData, LabelModel>> previewEntities = new List<Tuple<Entity, string, PropertyData, LabelModel>>();

            if (one_D_button.IsChecked == true)
            {
                // ==================================
                // 1D PATTERN COPYING
                // ==================================


                // handle preview

                // delete previews
                previewEntities = new List<Tuple<Entity, string, PropertyData, LabelModel>>();


                // create previews
                double oneDSpacing = Convert.ToDouble(one_D_spacing.Value);

                // Normalizes the direction so that the spacing alone sets the distance between
                // copies. A custom vector (3,0,4) becomes (0.6,0,0.8), so with spacing 10 each
                // step moves (6,0,8).
                Vector3D copyVectorOneD = new Vector3D(firstVector.X / firstVector.Length, firstVector.Y / firstVector.Length, firstVector.Z / firstVector.Length);

                foreach (GeometryNode geom in sel)
                {
                    // Copy i sits (i+1) spacings from the original, so the original itself is
                    // never part of the preview. With spacing 10 on X and 3 copies, the offsets
                    // are 10, 20 and 30.
                    for (int i = 0; i < one_D_copies.Value; i++)
                    {
                        // The clone keeps each copy independent of the node's own entity, so
                        // translating it leaves the original geometry where it is.
                        Entity copy = (Entity)geom.CleanEntity.Clone();
                        copy.Translate(oneDSpacing * copyVectorOneD.X * (i + 1), oneDSpacing * copyVectorOneD.Y * (i + 1), oneDSpacing * copyVectorOneD.Z * (i + 1));
                        previewEntities.Add(new Tuple<Entity, string, PropertyData, LabelModel>(copy, geom.Name.ToString() + " Copy " + (i + 1).ToString(), GeomGraph.GetDefaultProperty(geom), null));
                    }
                }

                // The guide line runs from one spacing before firstPoint to (copies+1) spacings
                // past it, so it brackets every copy. With the centroid at the origin, X axis,
                // spacing 10 and 3 copies, it runs from (-10,0,0) to (40,0,0).
                Line crossSectionOneD = new Line(new Point3D(firstPoint.X - copyVectorOneD.X * oneDSpacing, firstPoint.Y - copyVectorOneD.Y * oneDSpacing, firstPoint.Z - copyVectorOneD.Z * oneDSpacing), new Point3D(firstPoint.X + Convert.ToDouble(one_D_copies.Value + 1) * copyVectorOneD.X * oneDSpacing, firstPoint.Y + Convert.ToDouble(one_D_copies.Value + 1) * copyVectorOneD.Y * oneDSpacing, firstPoint.Z + Convert.ToDouble(one_D_copies.Value + 1) * copyVectorOneD.Z * oneDSpacing));
                previewEntities.Add(new Tuple<Entity, string, PropertyData, LabelModel>(crossSectionOneD, "First Copying Direction", grayPropData, null));
                // One is subtracted for the guide line, so the count is nodes × copies. For
                // example, 2 nodes with 3 copies each gives 7 preview entities and a count of 6.
                total_copies.Value = previewEntities.Count - 1;

                // With ShowPreview false the list is still built, but only for the count above.
                if (ShowPreview)
                    GeomGraph.TemporaryGeom.SetPreview(previewEntities);


            }
            else
            {
                // ==================================
                // 2D PATTERN COPYING
                // ==================================


                // create preview

                // delete previews
                previewEntities = new List<Tuple<Entity, string, PropertyData, LabelModel>>();
                // This holds the first row of the grid: each node's original plus its 1-D copies.
                // Each entry is shifted again for every 2-D step. It is kept apart from
                // previewEntities so the guide lines and the 2-D copies are never cloned.
                List<Tuple<Entity, string, PropertyData, LabelModel>> originalEntities = new List<Tuple<Entity, string, PropertyData, LabelModel>>();

                // create previews

                double oneDSpacing = Convert.ToDouble(one_D_spacing.Value);
                double twoDSpacing = Convert.ToDouble(two_D_spacing.Value);
                Vector3D copyVectorOneD = new Vector3D(firstVector.X / firstVector.Length, firstVector.Y / firstVector.Length, firstVector.Z / firstVector.Length);
                Vector3D copyVectorTwoD = new Vector3D(secondVector.X / secondVector.Length, secondVector.Y / secondVector.Length, secondVector.Z / secondVector.Length);
             
                // This compares the normalized vectors, so it also catches same-direction vectors
                // of different lengths that the raw-vector checks let through. For example, a
                // custom (2,0,0) against X_AXIS (1,0,0) normalizes to equal vectors. In that case
                // it returns without updating the preview or the count.
                if (copyVectorOneD.Equals(copyVectorTwoD))
                {
                    System.Windows.MessageBox.Show(COLINEAR_ERROR_MSG);
                    return;
                }


                // create one-D copies first
                foreach (GeometryNode geom in sel)
                {
                    PropertyData defaultProp = GeomGraph.GetDefaultProperty(geom);
                    // The original enters only the list that gets cloned, as the "Copy 0" entry.
                    // The uncloned CleanEntity itself is never added to the preview.
                    originalEntities.Add(new Tuple<Entity, string, PropertyData, LabelModel>(geom.CleanEntity, geom.Name.ToString() + " Copy 0", defaultProp, null)); // add the original too
                        
                    for (int i = 0; i < one_D_copies.Value; i++)
                    {
                        Entity copy = (Entity)geom.CleanEntity.Clone();
                        copy.Translate(copyVectorOneD.X * oneDSpacing * (i + 1), copyVectorOneD.Y * oneDSpacing * (i + 1), copyVectorOneD.Z * oneDSpacing * (i + 1));
                        
                        // The same copy instance goes into both lists. The preview shows it as row
                        // 0 ("Copy i-0"), and the unsuffixed name in originalEntities becomes the
                        // base for the 2-D names.
                        previewEntities.Add(new Tuple<Entity, string, PropertyData, LabelModel>(copy, geom.Name.ToString() + " Copy " + (i + 1).ToString() + "-0", defaultProp, null));
                        originalEntities.Add(new Tuple<Entity, string, PropertyData, LabelModel>(copy, geom.Name.ToString() + " Copy " + (i + 1).ToString(), defaultProp, null));
                    }
                }
                


                // create two-D copies from one-D copies

                if (two_D_copies.Value > 0)
                {
                    for (int j = 0; j < two_D_copies.Value; j++)
                    {
                        // Every row entry is cloned again for each 2-D step j, shifted (j+1)
                        // spacings along the second direction. For example, "Bolt Copy 2" at step
                        // 3 becomes "Bolt Copy 2-3", and the original's entry becomes "Bolt Copy
                        // 0-3".
                        foreach (Tuple<Entity, string, PropertyData, LabelModel> x in originalEntities)
                        {
                            Entity copy = (Entity)x.Item1.Clone();
                            copy.Translate(copyVectorTwoD.X * twoDSpacing * (j + 1), copyVectorTwoD.Y * twoDSpacing * (j + 1), copyVectorTwoD.Z * twoDSpacing * (j + 1));
                            
                            previewEntities.Add(new Tuple<Entity, string, PropertyData, LabelModel>(copy, x.Item2 + "-" + (j + 1).ToString(), x.Item3, null));
                        }
                    }

                }

                
                // finally, create cross section
                // 1. get points for first cross section at origin
                Line crossSectionOneDInit = new Line(new Point3D(firstPoint.X - copyVectorOneD.X * oneDSpacing, firstPoint.Y - copyVectorOneD.Y * oneDSpacing, firstPoint.Z - copyVectorOneD.Z * oneDSpacing),
                        new Point3D(firstPoint.X + Convert.ToDouble(one_D_copies.Value + 1) * copyVectorOneD.X * oneDSpacing,
                                    firstPoint.Y + Convert.ToDouble(one_D_copies.Value + 1) * copyVectorOneD.Y * oneDSpacing,
                                    firstPoint.Z + Convert.ToDouble(one_D_copies.Value + 1) * copyVectorOneD.Z * oneDSpacing));
                previewEntities.Add(new Tuple<Entity, string, PropertyData, LabelModel>(crossSectionOneDInit, "First Copying Direction", grayPropData, null));

                // 2. get points for second cross section
                Line crossSectionTwoD = new Line(new Point3D(secondPoint.X - copyVectorTwoD.X * twoDSpacing,
                        secondPoint.Y - copyVectorTwoD.Y * twoDSpacing,
                        secondPoint.Z - copyVectorTwoD.Z * twoDSpacing), 
                        new Point3D(secondPoint.X + Convert.ToDouble(two_D_copies.Value + 1) * copyVectorTwoD.X * twoDSpacing, 
                                    secondPoint.Y + Convert.ToDouble(two_D_copies.Value + 1) * copyVectorTwoD.Y * twoDSpacing, 
                                    secondPoint.Z + Convert.ToDouble(two_D_copies.Value + 1) * copyVectorTwoD.Z * twoDSpacing));
                previewEntities.Add(new Tuple<Entity, string, PropertyData, LabelModel>(crossSectionTwoD, "Second Copying Direction", grayPropData, null));

                // Two is subtracted for the two guide lines. With 1 node, 2 copies along the first
                // direction and 3 along the second, the list has 2 + 3×3 + 2 = 13 entities, giving
                // a count of 11. That is the 12 cells of the 3×4 grid minus the original.
                total_copies.Value = previewEntities.Count - 2;
           
                if(ShowPreview)
                    GeomGraph.TemporaryGeom.SetPreview(previewEntities);
            }           

        }

        /// <summary>
        /// This handles any edit to a count, spacing or component box. Custom directions are
        /// re-read from their boxes first, so a custom vector follows the typed values. The preset
        /// axes keep the vectors set by the axis handlers.
        /// </summary>
        private void OnDataChanged(object sender, RoutedEventArgs args)
        {
           
            if(this.FirstAxisType == AxisTypeEnum.CUSTOM_AXIS)
                firstVector = new Vector3D(Convert.ToDouble(one_D_input_X.Value), Convert.ToDouble(one_D_input_Y.Value), Convert.ToDouble(one_D_input_Z.Value));
            if(this.SecondAxisType == AxisTypeEnum.CUSTOM_AXIS)
                secondVector = new Vector3D(Convert.ToDouble(two_D_input_X.Value), Convert.ToDouble(two_D_input_Y.Value), Convert.ToDouble(two_D_input_Z.Value));
          
            // Check if the axes are co-linear
            if(twoD && firstVector.Equals(secondVector))
            {
                System.Windows.MessageBox.Show(COLINEAR_ERROR_MSG);
                return;
            }
            
            // HandleDataChanged runs only after both direction vectors are final, because it reads
            // the fields directly.
            if (checkCoLinearity())
            {
                 HandleDataChanged();
            }
            else
            {
                System.Windows.MessageBox.Show(COLINEAR_ERROR_MSG);
            }
        }

        /// <summary>
        /// Switches twoD to match the radio buttons before recomputing, because both
        /// checkCoLinearity and HandleDataChanged branch on the mode. The 2-D group is collapsed or
        /// shown to match.
        /// </summary>
        private void CopyModeChanged(object sender, RoutedEventArgs args)
        {
            if (one_D_button.IsChecked == true)
            {
                two_D_group.Visibility = Visibility.Collapsed;
                twoD = false;
            }
            else if(two_D_button.IsChecked == true)
            {
                two_D_group.Visibility = Visibility.Visible;
                two_D_group.IsEnabled = true;
                twoD = true;
            }
            // In 1-D mode the preview is rebuilt no matter what the second direction holds, since
            // only the first direction is used there.
            if(checkCoLinearity() || one_D_button.IsChecked == true)
            {
                HandleDataChanged();

            } else
            {
                System.Windows.MessageBox.Show(COLINEAR_ERROR_MSG);
            }
        }

        /// <summary>
        /// Sets firstVector, and resets firstPoint to the centroid, from the chosen FirstAxisType,
        /// then rebuilds the preview. For CHOOSE_AXIS neither flag is set, so nothing is recomputed
        /// until OnOneDValidationClicked supplies a direction.
        /// </summary>
        private void  OneDAxisChanged(object sender, RoutedEventArgs args)
        {
            bool allDone = false;
            bool collinearError = false;

            // The preset branches write the unit components into the disabled boxes, so a later
            // switch to CUSTOM_AXIS starts from the axis that was last shown.
            if (FirstAxisType == AxisTypeEnum.X_AXIS)
            {
                one_D_validate.Visibility = Visibility.Collapsed;

                one_D_input_X.IsEnabled = false;
                one_D_input_Y.IsEnabled = false;
                one_D_input_Z.IsEnabled = false;

                one_D_input_X.Value = 1;
                one_D_input_Y.Value = 0;
                one_D_input_Z.Value = 0;

                firstPoint = Centroid;
                firstVector = Vector3D.AxisX;

                // Check if the axes are co-linear
                if (checkCoLinearity() || one_D_button.IsChecked == true)
                {
                    allDone = true;
                }
                else
                {
                    collinearError = true;
                }
            }
            else if (FirstAxisType == AxisTypeEnum.Y_AXIS)
            {
                one_D_validate.Visibility = Visibility.Collapsed;

                one_D_input_X.IsEnabled = false;
                one_D_input_Y.IsEnabled = false;
                one_D_input_Z.IsEnabled = false;

                one_D_input_X.Value = 0;
                one_D_input_Y.Value = 1;
                one_D_input_Z.Value = 0;

                firstPoint = Centroid;
                firstVector = Vector3D.AxisY;
                // Check if the axes are co-linear
                if (checkCoLinearity() || one_D_button.IsChecked == true)
                {
                    allDone = true;
                }
                else
                {
                    collinearError = true;
                }
            }
            else if (FirstAxisType == AxisTypeEnum.Z_AXIS)
            {
                one_D_validate.Visibility = Visibility.Collapsed;

                one_D_input_X.IsEnabled = false;
                one_D_input_Y.IsEnabled = false;
                one_D_input_Z.IsEnabled = false;

                one_D_input_X.Value = 0;
                one_D_input_Y.Value = 0;
                one_D_input_Z.Value = 1;

                firstPoint = Centroid;
                firstVector = Vector3D.AxisZ;
                // Check if the axes are co-linear
                if (checkCoLinearity() || one_D_button.IsChecked == true)
                {
                    allDone = true;
                }
                else
                {
                    collinearError = true;
                }
            }
            else if (FirstAxisType == AxisTypeEnum.CUSTOM_AXIS)
            {
                // The custom vector is taken from whatever the boxes currently hold and is not
                // normalized here. Normalization happens only inside HandleDataChanged.
                one_D_input_X.IsEnabled = true;
                one_D_input_Y.IsEnabled = true;
                one_D_input_Z.IsEnabled = true;

                one_D_validate.Visibility = Visibility.Collapsed;

                firstPoint = Centroid;
                firstVector = new Vector3D(Convert.ToDouble(one_D_input_X.Value), Convert.ToDouble(one_D_input_Y.Value), Convert.ToDouble(one_D_input_Z.Value));

                // Check if the axes are co-linear
                if (checkCoLinearity())
                {
                    allDone = true;
                }
                else
                {
                    collinearError = true;
                }
               

            }
            else if (FirstAxisType == AxisTypeEnum.CHOOSE_AXIS)
            {
                // Only the validate button is shown. firstVector and firstPoint keep their
                // previous values until a selection is validated.
                one_D_validate.Visibility = Visibility.Visible;

                one_D_input_X.IsEnabled = false;
                one_D_input_Y.IsEnabled = false;
                one_D_input_Z.IsEnabled = false;

            }

            if (collinearError)
            {
                System.Windows.MessageBox.Show(COLINEAR_ERROR_MSG);
                return;
            }
            if (allDone)
            {
                HandleDataChanged();
            }
        }

        /// <summary>
        /// The same flow as OneDAxisChanged for the second direction. The preset branches here
        /// change only secondVector and secondPoint, and leave the two_D input boxes and their
        /// enabled state as they were.
        /// </summary>
        private void TwoDAxisChanged(object sender, RoutedEventArgs args)
        {
            bool allDone = false;
            bool collinearError = false;

            if (SecondAxisType == AxisTypeEnum.X_AXIS)
            {
                two_D_validate.Visibility = Visibility.Collapsed;

                secondPoint = Centroid;
                secondVector = Vector3D.AxisX;

                // Check if the axes are co-linear
                if (checkCoLinearity())
                {
                    allDone = true;
                }
                else
                {
                    collinearError = true;
                }
            }
            else if (SecondAxisType == AxisTypeEnum.Y_AXIS)
            {
                two_D_validate.Visibility = Visibility.Collapsed;

                secondPoint = Centroid;
                secondVector = Vector3D.AxisY;

                // Check if the axes are co-linear
                if (checkCoLinearity())
                {
                    allDone = true;
                }
                else
                {
                    collinearError = true;
                }
            }
            else if (SecondAxisType == AxisTypeEnum.Z_AXIS)
            {
                two_D_validate.Visibility = Visibility.Collapsed;

                secondPoint = Centroid;
                secondVector = Vector3D.AxisZ;

                // Check if the axes are co-linear
                if (checkCoLinearity())
                {
                    allDone = true;
                }
                else
                {
                    collinearError = true;
                }
            }
            else if (SecondAxisType == AxisTypeEnum.CUSTOM_AXIS)
            {
                two_D_validate.Visibility = Visibility.Collapsed;

                two_D_input_X.IsEnabled = true;
                two_D_input_Y.IsEnabled = true;
                two_D_input_Z.IsEnabled = true;

                secondPoint = Centroid;
                secondVector = new Vector3D(Convert.ToDouble(two_D_input_X.Value), Convert.ToDouble(two_D_input_Y.Value), Convert.ToDouble(two_D_input_Z.Value));

                // Check if the axes are co-linear
                if (checkCoLinearity())
                {
                    allDone = true;
                }
                else
                {
                    collinearError = true;
                }

            }
            else if (SecondAxisType == AxisTypeEnum.CHOOSE_AXIS)
            {
                // As with the first direction, the preview waits for OnTwoDValidationClicked.
                two_D_validate.Visibility = Visibility.Visible;
                two_D_input_X.IsEnabled = false;
                two_D_input_Y.IsEnabled = false;
                two_D_input_Z.IsEnabled = false;
            }

            if (collinearError)
            {
                System.Windows.MessageBox.Show(COLINEAR_ERROR_MSG);
                return;
            }

            if (allDone)
            {
                HandleDataChanged();
            }
        }

        /// <summary>
        /// Derives the first direction from the current selection through GetAxis, stores a copy of
        /// its point and vector, and mirrors the vector into the 1-D component boxes before
        /// rebuilding the preview.
        /// </summary>
        private void OnOneDValidationClicked(object sender, RoutedEventArgs args)
        {
            this.GetAxis();

            // GetAxis writes recentPoint only on a valid selection. It is null here only if no
            // selection has ever been validated.
            if (recentPoint == null)
                return;

            {
                this.firstPoint = new Point3D(recentPoint.X, recentPoint.Y, recentPoint.Z);
                this.firstVector = new Vector3D(recentVector.X, recentVector.Y, recentVector.Z);

                // The boxes take decimal values, so each double component is cast explicitly.
                this.one_D_input_X.Value = (decimal) this.firstVector.X;
                this.one_D_input_Y.Value = (decimal) this.firstVector.Y;
                this.one_D_input_Z.Value = (decimal) this.firstVector.Z;

                if (checkCoLinearity())
                    this.HandleDataChanged();
                else
                    System.Windows.MessageBox.Show(COLINEAR_ERROR_MSG);
            }
        }

        /// <summary>
        /// The same flow as OnOneDValidationClicked, except the derived axis replaces secondPoint
        /// and secondVector and fills the 2-D component boxes.
        /// </summary>
        private void OnTwoDValidationClicked(object sender, RoutedEventArgs args)
        {
            this.GetAxis();

            if (this.recentPoint == null)
                return;

            {
                this.secondPoint = new Point3D(this.recentPoint.X, this.recentPoint.Y, this.recentPoint.Z);
                this.secondVector = new Vector3D(this.recentVector.X, this.recentVector.Y, this.recentVector.Z);

                this.two_D_input_X.Value = (decimal) this.secondVector.X;
                this.two_D_input_Y.Value = (decimal) this.secondVector.Y;
                this.two_D_input_Z.Value = (decimal) this.secondVector.Z;

                if (this.checkCoLinearity())
                    this.HandleDataChanged();
                else
                    System.Windows.MessageBox.Show(COLINEAR_ERROR_MSG);
            }
        }

        #region button events

        /// <summary>
        /// Unchecks the other radio button before calling CopyModeChanged, so exactly one mode is
        /// checked when the mode is read there.
        /// </summary>
        private void OneDButtonClicked(object sender, RoutedEventArgs e)
        {
            two_D_button.IsChecked = false;
            CopyModeChanged(sender, e);
        }

        private void TwoDButtonClicked(object sender, RoutedEventArgs e)
        {
            one_D_button.IsChecked = false;
            CopyModeChanged(sender, e);
        }
        #endregion

        #region property setting methods
        /// <summary>
        /// Read by the axis and data handlers to decide whether a direction comes from a fixed
        /// axis, the custom boxes or a validated selection.
        /// </summary>
        public AxisTypeEnum FirstAxisType { get; set; }
        public AxisTypeEnum SecondAxisType { get; set; }
        /// <summary>
        /// Point that is the centroid of the selected geometry
        /// </summary>
        public Point3D Centroid { get; private set; }

        /// <summary>
        /// These are the picked sub-entities that GetAxis inspects. The window only reads this list
        /// and never changes it.
        /// </summary>
        private IList<IViewIndependentEntityWrapper> _selectedEntities;
        /// <summary>
        /// Set only by CopyModeChanged. It selects the 2-D branch of checkCoLinearity and of the
        /// co-linearity check in OnDataChanged.
        /// </summary>
        public bool twoD;
        /// <summary>
        /// These are origins for the direction guide lines. The copies themselves are offset from
        /// their own positions, not from these points.
        /// </summary>
        public Point3D firstPoint;
        public Point3D secondPoint;
        /// <summary>
        /// The direction vectors are stored unnormalized. The fixed axes are unit length, but
        /// custom and selected directions keep their own length.
        /// </summary>
        public Vector3D firstVector;
        public Vector3D secondVector;

        /// <summary>
        /// Turns the selection into a point and a direction, stored in recentPoint and
        /// recentVector. The accepted shapes are: one edge or face, two vertices, or three
        /// vertices. Any other count or mix shows the guidance message and leaves both fields
        /// untouched.
        /// </summary>
        private void GetAxis()
        {
            bool validSelection = false;

            if (this._selectedEntities.Count == 1)
            {
                if(this._selectedEntities[0].EntityLevel == EntityLevel.EDGE)
                {
                    validSelection = true;
                } else if (this._selectedEntities[0].EntityLevel == EntityLevel.FACE)
                {
                    validSelection = true;
                }
            } else if (this._selectedEntities.Count == 2)
            {
                if(this._selectedEntities[0].EntityLevel == EntityLevel.VERTEX && this._selectedEntities[1].EntityLevel == EntityLevel.VERTEX)
                {
                    validSelection = true;
                }
            } else if (this._selectedEntities.Count == 3)
            {
                if (this._selectedEntities[0].EntityLevel == EntityLevel.VERTEX && this._selectedEntities[1].EntityLevel == EntityLevel.VERTEX && this._selectedEntities[2].EntityLevel == EntityLevel.VERTEX)
                {
                    validSelection = true;
                }
            }

            if (!validSelection)
            {
                System.Windows.MessageBox.Show("Invalid selection.\n\nChoose one of the four following options\n(1) An existing edge \n(2) Two existing points \n(3) An existing plane to get a normal \n(4) Three existing points that form a plane");
                return;
            }


            // Each accepted shape is reduced to two points, and the direction is the vector from
            // first to second.
            Point3D first = null, second = null;

            if(this._selectedEntities.Count == 1)
            {
                if (this._selectedEntities[0].EntityLevel == EntityLevel.EDGE)
                {
                    // Only a LinearPath edge gives its start and end points. Other edge entities
                    // leave first null and end in the "Invalid Selection!" message.
                    if (this._selectedEntities[0].Entity is LinearPath edge)
                    {
                        first = edge.StartPoint;
                        second = edge.EndPoint;
                    }
                }
                else if (this._selectedEntities[0].EntityLevel == EntityLevel.FACE)
                {
                    // A face gives its center and a second point along its normal, so the
                    // direction is the face normal.
                    first = this._selectedEntities[0].Center;
                    Vector3D normal = (this._selectedEntities[0] as EntityPiece).GetNormal();

                    // The normal is scaled by the largest box dimension of the face's node. For
                    // example, a unit normal (0,0,1) with a box size of 50 gives a direction of
                    // (0,0,50).
                    double forCalculation = this._selectedEntities[0].ViewIndependentNode.CleanEntity.BoxSize.Max;
                    second = new Point3D(first.X + forCalculation * normal.X, first.Y + forCalculation * normal.Y, first.Z + forCalculation * normal.Z);
                }
            }
            else if (this._selectedEntities.Count == 2)
            {
                if(this._selectedEntities[0].EntityLevel == EntityLevel.VERTEX && this._selectedEntities[1].EntityLevel == EntityLevel.VERTEX)
            {
                    first = (this._selectedEntities[0].Entity as devDept.Eyeshot.Entities.Point)?.Position;
                    second = (this._selectedEntities[1].Entity as devDept.Eyeshot.Entities.Point)?.Position;
                }
            }
            else if (this._selectedEntities.Count == 3)
            {
                if(this._selectedEntities[0].EntityLevel == EntityLevel.VERTEX && this._selectedEntities[1].EntityLevel == EntityLevel.VERTEX && this._selectedEntities[2].EntityLevel == EntityLevel.VERTEX)
                {
                    // A vertex whose entity is not an Eyeshot Point gives null here.
                    Point3D first3 = (this._selectedEntities[0].Entity as devDept.Eyeshot.Entities.Point)?.Position;
                    Point3D second3 = (this._selectedEntities[1].Entity as devDept.Eyeshot.Entities.Point)?.Position;
                    Point3D third3 = (this._selectedEntities[2].Entity as devDept.Eyeshot.Entities.Point)?.Position;

                    // The vector Eyeshot builds from the three points serves as the direction. The
                    // triangle centroid of the points becomes its origin.
                    Vector3D normal = new Vector3D(first3, second3, third3);
                    first = devDept.Eyeshot.Entities.Triangle.Centroid(first3, second3, third3);
                    double area = devDept.Eyeshot.Entities.Triangle.Area(first3, second3, third3);

                    // The second point is offset by the triangle area times that vector. The
                    // stored direction therefore points the same way, and its length is scaled by
                    // the area.
                    second = new Point3D(first.X + area * normal.X, first.Y + area * normal.Y, first.Z + area * normal.Z);
                }
            }

            // Both points must exist before the fields are replaced. An unrecognized edge or a
            // non-Point vertex leaves the previous recentPoint and recentVector in place.
            if (first != null && second != null)
            {
                recentPoint = first;
                recentVector = new Vector3D(first, second);

            }

            else
            {
                System.Windows.MessageBox.Show("Invalid Selection!");
            }
        }


        #endregion
    }




    #endregion
}
