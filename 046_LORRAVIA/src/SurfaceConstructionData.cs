/*
 * Holds the input for building a surface: a point list, an interpolation method that defaults to
 * TIN triangulation, a resolution type and an extrapolation flag. Each property setter raises
 * PropertyChanged only when it stores a different value, so bound views refresh only on real
 * changes. FromSerialObject and ToSerialObject share one sequence: resolution type, interpolation
 * method, extrapolation flag, point count, then X, Y and Z for each point.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LORRAVIA;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    public class SurfaceConstructionData : INotifyPropertyChanged
    {
        private ObservableCollection<Point3D> _surfacePoints;
        private bool _allowExtrapolateSurface;
        private SurfaceInterpolationMethod _interpolationMethod = SurfaceInterpolationMethod.TINTriangulation;
        private SurfaceResolutionType _resolutionType;

        public ObservableCollection<Point3D> SurfacePoints
        {
            get => _surfacePoints;
            set
            {
                // The test compares references, so assigning the same collection raises nothing.
                // Items added to the collection raise its own CollectionChanged, not this
                // PropertyChanged.
                if (_surfacePoints != value)
                {
                    _surfacePoints = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool AllowExtrapolateSurface
        {
            get => _allowExtrapolateSurface;
            set
            {
                if (_allowExtrapolateSurface != value)
                {
                    _allowExtrapolateSurface = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public SurfaceInterpolationMethod InterpolationMethod
        {
            get => _interpolationMethod;
            set
            {
                if (_interpolationMethod != value)
                {
                    _interpolationMethod = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public SurfaceResolutionType ResolutionType
        {
            get => _resolutionType;
            set
            {
                if (_resolutionType != value)
                {
                    _resolutionType = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, so setters pass no argument.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigns the backing fields directly, so loading raises no PropertyChanged events.
        /// </summary>
        public void FromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
           _resolutionType = shObject.ReadEnum<SurfaceResolutionType>();
            _interpolationMethod = shObject.ReadEnum<SurfaceInterpolationMethod>();
            _allowExtrapolateSurface = shObject.ReadBoolean();
            // The count read here sets how many doubles follow. For example, a count of 2 consumes
            // six doubles, and a count of 0 leaves an empty collection rather than null.
            var surfacePointCount = shObject.ReadInt32();
            // Always replaces the collection with a new instance, so handlers attached to the old
            // collection are not carried over.
            _surfacePoints = new ObservableCollection<Point3D>();
            for (var i = 0; i < surfacePointCount; i++)
            {
                double x = shObject.ReadDouble();
                double y = shObject.ReadDouble();
                double z = shObject.ReadDouble();
                _surfacePoints.Add(new Point3D(x, y, z));
            }
        }
        public SerialHierarchicalObjectElement ToSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.WriteEnum<SurfaceResolutionType>(_resolutionType);
            shObject.WriteEnum<SurfaceInterpolationMethod>(_interpolationMethod);
            shObject.Write(_allowExtrapolateSurface);
            // Writes the count first so the reader knows how many coordinate triples follow. A
            // null point list is written as zero points.
            shObject.Write(_surfacePoints?.Count ?? 0);
            foreach (var point in _surfacePoints ?? Enumerable.Empty<Point3D>())
            {
                shObject.Write(point.X);
                shObject.Write(point.Y);
                shObject.Write(point.Z);
            }
            return shObject;
        }
    }
}
