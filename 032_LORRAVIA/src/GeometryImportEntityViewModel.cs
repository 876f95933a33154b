/*
 * Wraps one imported Eyeshot entity for display and validation. Assigning ent converts curves to
 * stipple paths and meshes to ImporterMesh, then restyles the entity and derives its display
 * colour. Visibility and selection are written through to the entity, and the picked state
 * switches face transparency or stippling. Usage, whether assigned or inferred from role, selects
 * the validation profile that filters the invalidParts counts. Those filtered counts drive the
 * status rectangle colours, the report filter and the text summary. original_ent holds a second
 * converted entity that RestoreOriginalEnt swaps back in, optionally updating a viewport's entity
 * list.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using CM2Util;
using System.Windows;

namespace LORRAVIA
{
    public class GeometryImportEntityViewModel : SelectionObj
    {
        // backing fields
        private string _fileName;
        private string EntityName_;
        private Entity ent_;
        private Entity original_ent_;
        /// <summary>
        /// Null means not validated yet. In that state ShowInReport returns true, IsClean returns
        /// false, ValidationSummary returns a not-validated message, and UpdateRectColors leaves
        /// the colours as they are.
        /// </summary>
        public InvalidParts invalidParts;
        /// <summary>
        /// Opaque red until configure_ent replaces it with the entity's own colour; the two alpha
        /// variants below are built from it.
        /// </summary>
        public Color pure_color { get; set; } = Color.FromArgb(255, 255, 0, 0);

        private Color _hole_rect_color;
        private Color _self_intersection_rect_color;
        private Color _non_manifold_rect_color;
        private Color _degen_rect_color;
        private Color _near_folding_rect_color;

        private UsageEnum _usage = UsageEnum.UNASSIGNED;
        /// <summary>
        /// Alpha out of 255 for picked faces, leaving them partly see-through; unpicked faces get
        /// alpha 0.
        /// </summary>
        private readonly byte _alpha = 200;

        private string _summary = "";

        /// <summary>
        /// A new GUID string per instance, so each instance's block name is distinct; the block
        /// reference points at the same key.
        /// </summary>
        public readonly string NonManifoldBlockKey;

        public GeometryImportEntityViewModel(SelectionObj parent, IFilterPickedSource filterPickedSource) : base(filterPickedSource)
        {
            // ent_ is still null here, so the correct_usage call inside the setter stores
            // UNASSIGNED.
            Usage = UsageEnum.UNASSIGNED;
            NonManifoldBlockKey = Guid.NewGuid().ToString();
            NonManifoldBlock = new Block(NonManifoldBlockKey);
            NonManifoldBlockReference = new BlockReference(new Identity(), NonManifoldBlockKey);
            parentItem = parent;
        }

        // admin fields 
        public FileSelectionObj file_selection { get; set; }
        public LayerSelectionObj layer_selection { get; set; }

        #region visible and selected
        /// <summary>
        /// Writes are ignored entirely while isHiddenByFilter is set. Otherwise the new value is
        /// compared with ent.Visible rather than the backing field, so ent must already be
        /// assigned. The bounding box is refreshed after each change.
        /// </summary>
        public override bool isVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if (!isHiddenByFilter)
                {

                    if (value == ent.Visible)
                        return;

                    _isVisible = value;
                    ent.Visible = value;
                    ent.UpdateBoundingBox(null);
                    NotifyPropertyChanged("isVisible");
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as isVisible: writes are ignored while hidden by a filter, and
        /// the value is compared with and written to ent.Selected.
        /// </summary>
        public override bool isSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (!isHiddenByFilter)
                {
                    if (value == ent.Selected)
                        return;
                    _isSelected = value;
                    ent.Selected = value;
                    NotifyPropertyChanged("isSelected");
                }
            }
        }
        #endregion


        #region Comon 
        public string FileName
        { 
            get 
            { 
                return _fileName; 
            }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    NotifyPropertyChanged("FileName");
                }
            }
        }
        public string EntityName 
        { 
            get 
            {
                return this.EntityName_; 
            }
            set
            {
                if (value == this.EntityName_)
                    return;
                this.EntityName_ = value;
                NotifyPropertyChanged("EntityName");
            }
        }
        public override string DisplayName 
        { 
            get 
            {
                return this.EntityName; 
            }
        }

        /// <summary>
        /// Joins the file name without its extension, the layer and the entity name with dots,
        /// skipping an empty file or layer. For example, file site.dxf, layer L1 and entity Wall
        /// give site.L1.Wall, while no file and no layer give .Wall.
        /// </summary>
        public string getFullName()
        {
            string ret = "";
            if (!string.IsNullOrEmpty(FileName))
                ret += System.IO.Path.GetFileNameWithoutExtension (FileName);
            if (!string.IsNullOrEmpty(LayerName))
                ret += "." + LayerName;
            ret += "." + EntityName;
            return ret;
        } 

        #region Entity/Geometry management
        /// <summary>
        /// Null or the same reference is ignored. ent_ stores the converted object, so the getter
        /// can return something other than what was assigned, and reassigning the same source curve
        /// or mesh converts it again. The order matters: correct_usage needs the new entity, and
        /// configure_ent sets pure_color before UpdateColor reads it.
        /// </summary>
        public Entity ent
        {
            get
            {
                return ent_;
            }
            set
            {
                if (value != null && (value != ent_))
                {
                    ent_ = custom_ent(value);
                    correct_usage();
                    configure_ent();
                    UpdateColor();
                }
            }
        }
        public Entity original_ent
        {
            get { return original_ent_; }
            // Converted through custom_ent like ent, but without the styling done by
            // configure_ent; assigning null has no effect.
            set { if (value != null && (value != original_ent_)) original_ent_ = custom_ent(value); }
        }
        public void RestoreOriginalEnt()
        {
            // Reassigns through the ent setter, so the entity is converted and configured again;
            // no viewport is touched here.
            if (original_ent != null)
            {
                this.ent = original_ent;
                original_ent = null;
            }
        }
        public void RestoreOriginalEnt(Render.GeneralViewportLayout viewport_layout)
        {
            if (original_ent != null)
            {
                // Removing before the swap and adding after it keeps the old and new entity from
                // being listed together; a null layout or null entity list skips both steps.
                viewport_layout?.Entities?.Remove(ent);
                ent = original_ent;
                original_ent = null;
                viewport_layout?.Entities?.Add(ent);
            }
        }
        public string LayerName { get; set; }
        public int Id { get; set; }

        public string ParentNodeID { get; set; }

        #endregion

        #region Colour and Usage


        public UsageEnum Usage
        {
            get
            {
                // An assigned usage wins. While it is UNASSIGNED, role decides: CONSTRUCTION_ROLE
                // gives OTHER, EXCAVATION_ROLE gives EXCAVATION_SURFACE, GEOLOGY_ROLE gives
                // GEOLOGY_SURFACE, and any other role stays UNASSIGNED.
                if (_usage == UsageEnum.UNASSIGNED)
                {
                    if (this.role == CAD3DGraph.CONSTRUCTION_ROLE)
                        return UsageEnum.OTHER;
                    if (this.role == CAD3DGraph.EXCAVATION_ROLE)
                        return UsageEnum.EXCAVATION_SURFACE;
                    if (this.role == CAD3DGraph.GEOLOGY_ROLE)
                        return UsageEnum.GEOLOGY_SURFACE;
                    return UsageEnum.UNASSIGNED;
                }
                return _usage;
            }
            set
            {
                _usage = value;
                // For a non-face entity this discards the value just stored, yet the change is
                // still notified.
                correct_usage();
                NotifyPropertyChanged("Usage");
            }
        }

        public override System.Windows.Media.Color color
        {
            get
            {
                return pure_color;
            }
        }
        private System.Drawing.Color _transparent_color
        {
            get
            {
                return ColourManagement.UpdateAlpha(ColourManagement.ConvertColour(pure_color), 0);
            }
        }
        private System.Drawing.Color _original_color
        {
            get
            {
                return ColourManagement.UpdateAlpha(ColourManagement.ConvertColour(pure_color), _alpha);
            }
        }

        public void UpdateColor()
        {
            // Faces show only when picked (alpha 200 against 0), and stipple paths are stippled
            // unless picked. The stipple test comes before the ICurve branch, so a stipple path
            // never reaches it; other curves only get the default line type.
            if (ent is IFace)
                ent.Color = isPicked == true ? _original_color : _transparent_color;
            else if (ent is ZoomInvariantStippleLinearPath)
                (ent as ZoomInvariantStippleLinearPath).IsStipple = isPicked == false;
            else if (ent is ICurve) // Curves are left with Green and Stipple Pattern
                ent.LineTypeName = "DefaultLineTypeName";
        }
        #endregion

        #endregion
        #region Validation

        public static Color OK_RECT_COLOUR
        {
            get
            {
                // Alpha 0 makes a rectangle with no problem invisible.
                return Color.FromArgb(0, 255, 255, 255); ;
            }
        }
        public Color HoleRectColor
        {
            get
            {
                return _hole_rect_color;
            }
            set
            {
                _hole_rect_color = value;
                NotifyPropertyChanged("HoleRectColor");
            }
        }
        public Color SelfIntersectionRectColor
        {
            get
            {
                return _self_intersection_rect_color;
            }
            set
            {
                _self_intersection_rect_color = value;
                NotifyPropertyChanged("SelfIntersectionRectColor");
            }
        }
        public Color NonManifoldRectColor
        {
            get
            {
                return _non_manifold_rect_color;
            }
            set
            {
                _non_manifold_rect_color = value;
                NotifyPropertyChanged("NonManifoldRectColor");
            }
        }
        public Color DegenRectColor
        {
            get
            {
                return _degen_rect_color;
            }
            set
            {
                _degen_rect_color = value;
                NotifyPropertyChanged("DegenRectColor");
            }
        }
        public Color NearFoldingRectColor
        {
            get
            {
                return _near_folding_rect_color;
            }
            set
            {
                _near_folding_rect_color = value;
                NotifyPropertyChanged("NearFoldingRectColor");
            }
        }
        /// <summary>
        /// A category is flagged only when the current Usage profile checks it and its count is
        /// above zero; holes respond to either the Holes or the InnerHoles switch. The profile is
        /// used without a null check, so GeometryUsage.Get must return one for the current Usage.
        /// </summary>
        public void UpdateRectColors()
        {
            if (invalidParts == null) return;

            ValidationProfile profile = GeometryUsage.Get(Usage)?.Profile;
            HoleRectColor = ((profile.Holes || profile.InnerHoles) && invalidParts.numHoles > 0) ? EntityRepairControl.HOLE_COLOUR : OK_RECT_COLOUR;
            SelfIntersectionRectColor = (profile.SelfIntersections && invalidParts.numSelfIntersections > 0) ? EntityRepairControl.SELF_INTERSECTION_COLOUR : OK_RECT_COLOUR;
            NonManifoldRectColor = (profile.NonManifold && invalidParts.numNonManifold > 0) ? EntityRepairControl.NON_MANIFOLD_COLOUR : OK_RECT_COLOUR;
            DegenRectColor = (profile.Degeneracies && invalidParts.numNearDegenerate > 0) ? EntityRepairControl.DEGENERACY_COLOUR : OK_RECT_COLOUR;
            NearFoldingRectColor = (profile.NearFolding && invalidParts.numNearFoldings > 0) ? EntityRepairControl.NEAR_FOLDING_COLOUR : OK_RECT_COLOUR;
        }
        public bool IsClean
        {
            get
            {
                // The five counts are summed as int?, so a null invalidParts makes the sum null
                // and the comparison false. The profile is not consulted here, so a nonzero count
                // in an unchecked category still makes the entity unclean.
                return (invalidParts?.numHoles + invalidParts?.numSelfIntersections + invalidParts?.numNonManifold + invalidParts?.numNearDegenerate + invalidParts?.numNearFoldings == 0);
            }
        }
        public bool ShowInReport(ValidationReporter report)
        {
            if (invalidParts == null)
                return true;

            // A flagged entity, or any entity when report.Clean is off, shows only if one of its
            // nonzero counts is in a category the report enables. For example, a holes-only report
            // hides an entity whose only problem is one self-intersection. Clean entities
            // therefore show only when report.Clean is set.
            if (report.Clean == false || !IsClean)
            {
                if (
                    (report.Holes || report.InnerHoles) && this.invalidParts.numHoles > 0 ||
                    (report.SelfIntersections && this.invalidParts.numSelfIntersections > 0) ||
                    (report.NonManifold && this.invalidParts.numNonManifold > 0) ||
                    (report.Degeneracies && this.invalidParts.numNearDegenerate > 0) ||
                    (report.NearFolding && this.invalidParts.numNearFoldings > 0)
                    )
                    return true;
            }
            else
            {
                return true;
            }
            return false;

        }

        public string Summary { get => _summary; set { _summary = value; NotifyPropertyChanged("Summary"); } }
        /// <summary>
        /// Assigned only in the constructor, under NonManifoldBlockKey.
        /// </summary>
        public Block NonManifoldBlock { get; private set; }
        public BlockReference NonManifoldBlockReference { get; private set; }

        public string ValidationSummary()
        {
            string ret = EntityName;
            if (!string.IsNullOrEmpty(FileName))
                ret = FileName + " : " + ret;
            ret += " has not been validated yet";

            if (invalidParts != null)
            {
                // The name is rebuilt because ret already carries the not-validated suffix.
                string name = EntityName;
                if (!string.IsNullOrEmpty(FileName))
                    name = FileName + " : " + name;

                ValidationProfile profile = GeometryUsage.Get(Usage)?.Profile;
                int tmp_num_holes = 0;
                int tmp_num_degenerates = 0;
                int tmp_num_non_manifolds = 0;
                int tmp_num_near_foldings = 0;
                int tmp_num_self_intersections = 0;

                // Categories that the profile does not check stay at zero, so they are neither
                // counted nor listed.
                if (profile.Holes || profile.InnerHoles)
                    tmp_num_holes = invalidParts.numHoles;
                if (profile.Degeneracies)
                    tmp_num_degenerates = invalidParts.numNearDegenerate;
                if (profile.NonManifold)
                    tmp_num_non_manifolds = invalidParts.numNonManifold;
                if (profile.NearFolding)
                    tmp_num_near_foldings = invalidParts.numNearFoldings;
                if (profile.SelfIntersections)
                    tmp_num_self_intersections = invalidParts.numSelfIntersections;

                // Holes, non-manifolds and self-intersections form one group and degeneracies and
                // near-foldings another, each listed with its own warning. For example, 2 holes
                // and 1 degeneracy give the name, a hole line with the Divide All warning, then a
                // degeneracy line with the meshing warning; all zeros give "name is CLEAN".
                int internal_invalid_count = tmp_num_holes + tmp_num_non_manifolds + tmp_num_self_intersections;
                int print_invalid_count = tmp_num_degenerates + tmp_num_near_foldings;

                ret = internal_invalid_count + print_invalid_count > 0 ? name + "\n" : name + " is CLEAN";

                if (internal_invalid_count > 0)
                {
                    ret += "\n";
                    if (tmp_num_holes > 0)
                        ret += " - " + tmp_num_holes.ToString() + " Hole(s)\n";
                    if (tmp_num_non_manifolds > 0)
                        ret += " - " + tmp_num_non_manifolds.ToString() + " Non-Manifold(s)\n";
                    if (tmp_num_self_intersections > 0)
                        ret += " - " + tmp_num_self_intersections.ToString() + " Self-Intersection(s)\n"; ;

                    ret += "\n";
                    ret += "They can lead to unsuccessful \"Divide All\" operations and\n";
                    ret += "\"Boolean\" operations e.g. missing External Pieces\n";
                }

                if (print_invalid_count > 0)
                {
                    ret += "\n";
                    if (tmp_num_degenerates > 0)
                        ret += " - " + tmp_num_degenerates.ToString() + " Degeneracy(s)\n";
                    if (tmp_num_near_foldings > 0)
                        ret += " - " + tmp_num_near_foldings.ToString() + " Near-Folding Triangles(s)\n"; ;

                    ret += "\n";
                    ret += "They affect \"Search algorithms\" and \"Finite Element Meshing\"\n";
                    ret += "These are often the source of poor-quality FEM elements\n";
                    ret += "or problems during construction of Finite Element Mesh.";
                }
            }
            return ret;
        }
        #endregion
        #region Private methods

        #region Entity management

        private void correct_usage()
        {
            // A null ent also lands here, because is fails on null.
            if (!(ent is IFace))
                _usage = UsageEnum.UNASSIGNED;
        }
        /// <summary>
        /// A LinearPath is wrapped directly, while any other curve is first flattened at Geometer's
        /// regen tolerance. In both cases the wrapper and the input get the default line type.
        /// Meshes are wrapped in ImporterMesh, and any other entity is returned unchanged, so only
        /// curves and meshes come back as new objects.
        /// </summary>
        private static Entity custom_ent(Entity input)
        {
            if (input == null)
                return null;
            if (input is ICurve)
            {
                ICurve as_curve = input as ICurve;
                LinearPath as_linear_path = as_curve as LinearPath;
                if (as_linear_path != null)
                {
                    ZoomInvariantStippleLinearPath edge = new ZoomInvariantStippleLinearPath(as_linear_path) { LineTypeName = "DefaultLineTypeName" };
                    input.LineTypeName = "DefaultLineTypeName";
                    return edge;
                }
                double tolerance = Geometer.getToleranceForRegen(input);
                ZoomInvariantStippleLinearPath new_ent = new ZoomInvariantStippleLinearPath(as_curve.ToLinearPath(false, tolerance)) { LineTypeName = "DefaultLineTypeName" };
                input.LineTypeName = "DefaultLineTypeName";
                return new_ent;
            }
            else if (input is Mesh)
            {
                Mesh as_mesh = input as Mesh;
                return new ImporterMesh(as_mesh);
            }
            else
            {
                return input;
            }
        }
        private void configure_ent()
        {
            // Reads the entity's colour before restyling, turning black into green. Colour, line
            // weight and line type are then taken from the entity itself, the entity moves to the
            // Default layer, and it is regenerated once at its tolerance before RegenMode is set
            // to RegenOnly.
            pure_color = ColourManagement.ConvertColour(
                ent_.Color == System.Drawing.Color.Black ? System.Drawing.Color.Green : ent_.Color
                );
            ent_.MaterialName = "import_material";
            ent_.ColorMethod = colorMethodType.byEntity;
            ent_.LineWeightMethod = colorMethodType.byEntity;
            ent_.LineTypeMethod = colorMethodType.byEntity;
            ent_.LayerName = "Default";
            double tolerance = Geometer.getToleranceForRegen(ent_);
            MeshUtility.EntityRegen(ent_, tolerance);
            ent_.RegenMode = regenType.RegenOnly;
        }
        #endregion
        #endregion
    }
}
