/*
 * Wraps a CrossJointedDFNModel for a property grid, exposing one joint-set property for bedding
 * and one for each of the two cross joints, the bedding orientation, and one spacing distribution
 * per set. Each editable setter follows the same order: return early while the parent reports work
 * in progress or when HasErrorsInExistingParameters reports true for that property, write the
 * change into the model, then notify. Spacing setters resample that set and update geometry only
 * when the distribution parameters pass IsLinearMeasurementDistributionParametersOK. The string
 * indexer builds validation text from all three distributions at once. The constructor reworks the
 * inherited grid item list so three joint-set entries replace the base class's single
 * joint-property entry.
 */
using DFN3DModel;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using Tooler;

namespace DFN3D
{
    internal class CrossJointedDFNViewModel : StochasticDFNViewModel
    {        
        /// <summary>
        /// Library entries for the three joint sets; the setters and UpdateDFNProperty read their
        /// ID and Colour to push into the model.
        /// </summary>
        private PropertyData                 _BeddingJointProperty;
        private PropertyData                 _CrossJoint1Property;
        private PropertyData                 _CrossJoint2Property;


        /// <summary>
        /// One grid item list per spacing group, handed to UpdateStochasticPropertyGridItems on
        /// every rebuild so each group works on its own list.
        /// </summary>
        private List<PropertyGridItem> _BeddingItems = new List<PropertyGridItem>();
        private List<PropertyGridItem> _CrossJoint1Items = new List<PropertyGridItem>();
        private List<PropertyGridItem> _CrossJoint2Items = new List<PropertyGridItem>();

        /// <summary>
        /// Same object the base constructor receives, kept with its concrete type so the bedding
        /// and cross-joint members can be reached without casts.
        /// </summary>
        private CrossJointedDFNModel _CrossJointedModel;

        public CrossJointedDFNViewModel(DFNSetViewModel parent, CrossJointedDFNModel dfn)
            : base(parent, dfn)
        {
            _CrossJointedModel = dfn;
            // The model stores only property IDs, so each ID is resolved through the parent's
            // library into the matching backing field.
            _parentVM.DFNPropertyLibray.GetProperty(_CrossJointedModel.BeddingPropertyID,  out _BeddingJointProperty);
            _parentVM.DFNPropertyLibray.GetProperty(_CrossJointedModel.CrossJoint1PropertyID,  out _CrossJoint1Property);
            _parentVM.DFNPropertyLibray.GetProperty(_CrossJointedModel.CrossJoint2PropertyID,  out _CrossJoint2Property);

            // Runs last because it edits _PropertyGridItems, which the base constructor has
            // already filled, and reads the spacing properties through _CrossJointedModel.
            InitializePropertyGrid();
        }

        [Category("General Settings")]
        [DisplayName("Model Type")]
        public StochasticDFNType StochasticType => _CrossJointedModel.StochasticType;

        [Category("General Settings")]
        [DisplayName("Bedding Property")]
        public PropertyData BeddingProperty
        {
            get { return _BeddingJointProperty; }
            set
            {
                // While the parent reports work in progress the edit is dropped and no
                // notification is raised, so the grid keeps the old value.
                if(ParentVM.WorkInProgress()) return;
                if(BeddingProperty != value)
                {
                    // The backing field is taken from the library by the chosen ID rather than
                    // from value, and its Colour feeds the model.
                    _parentVM.DFNPropertyLibray.GetProperty(value.ID, out _BeddingJointProperty);
                    Color colour = ColourManagement.ConvertColour(_BeddingJointProperty.Colour);
                    _CrossJointedModel.SetBeddingProperty(value.ID, colour);
                    // UpdateProperties follows the set call, the same order UpdateDFNProperty uses
                    // after setting all three sets.
                    _CrossJointedModel.UpdateProperties();
                    // The notification carries the entry's Name rather than the entry itself.
                    RaisePropertyChanged("BeddingProperty", value.Name);
                }
            }
        }

