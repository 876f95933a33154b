/*
 * Abstract base for computed results. It holds a status, the list of per-path results and the
 * geometry factory, and supplies the standard dispose pattern with a no-op hook that subclasses
 * can override.
 */
using std;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RF3Engine
{
    public abstract partial class ComputeResultsWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> : IDisposable
    {
        public eResultStatus resultsStatus;

        /// <summary>
        /// No constructor here creates this list, so it stays null until it is assigned.
        /// </summary>
        public List<PathResultWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>> results;
        protected readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory;

        public ComputeResultsWrapper(GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> _geomFactory)
        {
            // Every constructor starts the status at Success.
            resultsStatus = eResultStatus.Success;
            geomFactory = _geomFactory;
        }

        unsafe public ComputeResultsWrapper(RF3Simulation.ComputeResult* nativeResult, GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> _geomFactory)
        {
            resultsStatus = eResultStatus.Success;
            geomFactory = _geomFactory;
        }

        public ComputeResultsWrapper(string fileName, GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> _geomFactory)
        {
            resultsStatus = eResultStatus.Success;
            geomFactory = _geomFactory;
        }

        /// <summary>
        /// The default writes nothing; overrides decide what the file holds.
        /// </summary>
        public virtual void Serialize(string fileName)
        {
        }

        /// <summary>
        /// Empty hook. Dispose() calls it with true, so any cleanup in a subclass belongs in an
        /// override of this method.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
        }
        
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
