/*
 * Wraps a tunnel geometry model as a sequence view model whose children are view models for the
 * model's profile and path sub-models. The constructor stores the model before calling Initialize,
 * which builds those children in the model's order. The extrude and sweep operations forward their
 * arguments to the model and then raise a change notification named after the operation, so
 * listeners can rebuild their views. The display strings for the profile name, its dimensions, the
 * path type and the path length are recomputed from the child view models on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LORRAVIA;

using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Windows;
using System.Collections;
using Microsoft.Win32;

using W = CADModelSpace;


using Tooler.Utils;

using Path = System.IO.Path;

namespace TunnelDesigner
{
    internal class TunnelGeometryViewModel : SequenceViewModel
    {
        #region Constructors
        public TunnelGeometryViewModel(TunnelGeometryModel t, object parentVM)
        : base(t, parentVM)
        {
            _TunnelGeometryModel = t;
            Initialize();
        }
        #endregion

        #region Properties
        public ProfileGeometryViewModel Profile
        {
            get
            {
                // First throws if there is no profile child, so Initialize must have found a
                // ProfileGeometryModel among the model's sequences.
                return Sequences.First(
                    delegate (SequenceViewModel s)
                    {
                        return s is ProfileGeometryViewModel;
                    }) as ProfileGeometryViewModel;
            }
        }
        public PathGeometryViewModel Path
        {
            get
            {
                // As with Profile, First throws if Initialize created no path child.
                return Sequences.First(
                    delegate (SequenceViewModel s)
                    {
                        return s is PathGeometryViewModel;
                    }) as PathGeometryViewModel;
            }
        }

        public bool IsTunnelDefined
        {
            get
            {
                return _TunnelGeometryModel.IsDefined;
            }
        }
        public HintModel ErrorHints
        {
            get
            {
                return _TunnelGeometryModel.ErrorHints;
            }
        }

        public void ExtrudedProfile(Vector3D dir, double offset, double depth, Vector3D up)
        {
            _TunnelGeometryModel.ExtrudeProfile(dir, offset, depth, up);

            // The operation name is passed as the property name, so a listener can tell which
            // geometry operation changed the tunnel.
            RaisePropertyChanged("ExtrudedProfile", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
        }
        public void SweepProfileDataPath(ICurve path, IList<Point3D> origPts, Vector3D up, PathSmoothingType stype, double tol, string pathfilename, PathDataType datatype)
        {
            _TunnelGeometryModel.SweepProfileDataPath(path, origPts, up, stype, tol, pathfilename, datatype);

            RaisePropertyChanged("SweepProfileDataPath", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
        }
        public void SweepProfileDrawPath(Plane pln, PlaneOrientation ori, ICurve path, IList<Point3D> origPts, Vector3D up, PathSmoothingType stype, double tol)
        {
            _TunnelGeometryModel.SweepProfileDrawPath(pln, ori, path, origPts, up, stype, tol);

            RaisePropertyChanged("SweepProfileDrawPath", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
        }
        #endregion

        #region Methods
        /// <summary>
        /// The model's error message is discarded, and callers get only the success flag.
        /// </summary>
        public override bool ReApply(object args)
        {
            string errorMessage;
            return _TunnelGeometryModel.ReApply(args, out errorMessage);
        }
        public override void Clear()
        {
            _TunnelGeometryModel.Clear();
        }
        #endregion

        #region Properties
        public string ProfileName
        {
            get
            {
                return Profile.ProfileName;
            }
        }
        public string ProfileDimensions
        {
            get
            {
                // When the profile has any dimensions, both "X" and "Y" are read. For example, X =
                // 5.456 and Y = 6.1 give "5.46 by 6.1". decimal.Round rounds midpoints to even, so
                // 2.345 becomes 2.34.
                if (Profile.Dimensions.Any())
                {
                    string str = "";
                    decimal x = Convert.ToDecimal(Profile.Dimensions["X"]);
                    decimal y = Convert.ToDecimal(Profile.Dimensions["Y"]);
                    str += decimal.Round(x, 2).ToString() + " by ";
                    str += decimal.Round(y, 2).ToString();
                    return str;
                }
                // A profile with no dimensions shows as an empty string rather than "0 by 0".
                return "";
            }
        }

        public string PathDescription
        {
            get
            {
                return Path.PathType.GetDescription();
            }
        }
        public string PathLength
        {
            get
            {
                // Only the "Length" entry is read, rounded to two places, so 12.3456 becomes
                // "12.35".
                if (Path.Dimensions.Any())
                {
                    string str = "";
                    decimal x = Convert.ToDecimal(Path.Dimensions["Length"]);
                    str += decimal.Round(x, 2).ToString();
                    return str;
                }
                return "";
            }
        }
        public string Advice
        {
            get
            {
                return "Please define a tunnel profile and path.";
            }
        }
        #endregion

        #region Protected Methods
        void Initialize()
        {
            // Sequences that are neither profile nor path models are skipped by the continue, so
            // AddSequence never receives a null.
            foreach (SequenceModel s in _TunnelGeometryModel.Sequences)
            {
                SequenceViewModel svm = null;
                if (s is ProfileGeometryModel)
                {
                    svm = new ProfileGeometryViewModel(s as ProfileGeometryModel, this);
                }
                else if (s is PathGeometryModel)
                {
                    svm = new PathGeometryViewModel(s as PathGeometryModel, this);
                }
                else continue;

                AddSequence(svm);
            }
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// This is the same instance that was passed to the base constructor, and all geometry
        /// calls go through it.
        /// </summary>
        TunnelGeometryModel _TunnelGeometryModel;
        #endregion
    }
}