        [Category("General Settings")]
        [DisplayName("Cross Joint 1 Property")]
        public PropertyData CrossJoint1Property
        {
            get { return _CrossJoint1Property; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(CrossJoint1Property != value)
                {
                    // Same flow as BeddingProperty, applied to the first cross-joint set through
                    // SetCrossJ1Property.
                    _parentVM.DFNPropertyLibray.GetProperty(value.ID, out _CrossJoint1Property);
                    Color colour = ColourManagement.ConvertColour(_CrossJoint1Property.Colour);
                    _CrossJointedModel.SetCrossJ1Property(value.ID, colour);
                    _CrossJointedModel.UpdateProperties();
                    RaisePropertyChanged("CrossJoint1Property", value.Name);
                }
            }
        }

        [Category("General Settings")]
        [DisplayName("Cross Joint 2 Property")]
        public PropertyData CrossJoint2Property
        {
            get { return _CrossJoint2Property; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(CrossJoint2Property != value)
                {
                    // Same flow as BeddingProperty, applied to the second cross-joint set through
                    // SetCrossJ2Property.
                    _parentVM.DFNPropertyLibray.GetProperty(value.ID, out _CrossJoint2Property);
                    Color colour = ColourManagement.ConvertColour(_CrossJoint2Property.Colour);
                    _CrossJointedModel.SetCrossJ2Property(value.ID, colour);
                    _CrossJointedModel.UpdateProperties();
                    RaisePropertyChanged("CrossJoint2Property", value.Name);
                }
            }
        }

        #region Planar Joint Orientation Properties
        [Category("Orientation")]
        [DisplayName("Dip")]
        public double Dip
        {
            // All three orientation values read and write Bedding_Orientation; this view model has
            // no separate orientation for either cross-joint set.
            get { return _CrossJointedModel.Bedding_Orientation.Dip; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                // When HasErrorsInExistingParameters reports true for "Dip", the setter returns
                // before anything in the model changes.
                if(HasErrorsInExistingParameters("Dip")) return;

                if(_CrossJointedModel.Bedding_Orientation.Dip != value)
                {
                    _CrossJointedModel.Bedding_Orientation.Dip = value;
                    // Orientation edits call RefreshGeometry(null) directly instead of resampling,
                    // because no spacing distribution is touched.
                    RefreshGeometry(null);
                    RaisePropertyChanged("Dip", value);
                }
            }
        }

        [Category("Orientation")]
        [DisplayName("Dip Direction")]
        public double DipDirection
        {
            get { return _CrossJointedModel.Bedding_Orientation.DipDirection; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(HasErrorsInExistingParameters("DipDirection")) return;

                if(_CrossJointedModel.Bedding_Orientation.DipDirection != value)
                {
                    // Same flow as Dip: write the new direction to Bedding_Orientation, then
                    // refresh geometry and notify.
                    _CrossJointedModel.Bedding_Orientation.DipDirection = value;
                    RefreshGeometry(null);
                    RaisePropertyChanged("DipDirection", value);
                }
            }
        }

        [Category("Orientation")]
        [DisplayName("Angle")]
        public double RotationAboutNormal
        {
            get { return _CrossJointedModel.Bedding_Orientation.Angle; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(HasErrorsInExistingParameters("RotationAboutNormal")) return;

                if(_CrossJointedModel.Bedding_Orientation.Angle != value)
                {
                    // Stored on the model as Angle although the view model exposes it as
                    // RotationAboutNormal; the error check and notification use the view model
                    // name.
                    _CrossJointedModel.Bedding_Orientation.Angle = value;
                    RefreshGeometry(null);
                    RaisePropertyChanged("RotationAboutNormal", value);
                }
            }
        }
        #endregion Planar Joint Orientation Properties
        
        #region Bedding Spacing Properties

