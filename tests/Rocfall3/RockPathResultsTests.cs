using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Geometry;
using LORRAVIA;
using RF3Engine;
using Rocfall3;
using Xunit;
using static Rocfall3.Results;

namespace Tests.Rocfall3
{
    /// <summary>
    /// 023's results of one rock path: the lumped-mass results file read back (043's reader, as
    /// Results.ResultsLoad does), the path points InterpolatedRockPath builds from it, and the result
    /// types computed over them (velocity, energies, states). Bounce Height reads the slope surface
    /// of the open project (Workspace.This.ActiveProject as Rocfall3Project), a WPF type, so it is
    /// not run here.
    /// </summary>
    public class RockPathResultsTests : IDisposable
    {
        private const double Mass = 2000;
        private const double Inertia = 500;

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "tmodels-rocfall-" + Guid.NewGuid().ToString("N"));

        public RockPathResultsTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private static void WriteVector(BinaryWriter w, double x, double y, double z)
        {
            w.Write(x);
            w.Write(y);
            w.Write(z);
        }

        private static void WriteQuaternion(BinaryWriter w, double x, double y, double z, double ww)
        {
            w.Write(x);
            w.Write(y);
            w.Write(z);
            w.Write(ww);
        }

        private static void WritePoint(BinaryWriter w, double time, double[] x, double[] v, double[] omega, PathTracingStateWrapper state)
        {
            w.Write(time);
            WriteVector(w, x[0], x[1], x[2]);
            WriteVector(w, v[0], v[1], v[2]);
            WriteVector(w, omega[0], omega[1], omega[2]);
            WriteQuaternion(w, 0, 0, 0.6, 0.8);
            w.Write((int)state);
        }

        /// <summary>
        /// A lumped-mass results file with one rock: thrown from (0,0,10) at 5 m/s spinning at
        /// 2 rad/s, flying, hitting the slope, sliding and stopping.
        /// </summary>
        private string WriteLumpedMassResults()
        {
            string file = Path.Combine(_folder, "slope.r3Dcompute");
            using (var w = new BinaryWriter(File.Create(file)))
            {
                w.Write("LumpedMass");
                w.Write((int)eResultStatus.Success);
                w.Write(1);

                w.Write(7);          // rock id
                w.Write(Mass);
                w.Write(2700.0);     // density
                w.Write(Inertia);
                w.Write(9.81);       // gravity
                WriteVector(w, 0, 0, 10);
                WriteVector(w, 3, 0, 4);
                WriteVector(w, 0, 0, 2);
                WriteQuaternion(w, 0, 0, 0, 1);

                w.Write("seeder-1");
                w.Write((int)PathEndReasonWrapper.stopped);
                w.Write(4);
                WritePoint(w, 0, new double[] { 0, 0, 10 }, new double[] { 3, 0, 4 }, new double[] { 0, 0, 2 }, PathTracingStateWrapper.AIR);
                WritePoint(w, 1, new double[] { 3, 0, 9 }, new double[] { 0, 0, -6 }, new double[] { 0, 0, 1 }, PathTracingStateWrapper.IMPACT);
                WritePoint(w, 2, new double[] { 5, 0, 5 }, new double[] { 2, 0, 0 }, new double[] { 0, 0, 0 }, PathTracingStateWrapper.CONTACT);
                WritePoint(w, 3, new double[] { 6, 0, 5 }, new double[] { 0, 0, 0 }, new double[] { 0, 0, 0 }, PathTracingStateWrapper.END);
                w.Write(0);          // no barrier impacts
            }
            return file;
        }

        private InterpolatedRockPath ReadPath(LORRAVIA.Units.UnitSystem unitSystem)
        {
            var results = new LMComputeResultsWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>(
                WriteLumpedMassResults(), RF3EngineGeometryFactory, RESULTS_BINARY_SERIALIZATION_VERSION);
            var units = new LORRAVIA.Units { Unit_System = unitSystem };
            return new InterpolatedRockPath(results.results.Single(), units);
        }

