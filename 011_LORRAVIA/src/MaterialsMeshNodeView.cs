/*
 * Draws a materials mesh node as one Mesh2DEntity whose triangles are coloured by their assigned
 * material. Brushes and pens are kept per property ID and rebuilt when a material property changes
 * or is added to the project's property library. The entity itself is rebuilt when the node's
 * material assignment changes. Changes to the mesh element lines, the edge colour and the current
 * stage are applied to the existing entity, and each update raises ViewedGeometryChanged.
 */
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Brushes = System.Windows.Media.Brushes;


namespace LORRAVIA
{
    /// <summary>
    /// This is the MaterialsMeshNode ViewModel.
    /// </summary>
    public class MaterialsMeshNodeView : CAD2DNodeViewModel
    {

        public MaterialsMeshNode MatMeshNode => (MaterialsMeshNode)Node;
        /// <summary>
        /// Dictionary containing brushes for each property
        /// </summary>
        private Dictionary<string,System.Windows.Media.Brush> idToBrushDictionary;
        /// <summary>
        /// Dictionary containing pens for each property
        /// </summary>
        private Dictionary<string, System.Windows.Media.Pen> idToPenDictionary;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="matMeshNode">The underlying node</param>
        /// <param name="propProject">The project that holds the material properties</param>
        /// <param name="viewContext">The viewcontext containing this entity</param>
        public MaterialsMeshNodeView(MaterialsMeshNode matMeshNode, IPropertyProject propProject, CAD2DViewContext viewContext, StagedProjectViewContext stageContext)
                :base(matMeshNode
                     , viewContext
                     ,stageContext)
        {
            // Both maps must exist before the UpdateMaterialColors calls below, which write into
            // them; entries are keyed by PropertyData.ID and are never removed.
            idToBrushDictionary = new Dictionary<string, System.Windows.Media.Brush>();
            idToPenDictionary = new Dictionary<string, System.Windows.Media.Pen>();

            // With no property project, no material colours are collected and the mesh entity
            // starts with empty colour maps.
            if (propProject != null)
            {
                // Subscribing to the library and then walking its current items covers properties
                // already present as well as those added later.
                propProject.PropertyLibraryCollectionChanged += PropProject_PropertyLibraryCollectionChanged;
                foreach (PropertyData p in propProject.PropertyLibrary)
                {
                    MaterialProperty mp = p as MaterialProperty;
                    if (mp != null)
                    {
                        mp.PropertyChanged += OnMaterialPropChanged;
                        UpdateMaterialColors(mp);
                    }
                }
            }

            
            // A change in which materials the mesh assigns rebuilds the whole entity through
            // OnNodeGeometryChanged.
            matMeshNode.MaterialAssignmentChanged += OnNodeGeometryChanged;
            
            viewContext.DisplaySettings.PropertyChanged += DisplaySettings_PropertyChanged;

            // Built last so the new entity receives the colour maps filled above and the current
            // display settings.
            ConstructEntity();
        }

