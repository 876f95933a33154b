using System.Collections.Generic;
using System.Linq;
using System.Windows;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;

namespace Examine3
{
	/// <summary>
	/// Node representing field points sampled along a polyline.
	/// </summary>
	public class PolylineFieldPointNode : FieldPointNode, ILegendContourableLinearPathNode
	{
		/// <summary>
		/// Holds the node-local vertices until ConstructFieldPoints replaces them with global ones.
		/// </summary>
		protected List<Point3D> _outline;
		public IReadOnlyList<Point3D> Outline => _outline;

		private OutlineSampleVertexMapping _vertexMapping;
		/// <summary>
		/// The mapping is filled only by the equispaced sampler, so it is hidden for the other
		/// sample types.
		/// </summary>
		public OutlineSampleVertexMapping VertexMapping
			=> SampleType != PolylineQueryNode.SampleType.EVENLY_SPACED ? null : _vertexMapping;

		public PolylineQueryNode.SampleType SampleType { get; set; }
		public int NumSamples { get; set; }

		/// <summary>
		/// Constructs a Node representing field points.
		/// </summary>
		public PolylineFieldPointNode(string uid, string name, List<Point3D> vertices, PolylineQueryNode.SampleType sampleType, int numSamples, CAD3DGraph graph, bool initializeLater, string role) : base(uid, name, new LinearPath(vertices), null, graph, initializeLater, role)
		{
			FileLabel = "PolylineFieldPointNode";
			SampleType = sampleType;
			NumSamples = numSamples;

			_outline = vertices;
		}

		//Transform from the local coordinates of the node (node CS) to global
		private Point3D cw(Point3D p) => p + (this.GeomGraph?.GlobalOffset ?? new Vector3D(0, 0, 0));

		/// <summary>
		/// This function takes into account the offset for the CAD3DGraph when denoting field point locations.
		/// </summary>
		public override void ConstructFieldPoints()
		{
			// The global offset is added to each vertex here, so the outline is in global
			// coordinates from this point on.
			_outline = new List<Point3D>(CleanEntity.Vertices.Select(p => cw(p)));  //create a clone from node to global
			GenerateSampleLocations();
		}

		private void GenerateSampleLocations()
		{
			List<Point3D> newFieldPoints = new List<Point3D>();

			switch (SampleType)
			{
				case PolylineQueryNode.SampleType.EVENLY_SPACED:
					GenerateEvenlySpacedSampleLocations(newFieldPoints);
					break;
				case PolylineQueryNode.SampleType.VERTICES:
					GenerateSampleLocationsAtVertices(newFieldPoints);
					break;
				case PolylineQueryNode.SampleType.EVENLY_SPACED_PER_SEGMENT:
					GenerateEvenlySpacedSampleLocationsPerSegment(newFieldPoints);
					break;
				default:
					break;
			}

			// Field points are assigned on the UI dispatcher thread, and this call blocks until
			// that assignment has run.
			Application.Current.Dispatcher.Invoke( () => CleanFieldPoints = newFieldPoints );
		}

		private void GenerateSampleLocationsAtVertices(List<Point3D> fieldPointsList)
		{
			fieldPointsList.AddRange(_outline);
		}

		private void GenerateEvenlySpacedSampleLocations(List<Point3D> fieldPointsList)
		{
			List<Point3D> sampleLocations = _outline.SamplePath(NumSamples, out _vertexMapping);
			fieldPointsList.AddRange(sampleLocations);
		}

		private void GenerateEvenlySpacedSampleLocationsPerSegment(List<Point3D> fieldPointsList)
		{

			// A polyline with n vertices has n - 1 segments; with a single vertex the loop is
			// skipped but the last point is still added.
			int numSegments = Outline.Count - 1;
			LinearPath path = new LinearPath(_outline);

			// With zero samples nothing is added at all, not even the vertices.
			if (NumSamples > 0)
			{
				// loop thru each path segment
				for (int i = 0; i < numSegments; i++)
				{
					Point3D startPoint = Outline[i];
					// Each segment adds only its start point, so shared vertices are never added
					// twice.
					fieldPointsList.Add(startPoint);

					Vector3D unitVector = path.GetSegmentUnitVector(i);

					// evenly divide the path segment, based on the number of internal field point samples -- also count the start and end points of the segment to account for the extra "+1"
					double incrementLength = path.GetSegmentLength(i) / (NumSamples + 1);

					for (int j = 1; j <= NumSamples; j++)
					{
						Point3D evenlySpacedFieldPoint = startPoint + j * incrementLength * unitVector;
						fieldPointsList.Add(evenlySpacedFieldPoint);
					}
				}

				// add the last point so that it is not left out
				fieldPointsList.Add(Outline.Last());
			}

			path.Dispose(); // avoid memory leaks
		}
	}
}