        [Fact]
        public void LumpedMassPath_ReadBack_GivesVelocitiesEnergiesAndStates()
        {
            InterpolatedRockPath path = ReadPath(LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_KPA);

            Assert.Equal(7, path.PathResult.rock_id);
            Assert.Equal("seeder-1", path.PathResult.seeder_id);
            Assert.Equal(eUserFreindlyEndReason.Stopped, path.GetType(ResultType.EndReason)[0]);

            // The lumped-mass start point comes first, then one point per event; the flight
            // point is moved 1 ms past its event.
            Assert.Equal(new[] { 0.0, 0.001, 1, 2, 3 }, path.PathPoints.Select(p => p.time).ToArray());
            Assert.Equal(new Point3D(0, 0, 10), path.PathPoints[0].position);
            Assert.Equal(new[] { 1, 2, 3, 4 }, Enumerable.Range(0, 4).Select(path.GetInterpolatedIndexFromResultIndex).ToArray());
            Assert.Equal(new[]
            {
                ePathTracingStateUserFriendly.PROJECTILE, ePathTracingStateUserFriendly.PROJECTILE,
                ePathTracingStateUserFriendly.SLOPE_IMPACT, ePathTracingStateUserFriendly.SLIDING,
                ePathTracingStateUserFriendly.END_SUCCESSFUL,
            }, path.GetType(ResultType.PathState).ToArray());

            Assert.Equal(new[] { 5.0, 5, 6, 2, 0 }, path.GetType(ResultType.TranslationalVelocity).ToArray());
            Assert.Equal(3, path.GetType(ResultType.TravelTimeOfPath)[0]);

            // kJ for a kPa project: ½ m v² / 1000 and ½ I ω² / 1000.
            double[] translational = path.GetType(ResultType.TranslationalKineticEnergy).ToArray();
            double[] rotational = path.GetType(ResultType.RotationalKineticEnergy).ToArray();
            double[] total = path.GetType(ResultType.TotalKineticEnergy).ToArray();
            Assert.Equal(new[] { 25.0, 25, 36, 4, 0 }, translational);
            Assert.Equal(new[] { 1.0, 1, 0.25, 0, 0 }, rotational);
            Assert.Equal(new[] { 26.0, 26, 36.25, 4, 0 }, total);

            // Runout from the first point, and the largest value of each type along the path.
            Assert.Equal(6, path.GetType(ResultType.RunoutXYOfPath)[0], 9);
            Assert.Equal(5, path.GetType(ResultType.RunoutZOfPath)[0], 9);
            path.ComputeMinMaxValues(new List<IResultType<double>> { ResultType.TotalKineticEnergy });
            Assert.Equal(36.25, path.minmaxValue(ResultType.TotalKineticEnergy, true));
            Assert.Equal(0, path.minmaxValue(ResultType.TotalKineticEnergy, false));
        }

        [Fact]
        public void KineticEnergy_IsScaledByTheProjectsUnitSystem()
        {
            InterpolatedRockPath psf = ReadPath(LORRAVIA.Units.UnitSystem.LORRAVIA_IMPERIAL_PSF);
            InterpolatedRockPath tonnes = ReadPath(LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_TONNES);

            // Imperial psf: divided by g in ft/s²; other systems than kPa, MPa and psf: as computed.
            Assert.Equal(25000 / 32.174105, psf.GetType(ResultType.TranslationalKineticEnergy)[0], 9);
            Assert.Equal(1000 / 32.174105, psf.GetType(ResultType.RotationalKineticEnergy)[0], 9);
            Assert.Equal(25000, tonnes.GetType(ResultType.TranslationalKineticEnergy)[0], 9);
            Assert.Equal(26000, tonnes.GetType(ResultType.TotalKineticEnergy)[0], 9);
        }

        [Fact]
        public void ResultsFileOfTheOtherAnalysisType_IsRefused()
        {
            // Rigid-body results read as lumped mass (the analysis type was changed after the
            // compute): the reader refuses the file rather than misreading it.
            string file = Path.Combine(_folder, "rigid.r3Dcompute");
            using (var w = new BinaryWriter(File.Create(file)))
            {
                w.Write("RigidBody");
                w.Write((int)eResultStatus.Success);
                w.Write(0);
            }

            var error = Assert.Throws<InvalidDataException>(() =>
                new LMComputeResultsWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>(file, RF3EngineGeometryFactory, RESULTS_BINARY_SERIALIZATION_VERSION));
            Assert.Contains("RigidBody", error.Message);
        }
    }
}