        [Category("Bedding Spacing")]
        [DisplayName("Distribution")]
        public UnivariateDistributionType BeddingDistributionType
        {
            // Bedding spacing lives in Bedding_DM and every change here resamples through
            // ResampleSpacing, while the cross-joint groups use ResampleLength1 and
            // ResampleLength2.
            get { return _CrossJointedModel.Bedding_DM.Distribution.Type; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(HasErrorsInExistingParameters("BeddingDistributionType")) return;
                
                if(_CrossJointedModel.Bedding_DM.Distribution.Type != value)
                {
                    // The type change goes through Bedding_DM rather than through its
                    // Distribution.
                    _CrossJointedModel.Bedding_DM.ChangeDistributionType(value);
                    // Resampling and the geometry update run only when the new parameters pass the
                    // check; otherwise the model keeps the new type and the geometry stays as it
                    // was.
                    if(IsLinearMeasurementDistributionParametersOK(_CrossJointedModel.Bedding_DM.Distribution))
                    {
                        _CrossJointedModel.ResampleSpacing();
                        UpdateGeometry();
                    }
                    // The group's grid items are rebuilt even when the check fails, so the grid
                    // always reflects the current distribution type.
                    UpdateBeddingPropertyItems();
                    RaisePropertyChanged("BeddingDistributionType", value);
                }
            }
        }

        [Category("Bedding Spacing")]
        [DisplayName("Mean")]
        public double BeddingMean
        {
            get { return _CrossJointedModel.Bedding_DM.Distribution.Mean; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(HasErrorsInExistingParameters("BeddingMean")) return;

                if(_CrossJointedModel.Bedding_DM.Distribution.Mean != value)
                {
                    _CrossJointedModel.Bedding_DM.Distribution.UpdateMean(value);
                    // For a positive mean the relative minimum is recomputed from the current
                    // BeddingMin and the new mean and written back; a zero or negative mean leaves
                    // RelMin as it is.
                    if(value > 0)
                    {
                        // BeddingMin is read after UpdateMean but before UpdateRelativeMin, so it
                        // still returns the old relative minimum.
                        double min = UnivariateParameters.GetRelMinTruncated(BeddingMin, value);
                        _CrossJointedModel.Bedding_DM.Distribution.UpdateRelativeMin(min);
                        RaisePropertyChanged("BeddingMin", min);
                    }
                    // The check runs after the minimum is adjusted, so it sees the final parameter
                    // set.
                    if(IsLinearMeasurementDistributionParametersOK(_CrossJointedModel.Bedding_DM.Distribution))
                    {
                        _CrossJointedModel.ResampleSpacing();
                        UpdateGeometry();
                    }
                    // The adjusted minimum was announced first; the mean itself is announced last.
                    RaisePropertyChanged("BeddingMean", value);
                }
            }
        }