        private void PropProject_PropertyLibraryCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (object newItem in e.NewItems)
                {
                    MaterialProperty mp = newItem as MaterialProperty;
                    if (mp != null)
                    {
                        mp.PropertyChanged += OnMaterialPropChanged;
                        UpdateMaterialColors(mp);
                    }
                }
            }
            // Removed properties are only unsubscribed; their brushes and pens stay in the maps.
            if (e.OldItems != null)
            {
                foreach (object oldItem in e.OldItems)
                {
                    MaterialProperty mp = oldItem as MaterialProperty;
                    if (mp != null)
                    {
                        mp.PropertyChanged -= OnMaterialPropChanged;
                    }
                }
            }
        }

        private void DisplaySettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Relies on ConstructEntity keeping the mesh entity at index 0; any other display
            // setting name returns without a redraw.
            Mesh2DEntity meshEntity = ViewedEntities[0] as Mesh2DEntity;
            if (meshEntity == null)
            {
                return;
            }

            bool needsRedraw = true;
            if (e.PropertyName == nameof(CAD2DDisplaySettings.MaterialsMeshElements))
            {
                meshEntity.drawLines = CAD2DViewContext.DisplaySettings.MaterialsMeshElements;
            }
            else if (e.PropertyName == nameof(CAD2DDisplaySettings.MaterialsMeshEdgeColor))
            {
                meshEntity.lineColor = CAD2DViewContext.DisplaySettings.MaterialsMeshEdgeColor;
            }
            else
            {
                needsRedraw = false;
            }

            if (needsRedraw)
            {
                ViewedGeometryChanged?.Invoke(this);
            }

        }

        /// <summary>
        /// Copies the stage context's current stage onto the mesh entity, or null when there is no
        /// stage context.
        /// </summary>
        private void updateCurrentStage()
        {
            if (ViewedEntities[0] is Mesh2DEntity meshEntity)
            {
                meshEntity.currentStage = StageContext?.CurrentStage;
            }
        }

        /// <summary>
        /// Only a change of the current stage matters here, and the entity is updated in place
        /// rather than rebuilt.
        /// </summary>
        protected override void OnStageContextChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(StagedProjectViewContext.CurrentStage))
            {
                updateCurrentStage();
                ViewedGeometryChanged?.Invoke(this);
            }
        }

        private void OnMaterialPropChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateMaterialColors(sender as PropertyData);
        }

        /// <summary>
        /// Hatched properties get a hatch brush from their fill colour, hatch line colour and
        /// default hatch size; any other property gets a solid brush of its Colour.
        /// </summary>
        protected System.Windows.Media.Brush GetColorBrush(PropertyData p)
        {
            HatchedProperty hp = p as HatchedProperty;
            if (hp != null)
            {
                return HatchBrushes.GetHatchBrush(hp.HatchStyle, hp.Colour, hp.HatchLineColour, HatchedProperty.DEFAULT_HATCH_SIZE, 1);
            }

            var c = new System.Windows.Media.SolidColorBrush(p.Colour);
            // Freezing makes the brush immutable, which WPF requires before a brush is used from a
            // thread other than the one that made it.
            c.Freeze();
            return c;
        }

        protected void UpdateMaterialColors(PropertyData p)
        {
            if (p == null)
            {
                return;
            }
  
            if (!idToBrushDictionary.ContainsKey(p.ID))
            {
                idToBrushDictionary.Add(p.ID, null);
            }
            idToBrushDictionary[p.ID] = GetColorBrush(p);


            // The pen reuses the property's brush at width 1 and is frozen like the brush.
            idToPenDictionary[p.ID] = new System.Windows.Media.Pen(idToBrushDictionary[p.ID], 1);
            idToPenDictionary[p.ID].Freeze();
            // MUST HAPPEN ON THE UI THREAD

            if (ViewedEntities.Count > 0)
            {
                (ViewedEntities[0] as Mesh2DEntity)?.updateColors(idToBrushDictionary, idToPenDictionary);
                // The Count guard lets this run before any entity exists; a later ConstructEntity
                // passes the filled maps to the new entity.
                ViewedGeometryChanged?.Invoke(this);
            }

        }

        /// <summary>
        /// Any geometry change rebuilds the mesh entity from scratch rather than patching it.
        /// </summary>
        protected override void OnNodeGeometryChanged()
        {
            ConstructEntity();
        }

        protected virtual void ConstructEntity()
        {
            List<MaterialsOnlyMeshTriangle> triangles;

            MatMeshNode.GetTrianglesAndMaterials(out triangles);

            // After this the list holds one entity, which the handlers above read as
            // ViewedEntities[0].
            ViewedEntities.Clear();
            Mesh2DEntity meshEntity = new Mesh2DEntity(triangles, MatMeshNode, StageContext?.StagedProject as IPropertyProject, CAD2DViewContext);
            meshEntity.updateColors(idToBrushDictionary, idToPenDictionary);
            meshEntity.drawLines = CAD2DViewContext.DisplaySettings.MaterialsMeshElements;
            meshEntity.lineColor = CAD2DViewContext.DisplaySettings.MaterialsMeshEdgeColor;
            ViewedEntities.Add(meshEntity);

            ViewedEntities.ForceNotification();
            
            // Must follow the Add, since updateCurrentStage reads the entity at index 0.
            updateCurrentStage();
        }
    }
}
