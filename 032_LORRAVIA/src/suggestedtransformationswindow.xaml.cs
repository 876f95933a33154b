/*
 * For a geometry node, shows the chain of transformation operations above it and the kind of each
 * one, and lets the user send the node's entities out for a preview. The constructor collects the
 * chain by walking upward from the node's parent operation through transformation nodes. Once the
 * XAML is loaded, it fills the suggestions grid with one labelled row per transformation. Preview
 * hands a new list of the same entities to any DataChanged handler and then disables the button.
 * The preview button is hidden when there are no entities or no transformations.
 */
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for SuggestedTransformationsWindow.xaml
    /// </summary>
    //the dialog window for making suggestions
    public partial class SuggestedTransformationsWindow : LORRAVIA.UserInterface.ModelessWindow
    {
        private string TRANSLATION = "Translation";
        private string ROTATE = "Rotate";
        private string SCALE = "Scale";
        private string BAD_TRANS = "Invalid Transformation";

        public EventHandler DataChanged;
        /// <summary>
        /// Stays null when there are no entities or no node. initializeSuggestions treats that the
        /// same as an empty list.
        /// </summary>
        public List<TransformationNode> _externalTransformations; // the transformations affecting whatever the parent node is (in order from earliest to latest)

        private IList<Entity> _entities = null;

        /// <summary>
        /// Constructor for SuggestedTransformationsWindow.xaml.cs
        /// </summary>
        /// <param name="parent">The Window that opened this window.</param>
        /// <param name="ents">The entities to preview the transformations on.</param>
        /// <param name="transformedNode">The node whose external transformations are suggested.</param>
        public SuggestedTransformationsWindow(System.Windows.Window parent, IList<Entity> ents, GeometryNode transformedNode) : base(parent, true)
        {
            // <!-- Data Binding -->
            this.DataContext = this;

            // _entities must be set before createExternalTransformations, which returns early
            // without entities. That call must in turn precede initializeSuggestions, which reads
            // the list it builds.
            _entities = ents;
            createExternalTransformations(transformedNode);

            /// Loads Window components from XAML
            InitializeComponent();
            initializeSuggestions();

            // Also hidden by initializeSuggestions, but that only happens when no transformations
            // were found.
            if (ents == null || !ents.Any())
            {
                previewButton.Visibility = Visibility.Hidden;
            }
        }

        private void createExternalTransformations(GeometryNode transformedNode)
        {
            // Without entities to preview, nothing is collected, so the window reports no
            // suggestions even for a transformed node.
            if (_entities == null || !_entities.Any() || transformedNode == null)
            {
                return;
            }

            _externalTransformations = new List<TransformationNode>();
            OperationNode topOp = transformedNode.ParentOperation;
            // Each transformation's geometry parent supplies the next operation to examine.
            // Example: node under scale, scale over G1, G1 under rotate, rotate over G2 with no
            // parent operation. This collects [scale, rotate], and the walk stops at the first
            // operation that is not a transformation.
            while (topOp != null)
            {
                TransformationNode tNode = topOp as TransformationNode;
                if (tNode == null)
                {
                    break;
                }
                _externalTransformations.Add(tNode);
                // Cleared so the loop ends unless a geometry parent supplies another operation. If
                // several parents are geometry nodes, the last one's parent operation wins, even
                // when it is null.
                topOp = null;

                foreach (CAD3DNode parent in tNode.Parents)
                {
                    if (parent == null)
                    {
                        continue;
                    }

                    GeometryNode gNode = parent as GeometryNode;
                    if (gNode != null)
                    {
                        topOp = gNode.ParentOperation;
                    }
                }
            }

            // The list is collected nearest-first. In the example above, reversing gives [rotate,
            // scale], shown as Transformation 1 and Transformation 2.
            _externalTransformations.Reverse(); // goes from earliest to latest
            return;
        }

        /// <summary>
        /// Attempts to get a suggested transformation for any given external transformation.
        /// </summary>
        /// <param name="tNode">the known external transformation</param>
        /// <returns>the name of the suggested transformation</returns>

        private string getSuggestion(TransformationNode tNode)
        {
            // The label is chosen by parameter type. Any other type, including null parameters,
            // gives the invalid-transformation label.
            TransformationParameters tParam = tNode.Parameters;
            if (tParam is TranslateParameters)
            {
                return TRANSLATION;
            }

            if (tParam is RotateParameters)
            {
                return ROTATE;
            }

            if (tParam is ScaleParameters)
            {
                return SCALE;
            }

            return BAD_TRANS;
        }

        private void initializeSuggestions()
        {
            if (_externalTransformations == null || !_externalTransformations.Any())
            {
                Label noTrans = new Label();
                noTrans.Content = "No Transformation Suggestions Available";
                SuggestionsGrid.Children.Add(noTrans);
                // Placed in row 0 of the grid's existing row definitions; no row is added for this
                // message.
                Grid.SetRow(noTrans, 0);
                previewButton.Visibility = Visibility.Hidden;
            }
            else
            {
                if (_externalTransformations.Count > 13) // if more than 13 suggestions, adjust the height
                {
                    // Fixed at 370 units once there are 14 or more rows, so the rows scroll inside
                    // the viewer.
                    SuggestionsScrollViewer.Height = 370; 
                }

                for (int i = 0; i < _externalTransformations.Count; i++)
                {
                    TransformationNode tempNode = _externalTransformations[i];
                    Label tLabel = new Label();
                    // Grid rows are indexed from 0 but shown numbered from 1, so row i reads
                    // Transformation i+1.
                    tLabel.Content = "Transformation " + (i + 1).ToString() + ":";
                    Label suggestionLabel = new Label();
                    suggestionLabel.Content = getSuggestion(tempNode);

                    SuggestionsGrid.RowDefinitions.Add(new RowDefinition());
                    SuggestionsGrid.Children.Add(tLabel);
                    SuggestionsGrid.Children.Add(suggestionLabel);

                    Grid.SetRow(tLabel, i);
                    Grid.SetColumn(tLabel, 0);
                    Grid.SetRow(suggestionLabel, i);
                    Grid.SetColumn(suggestionLabel, 1);
                }
            }
        }

        /// <summary>
        /// Activates when user clicks on 'Preview' button in the dialog.
        /// </summary>
        /// <param name="args">Arguments related to the mouse event.</param>
        public void previewButtonHandler(object sender, RoutedEventArgs args)
        {
            List<Entity> entitiesToChange = new List<Entity>();

            if (_entities != null && _entities.Any())
            {
                entitiesToChange.Capacity = entitiesToChange.Count;
                foreach (Entity entity in _entities)
                {
                    entitiesToChange.Add(entity);
                }
            }

            // The arguments carry a new list holding the same entity objects. Handlers can change
            // the list without touching _entities, but changes to the entities themselves are
            // shared.
            TransformationEventArgs eventArgs = new TransformationEventArgs(entitiesToChange);
            if (DataChanged != null)
            {
                DataChanged.Invoke(this, eventArgs);
            }

            // Disabled after one use, whether or not a handler was attached.
            previewButton.IsEnabled = false;
        }

        public override void okayButtonHandler(object sender, RoutedEventArgs e)
        {
            base.okayButtonHandler(sender, e);
        }

        public override void cancelButtonHandler(object sender, RoutedEventArgs e)
        {
            base.cancelButtonHandler(sender, e);
        }

    }
}