        [Category("Bedding Spacing")]
        [DisplayName("Std. Dev.")]
        public double BeddingStdDev
        {
            get { return _CrossJointedModel.Bedding_DM.Distribution.StdDev; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(HasErrorsInExistingParameters("BeddingStdDev")) return;

                if(_CrossJointedModel.Bedding_DM.Distribution.StdDev != value)
                {
                    _CrossJointedModel.Bedding_DM.Distribution.UpdateStdDev(value);
                    // For a positive standard deviation both relative bounds are recomputed from
                    // three times its value; for example a StdDev of 2 passes 6 to
                    // GetRelMinTruncated, together with the current mean, and 6 to
                    // GetRelMaxTruncated.
                    if(value > 0)
                    {
                        double min = UnivariateParameters.GetRelMinTruncated(3 * value, BeddingMean);
                        _CrossJointedModel.Bedding_DM.Distribution.UpdateRelativeMin(min);
                        RaisePropertyChanged("BeddingMin", min);

                        double max = UnivariateParameters.GetRelMaxTruncated(3 * value);
                        _CrossJointedModel.Bedding_DM.Distribution.UpdateRelativeMax(max);
                        RaisePropertyChanged("BeddingMax", max);
                    }
                    // The check follows the bound updates, so resampling uses the adjusted minimum
                    // and maximum.
                    if(IsLinearMeasurementDistributionParametersOK(_CrossJointedModel.Bedding_DM.Distribution))
                    {
                        _CrossJointedModel.ResampleSpacing();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("BeddingStdDev", value);
                }
            }
        }

        [Category("Bedding Spacing")]
        [DisplayName("Rel. Min")]
        public double BeddingMin
        {
            get { return _CrossJointedModel.Bedding_DM.Distribution.RelMin; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(HasErrorsInExistingParameters("BeddingMin")) return;

                if(_CrossJointedModel.Bedding_DM.Distribution.RelMin != value)
                {
                    // Only the relative minimum changes here; the mean and standard deviation are
                    // left untouched.
                    _CrossJointedModel.Bedding_DM.Distribution.UpdateRelativeMin(value);
                    if(IsLinearMeasurementDistributionParametersOK(_CrossJointedModel.Bedding_DM.Distribution))
                    {
                        _CrossJointedModel.ResampleSpacing();
                        UpdateGeometry();
                    }
                    // Both bound names are notified because the indexer validates min and max
                    // together in one UnivariateParameters, so the other bound's error text can
                    // change as well. The new minimum is passed as the value for both.
                    RaisePropertyChanged("BeddingMin", value);
                    RaisePropertyChanged("BeddingMax", value);
                }
            }
        }

        [Category("Bedding Spacing")]
        [DisplayName("Rel. Max")]
        public double BeddingMax
        {
            get { return _CrossJointedModel.Bedding_DM.Distribution.RelMax; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(HasErrorsInExistingParameters("BeddingMax")) return;

                if(_CrossJointedModel.Bedding_DM.Distribution.RelMax != value)
                {
                    // Mirror of BeddingMin for the upper bound; mean and standard deviation stay
                    // as they are.
                    _CrossJointedModel.Bedding_DM.Distribution.UpdateRelativeMax(value);
                    if(IsLinearMeasurementDistributionParametersOK(_CrossJointedModel.Bedding_DM.Distribution))
                    {
                        _CrossJointedModel.ResampleSpacing();
                        UpdateGeometry();
                    }
                    // Both bounds are notified, max first, for the same reason as in BeddingMin.
                    RaisePropertyChanged("BeddingMax", value);
                    RaisePropertyChanged("BeddingMin", value);
                }
            }
        }
        #endregion Bedding Spacing Properties

        #region Cross Joint 1 Spacing Properties

        [Category("Cross Joint Spacing 1")]
        [DisplayName("Distribution")]
        public UnivariateDistributionType CrossJoint1DistributionType
        {
            // Same pattern as the bedding spacing group, applied to CrossJoint1_DM and resampled
            // with ResampleLength1.
            get { return _CrossJointedModel.CrossJoint1_DM.Distribution.Type; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(HasErrorsInExistingParameters("CrossJoint1DistributionType")) return;
                
                if(_CrossJointedModel.CrossJoint1_DM.Distribution.Type != value)
                {
                    // After the type change the parameters are checked again; a failing set skips
                    // ResampleLength1 and UpdateGeometry but still rebuilds the grid items.
                    _CrossJointedModel.CrossJoint1_DM.ChangeDistributionType(value);
                    if(IsLinearMeasurementDistributionParametersOK(_CrossJointedModel.CrossJoint1_DM.Distribution))
                    {
                        _CrossJointedModel.ResampleLength1();
                        UpdateGeometry();
                    }
                    UpdateCrossJoint1PropertyItems();
                    RaisePropertyChanged("CrossJoint1DistributionType", value);
                }
            }
        }

        [Category("Cross Joint Spacing 1")]
        [DisplayName("Mean")]
        public double CrossJoint1Mean
        {
            get { return _CrossJointedModel.CrossJoint1_DM.Distribution.Mean; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(HasErrorsInExistingParameters("CrossJoint1Mean")) return;

                if(_CrossJointedModel.CrossJoint1_DM.Distribution.Mean != value)
                {
                    _CrossJointedModel.CrossJoint1_DM.Distribution.UpdateMean(value);
                    if(value > 0)
                    {
                        // CrossJoint1Min still returns the old relative minimum here, which is
                        // combined with the new mean when the mean is positive.
                        double min = UnivariateParameters.GetRelMinTruncated(CrossJoint1Min, value);
                        _CrossJointedModel.CrossJoint1_DM.Distribution.UpdateRelativeMin(min);
                        RaisePropertyChanged("CrossJoint1Min", min);
                    }
                    if(IsLinearMeasurementDistributionParametersOK(_CrossJointedModel.CrossJoint1_DM.Distribution))
                    {
                        _CrossJointedModel.ResampleLength1();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("CrossJoint1Mean", value);
                }
            }
        }

        [Category("Cross Joint Spacing 1")]
        [DisplayName("Std. Dev.")]
        public double CrossJoint1StdDev
        {
            get { return _CrossJointedModel.CrossJoint1_DM.Distribution.StdDev; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(HasErrorsInExistingParameters("CrossJoint1StdDev")) return;

                if(_CrossJointedModel.CrossJoint1_DM.Distribution.StdDev != value)
                {
                    _CrossJointedModel.CrossJoint1_DM.Distribution.UpdateStdDev(value);
                    if(value > 0)
                    {
                        // Three times the new standard deviation sets both bounds; for example a
                        // StdDev of 0.5 passes 1.5 to both truncation helpers.
                        double min = UnivariateParameters.GetRelMinTruncated(3 * value, CrossJoint1Mean);
                        _CrossJointedModel.CrossJoint1_DM.Distribution.UpdateRelativeMin(min);
                        RaisePropertyChanged("CrossJoint1Min", min);

                        double max = UnivariateParameters.GetRelMaxTruncated(3 * value);
                        _CrossJointedModel.CrossJoint1_DM.Distribution.UpdateRelativeMax(max);
                        RaisePropertyChanged("CrossJoint1Max", max);
                    }
                    if(IsLinearMeasurementDistributionParametersOK(_CrossJointedModel.CrossJoint1_DM.Distribution))
                    {
                        _CrossJointedModel.ResampleLength1();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("CrossJoint1StdDev", value);
                }
            }
        }

        [Category("Cross Joint Spacing 1")]
        [DisplayName("Rel. Min")]
        public double CrossJoint1Min
        {
            get { return _CrossJointedModel.CrossJoint1_DM.Distribution.RelMin; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(HasErrorsInExistingParameters("CrossJoint1Min")) return;

                if(_CrossJointedModel.CrossJoint1_DM.Distribution.RelMin != value)
                {
                    _CrossJointedModel.CrossJoint1_DM.Distribution.UpdateRelativeMin(value);
                    if(IsLinearMeasurementDistributionParametersOK(_CrossJointedModel.CrossJoint1_DM.Distribution))
                    {
                        _CrossJointedModel.ResampleLength1();
                        UpdateGeometry();
                    }
                    // Both bound names are notified so the paired bound is validated again through
                    // the indexer.
                    RaisePropertyChanged("CrossJoint1Min", value);
                    RaisePropertyChanged("CrossJoint1Max", value);
                }
            }
        }

        [Category("Cross Joint Spacing 1")]
        [DisplayName("Rel. Max")]
        public double CrossJoint1Max
        {
            get { return _CrossJointedModel.CrossJoint1_DM.Distribution.RelMax; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(HasErrorsInExistingParameters("CrossJoint1Max")) return;

                if(_CrossJointedModel.CrossJoint1_DM.Distribution.RelMax != value)
                {
                    _CrossJointedModel.CrossJoint1_DM.Distribution.UpdateRelativeMax(value);
                    if(IsLinearMeasurementDistributionParametersOK(_CrossJointedModel.CrossJoint1_DM.Distribution))
                    {
                        _CrossJointedModel.ResampleLength1();
                        UpdateGeometry();
                    }
                    // Mirror of CrossJoint1Min, with max notified first.
                    RaisePropertyChanged("CrossJoint1Max", value);
                    RaisePropertyChanged("CrossJoint1Min", value);
                }
            }
        }
        #endregion Cross Joint 1 Spacing Properties

        #region Cross Joint 2 Spacing Properties
        [Category("Cross Joint Spacing 2")]
        [DisplayName("Distribution")]
        public UnivariateDistributionType CrossJoint2DistributionType
        {
            // Same pattern as the bedding spacing group, applied to CrossJoint2_DM and resampled
            // with ResampleLength2.
            get { return _CrossJointedModel.CrossJoint2_DM.Distribution.Type; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(HasErrorsInExistingParameters("CrossJoint2DistributionType")) return;
                
                if(_CrossJointedModel.CrossJoint2_DM.Distribution.Type != value)
                {
                    _CrossJointedModel.CrossJoint2_DM.ChangeDistributionType(value);
                    if(IsLinearMeasurementDistributionParametersOK(_CrossJointedModel.CrossJoint2_DM.Distribution))
                    {
                        _CrossJointedModel.ResampleLength2();
                        UpdateGeometry();
                    }
                    // Rebuilds this group's grid items even if the new parameters failed the
                    // check.
                    UpdateCrossJoint2PropertyItems();
                    RaisePropertyChanged("CrossJoint2DistributionType", value);
                }
            }
        }

        [Category("Cross Joint Spacing 2")]
        [DisplayName("Mean")]
        public double CrossJoint2Mean
        {
            get { return _CrossJointedModel.CrossJoint2_DM.Distribution.Mean; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(HasErrorsInExistingParameters("CrossJoint2Mean")) return;

                if(_CrossJointedModel.CrossJoint2_DM.Distribution.Mean != value)
                {
                    _CrossJointedModel.CrossJoint2_DM.Distribution.UpdateMean(value);
                    if(value > 0)
                    {
                        // Only a positive mean triggers the minimum adjustment; CrossJoint2Min
                        // still returns the old relative minimum at this point.
                        double min = UnivariateParameters.GetRelMinTruncated(CrossJoint2Min, value);
                        _CrossJointedModel.CrossJoint2_DM.Distribution.UpdateRelativeMin(min);
                        RaisePropertyChanged("CrossJoint2Min", min);
                    }
                    if(IsLinearMeasurementDistributionParametersOK(_CrossJointedModel.CrossJoint2_DM.Distribution))
                    {
                        _CrossJointedModel.ResampleLength2();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("CrossJoint2Mean", value);
                }
            }
        }

        [Category("Cross Joint Spacing 2")]
        [DisplayName("Std. Dev.")]
        public double CrossJoint2StdDev
        {
            get { return _CrossJointedModel.CrossJoint2_DM.Distribution.StdDev; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(HasErrorsInExistingParameters("CrossJoint2StdDev")) return;

                if(_CrossJointedModel.CrossJoint2_DM.Distribution.StdDev != value)
                {
                    _CrossJointedModel.CrossJoint2_DM.Distribution.UpdateStdDev(value);
                    if(value > 0)
                    {
                        // Both bounds are derived from three times the new standard deviation,
                        // then the full set is checked before resampling.
                        double min = UnivariateParameters.GetRelMinTruncated(3 * value, CrossJoint2Mean);
                        _CrossJointedModel.CrossJoint2_DM.Distribution.UpdateRelativeMin(min);
                        RaisePropertyChanged("CrossJoint2Min", min);

                        double max = UnivariateParameters.GetRelMaxTruncated(3 * value);
                        _CrossJointedModel.CrossJoint2_DM.Distribution.UpdateRelativeMax(max);
                        RaisePropertyChanged("CrossJoint2Max", max);
                    }
                    if(IsLinearMeasurementDistributionParametersOK(_CrossJointedModel.CrossJoint2_DM.Distribution))
                    {
                        _CrossJointedModel.ResampleLength2();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("CrossJoint2StdDev", value);
                }
            }
        }

        [Category("Cross Joint Spacing 2")]
        [DisplayName("Rel. Min")]
        public double CrossJoint2Min
        {
            get { return _CrossJointedModel.CrossJoint2_DM.Distribution.RelMin; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(HasErrorsInExistingParameters("CrossJoint2Min")) return;

                if(_CrossJointedModel.CrossJoint2_DM.Distribution.RelMin != value)
                {
                    _CrossJointedModel.CrossJoint2_DM.Distribution.UpdateRelativeMin(value);
                    if(IsLinearMeasurementDistributionParametersOK(_CrossJointedModel.CrossJoint2_DM.Distribution))
                    {
                        _CrossJointedModel.ResampleLength2();
                        UpdateGeometry();
                    }
                    // Both bound names are notified because the indexer checks min and max
                    // together.
                    RaisePropertyChanged("CrossJoint2Min", value);
                    RaisePropertyChanged("CrossJoint2Max", value);
                }
            }
        }

        [Category("Cross Joint Spacing 2")]
        [DisplayName("Rel. Max")]
        public double CrossJoint2Max
        {
            get { return _CrossJointedModel.CrossJoint2_DM.Distribution.RelMax; }
            set
            {
                if(ParentVM.WorkInProgress()) return;
                if(HasErrorsInExistingParameters("CrossJoint2Max")) return;

                if(_CrossJointedModel.CrossJoint2_DM.Distribution.RelMax != value)
                {
                    _CrossJointedModel.CrossJoint2_DM.Distribution.UpdateRelativeMax(value);
                    if(IsLinearMeasurementDistributionParametersOK(_CrossJointedModel.CrossJoint2_DM.Distribution))
                    {
                        _CrossJointedModel.ResampleLength2();
                        UpdateGeometry();
                    }
                    // Mirror of CrossJoint2Min, with max notified first.
                    RaisePropertyChanged("CrossJoint2Max", value);
                    RaisePropertyChanged("CrossJoint2Min", value);
                }
            }
        }
        #endregion Cross Joint 2 Spacing Properties

        public override void UpdateDFNProperty()
        {
            // The base update runs first, then the three joint sets are pushed again from the
            // stored library entries.
            base.UpdateDFNProperty();

            // Colours are converted from the stored entries, so library changes to a set's colour
            // reach the model here even when the selected set is unchanged.
            Color beddingColour = ColourManagement.ConvertColour(_BeddingJointProperty.Colour);
            Color crossjoint1Colour = ColourManagement.ConvertColour(_CrossJoint1Property.Colour);
            Color crossjoint2Colour = ColourManagement.ConvertColour(_CrossJoint2Property.Colour);
            _CrossJointedModel.SetBeddingProperty(_BeddingJointProperty.ID, beddingColour);
            _CrossJointedModel.SetCrossJ1Property(_CrossJoint1Property.ID, crossjoint1Colour);
            _CrossJointedModel.SetCrossJ2Property(_CrossJoint2Property.ID, crossjoint2Colour);
            // One UpdateProperties call covers all three set calls above it.
            _CrossJointedModel.UpdateProperties();

            // Notified under "DFNProperty" with the Name of the base's _dfnProperty.
            RaisePropertyChanged("DFNProperty", _dfnProperty.Name);
        }

        public override string this[string property]
        {
            get
            {
                // The returned text is the concatenation of all three group checks; an empty
                // string means no group reported an error.
                string error = "";
                string displayName = "";
                // "Error" is the whole-object query, so no display name is looked up for it; any
                // other name is resolved by reflection on this class.
                if (property != "Error")
                {
                    // For an unknown name GetProperty returns null and the ?. chain yields null,
                    // leaving displayName empty; for example "BeddingMean" resolves to "Mean".
                    DisplayNameAttribute attribute = typeof(CrossJointedDFNViewModel).GetProperty(property)?
                        .GetCustomAttributes(typeof(DisplayNameAttribute), true)?.FirstOrDefault() as DisplayNameAttribute;
                    displayName = attribute != null ? attribute.DisplayName : string.Empty;
                }
                // Every call checks all three groups with their current mean, standard deviation
                // and bounds, passing the queried property and a group prefix along with each set.
                error = GetLinearMeasurementDistributionErrorMsg(property, displayName, "Bedding", new UnivariateParameters(BeddingMean, BeddingStdDev, BeddingMin, BeddingMax));
                error += GetLinearMeasurementDistributionErrorMsg(property, displayName, "CrossJoint1", new UnivariateParameters(CrossJoint1Mean, CrossJoint1StdDev, CrossJoint1Min, CrossJoint1Max));
                error += GetLinearMeasurementDistributionErrorMsg(property, displayName, "CrossJoint2", new UnivariateParameters(CrossJoint2Mean, CrossJoint2StdDev, CrossJoint2Min, CrossJoint2Max));
                // A non-empty result for a named property records that name in PropertyInError; an
                // empty result leaves PropertyInError unchanged.
                if (!string.IsNullOrEmpty(error) && property != "Error")
                    PropertyInError = property;

                return error;
            }
        }

        #region private methods
        /// <summary>
        /// Passes this group's own list, its current type and the five property names of the group
        /// to UpdateStochasticPropertyGridItems.
        /// </summary>
        private void UpdateBeddingPropertyItems()
        {
            UpdateStochasticPropertyGridItems(_BeddingItems, BeddingDistributionType, "BeddingDistributionType",
                                                            "BeddingMean", "BeddingStdDev", "BeddingMin", "BeddingMax");
        }

        /// <summary>
        /// Same as UpdateBeddingPropertyItems, for the first cross-joint group and its list.
        /// </summary>
        private void UpdateCrossJoint1PropertyItems()
        {
            UpdateStochasticPropertyGridItems(_CrossJoint1Items, CrossJoint1DistributionType, "CrossJoint1DistributionType",
                                                                "CrossJoint1Mean", "CrossJoint1StdDev", "CrossJoint1Min", "CrossJoint1Max");
        }

        /// <summary>
        /// Same as UpdateBeddingPropertyItems, for the second cross-joint group and its list.
        /// </summary>
        private void UpdateCrossJoint2PropertyItems()
        {
            UpdateStochasticPropertyGridItems(_CrossJoint2Items, CrossJoint2DistributionType, "CrossJoint2DistributionType",
                                                                "CrossJoint2Mean", "CrossJoint2StdDev", "CrossJoint2Min", "CrossJoint2Max");
        }

        private void InitializePropertyGrid()
        {
            // First throws InvalidOperationException if the inherited list holds no item with a
            // JointProperty; the first such item is removed here.
            PropertyGridItem joint = _PropertyGridItems.First(p => p.JointProperty != null);
            _PropertyGridItems.Remove(joint);

            // These items are appended after whatever the base left in the list, in this sequence,
            // with the three joint sets in place of the removed entry.
            _PropertyGridItems.Add(new PropertyGridItem { PropertyName = "StochasticType" });
            _PropertyGridItems.Add(new PropertyGridItem { JointProperty = "BeddingProperty" });
            _PropertyGridItems.Add(new PropertyGridItem { JointProperty = "CrossJoint1Property" });
            _PropertyGridItems.Add(new PropertyGridItem { JointProperty = "CrossJoint2Property" });
            _PropertyGridItems.Add(new PropertyGridItem { PropertyName = "Dip" });
            _PropertyGridItems.Add(new PropertyGridItem { PropertyName = "DipDirection" });
            _PropertyGridItems.Add(new PropertyGridItem { PropertyName = "RotationAboutNormal" });

            // The three spacing groups are filled last, each through its own list and current
            // distribution type.
            UpdateBeddingPropertyItems();
            UpdateCrossJoint1PropertyItems();
            UpdateCrossJoint2PropertyItems();
        }
        #endregion
    }
}
