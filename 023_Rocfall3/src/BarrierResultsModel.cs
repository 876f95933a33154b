/*
 * Holds one barrier's rock-impact results, writes and reads them in a fixed binary order, and
 * turns them into bar-chart bins along a polyline. BucketResults places each impact point, or each
 * height-over-barrier crossing point, into one of Options.NumberOfBins buckets along the polyline
 * and picks the value to plot for each rock. GetBarChartValues then reduces each bucket to a
 * count, a percentile or an extreme value and emits matching x and y series, and getChartLabels
 * supplies axis text for the same option. The IGraphable members mostly return fixed values, and
 * getGraphableLocalContext hands the dataType field to a new Rocfall3LocalEvaluationContext.
 */
namespace Rocfall3
{
    using System.Collections.Generic;
    using System;
    using System.Linq;
    using LORRAVIA;
    using devDept.Geometry;
    using static Rocfall3.Results;

    /// <summary>
    /// Object used to record the results of BarrierResults calculation
    /// </summary>
    public class BarrierResultsModel : IGraphable
    {
        /// <summary>
        /// Project handed to every evaluation context this model creates and carried over to
        /// copies.
        /// </summary>
        private Rocfall3Project _proj;

        /// <summary>
        /// Creates an empty model; the three result collections start empty and are filled by
        /// callers or by FromSerialObject.
        /// </summary>
        public BarrierResultsModel(Rocfall3Project proj, string name)
        {
            this._proj = proj;
            this.name = name;
        }

        /// <summary>
        /// Rebuilds a model from a stream produced by ToSerialObject; the project is set first
        /// because it is not part of the stream.
        /// </summary>
        public BarrierResultsModel(Rocfall3Project proj, SerialHierarchicalObjectElement shObject,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            this._proj = proj;
            FromSerialObject(shObject, shDoc);
        }

        /// <summary>
        /// Writes the name, then three count-prefixed sections in a fixed order. FromSerialObject
        /// reads them back in exactly this order, so adding, removing or reordering a field here
        /// without the same change there misreads every saved file. Returns the same element it was
        /// given.
        /// </summary>
        public SerialHierarchicalObjectElement ToSerialObject(SerialHierarchicalObjectElement shObject,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // ID information
            shObject.Write(name);

            // write size of each vector variable, then each object in the vector
            shObject.Write(BuckettedDataValues.Count);
            // Each bucketed point is stored as its double value followed by its int rock ID.
            foreach (Tuple<double, int> tup in BuckettedDataValues)
            {
                shObject.Write(tup.Item1);
                shObject.Write(tup.Item2);
            }

            shObject.Write(BarrierImpactResults.Count);
            foreach (BarrierResultsContainer container in BarrierImpactResults)
            {
                // Each container writes its own fields, and its reading constructor must consume
                // exactly what it writes, or the map section below is read from the wrong
                // position.
                container.ToSerialObject(shObject, shDoc);
            }

            shObject.Write(rockIDToHeightOverBarrierMap.Count);
            // Entries are written in the dictionary's enumeration order, and they are re-added in
            // that order on load.
            foreach (KeyValuePair<HeightOverBarrierPoint3D, int> kvpair in rockIDToHeightOverBarrierMap)
            {
                // write the HeightOverBarrierPoint3D (4 doubles)...
                HeightOverBarrierPoint3D hobp = kvpair.Key;
                shObject.Write(hobp.X);
                shObject.Write(hobp.Y);
                shObject.Write(hobp.Z);
                shObject.Write(hobp.HeightOver);
                // ...then the associated rock ID
                shObject.Write(kvpair.Value);
            }

            return shObject;
        }

        public void FromSerialObject(SerialHierarchicalObjectElement shObject,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Reads are appended to the existing collections, so calling this on a model that
            // already holds data adds to it rather than replacing it; the constructor calls it on
            // fresh, empty collections.
            name = shObject.ReadString();

            int dataValuesSize = shObject.ReadInt32();
            for (int i = 0; i < dataValuesSize; i++)
            {
                // C# evaluates arguments left to right, so the double is read before the int,
                // matching the write order.
                BuckettedDataValues.Add(new Tuple<double, int>(shObject.ReadDouble(), shObject.ReadInt32()));
            }

            int resultsSize = shObject.ReadInt32();
            for (int i = 0; i < resultsSize; i++)
            {
                // Each container consumes its own fields from the stream, leaving the position at
                // the next container or at the map count.
                BarrierImpactResults.Add(new BarrierResultsContainer(shObject, shDoc));
            }

            int rockIDToHOBPSize = shObject.ReadInt32();
            for (int i = 0; i < rockIDToHOBPSize; i++)
            {
                // read in the HeightOverBarrierPoint3D first...
                double x = shObject.ReadDouble();
                double y = shObject.ReadDouble();
                double z = shObject.ReadDouble();
                double heightOver = shObject.ReadDouble();
                HeightOverBarrierPoint3D hobp = new HeightOverBarrierPoint3D(x, y, z, heightOver);

                // ... then the associated rock ID. use that to build the dictionary
                int rockID = shObject.ReadInt32();
                // Dictionary.Add throws ArgumentException if a point equal to an earlier key is
                // read, so the stream must not hold two equal points.
                rockIDToHeightOverBarrierMap.Add(hobp, rockID);
            }
        }

        /// <summary>
        /// This function breaks down a list of data points into "buckets" that outline a bar chart
        /// </summary>
        public static List<List<Tuple<double, int>>> BucketResults(BarrierResultsOptions Options,
            BarrierResultsModel barrierResultsModel, List<Point3D> polyline_points, out double totalPolylineLength)
        {
            // Filled with one bucket index per data point, in the order the points are passed; -1
            // marks a point that could not be placed.
            List<int> bucketIndices = null;
            // numBuckets fixes the size of the returned outer list, so a bucket with no points
            // still appears as an empty inner list.
            int numBuckets = Options.NumberOfBins;
            
            // if using the barrier height map, must compare with the endpoints rather than the points of impact
            if (Options.SelectedOption == BarrierResultsOptions.BarrierResultType.HeightOverBarrier ||
                Options.SelectedOption == BarrierResultsOptions.BarrierResultType.NumRocksOverBarrier)
                bucketIndices =
                    Bucket3DPolyLine.GetBucketsPointBelongsTo(
                        barrierResultsModel.rockIDToHeightOverBarrierMap.Keys.ToList().Select(x =>
                            new Point3D(x.X, x.Y, x.Z)).ToList(),
                        polyline_points, numBuckets, out totalPolylineLength);
            else
                bucketIndices =
                    Bucket3DPolyLine.GetBucketsPointBelongsTo(barrierResultsModel.BarrierImpactResults.Select(x => x.Position).ToList(), polyline_points, numBuckets,
                        out totalPolylineLength);

            // One empty list per bucket is created up front so indices from bucketIndices can be
            // used directly; with NumberOfBins 5 the result has 5 inner lists.
            List<List<Tuple<double, int>>> bucketedResults = new List<List<Tuple<double, int>>>();
            for (int i = 0; i < numBuckets; i++)
            {
                bucketedResults.Add(new List<Tuple<double, int>>());
            }

            if (Options.SelectedOption == BarrierResultsOptions.BarrierResultType.HeightOverBarrier ||
                Options.SelectedOption == BarrierResultsOptions.BarrierResultType.NumRocksOverBarrier)
            {
                // The Keys list and ElementAt walk the same unmodified dictionary in the same
                // order, so index i here names the same entry whose point produced
                // bucketIndices[i].
                for (int i = 0; i < barrierResultsModel.rockIDToHeightOverBarrierMap.Count; i++)
                {
                    if (bucketIndices[i] == -1)
                        continue; // this data point was not able to be placed in any bucket
                    else
                        bucketedResults[bucketIndices[i]].Add(new Tuple<double, int>(
                            barrierResultsModel.rockIDToHeightOverBarrierMap.ElementAt(i).Key.HeightOver,
                            barrierResultsModel.rockIDToHeightOverBarrierMap.ElementAt(i).Value));
                }
            }
            else
            {
                // bucketIndices was built from BarrierImpactResults in list order, so index i
                // lines up with the i-th container.
                for (int i = 0; i < barrierResultsModel.BarrierImpactResults.Count; i++)
                {
                    if (bucketIndices[i] == -1)
                        continue; // this data point was not able to be placed in any bucket

                    // Impact height and both impact-angle options take a field directly;
                    // ImpactAngleAbs keeps the signed angle here and GetBarChartValues takes the
                    // absolute value later. Any other option reads the container's Results entry
                    // keyed by Options.SelectedResultType, which must be an IResultType<double> or
                    // the cast throws InvalidCastException.
                    if (Options.SelectedOption == BarrierResultsOptions.BarrierResultType.ImpactHeight)
                        bucketedResults[bucketIndices[i]].Add(new Tuple<double, int>(
                            barrierResultsModel.BarrierImpactResults[i].ImpactHeight,
                            barrierResultsModel.BarrierImpactResults[i].Id));
                    else if (Options.SelectedOption == BarrierResultsOptions.BarrierResultType.ImpactAngle ||
                             Options.SelectedOption == BarrierResultsOptions.BarrierResultType.ImpactAngleAbs)
                        bucketedResults[bucketIndices[i]].Add(new Tuple<double, int>(
                            barrierResultsModel.BarrierImpactResults[i].ImpactAngle,
                            barrierResultsModel.BarrierImpactResults[i].Id));
                    else
                        bucketedResults[bucketIndices[i]].Add(new Tuple<double, int>(
                            barrierResultsModel.BarrierImpactResults[i].Results[(IResultType<double>)Options.SelectedResultType],
                            barrierResultsModel.BarrierImpactResults[i].Id));
                }
            }

            return bucketedResults;
        }

        /// <summary>
        /// Computes a list of values to be used when plotting
        /// </summary>
        public static List<Tuple<double, int>> GetBarChartValues(BarrierResultsOptions Options,
            BarrierResultsModel brm, List<Point3D> polyline_points,
            out List<double> xValues, out List<double> yValues, out int numValues, out double totalPolylineLength)
        {
            // Bins the points first; totalPolylineLength comes back from the bucketing and sets
            // the x positions below.
            var bucketedImpacts = BucketResults(Options, brm, polyline_points, out totalPolylineLength);
            xValues = new List<double>(); // x values must be manually added in some cases 
                                          // (e.g. when the polyline has a concave portion such that the orthoprojected points do not progress linearly)
            yValues = new List<double>();
            List<Tuple<double, int>> bucketedDataValues = new List<Tuple<double, int>>();
            // numValues counts every placed point across all buckets; points with bucket index -1
            // never reach the buckets and are not counted.
            numValues = 0;
            for (int j = 0; j < bucketedImpacts.Count; j++)
            {
                numValues += bucketedImpacts[j].Count;
                if (Options.SelectedOption == BarrierResultsOptions.BarrierResultType.NumHits ||
                    Options.SelectedOption == BarrierResultsOptions.BarrierResultType.NumRocksOverBarrier)
                {
                    // Count options plot how many points fell in the bucket, with -1 as the rock
                    // ID because no single rock applies.
                    bucketedDataValues.Add(new Tuple<double, int>(bucketedImpacts[j].Count, -1));
                    yValues.Add(bucketedImpacts[j].Count);
                    // x is the bucket's right edge along the polyline, rounded to three decimals:
                    // with length 100 and 8 bins, bucket j = 2 gives 3 * 100 / 8 = 37.5.
                    xValues.Add(Math.Round((j + 1) * totalPolylineLength / Options.NumberOfBins, 3));
                }
                // all other options need to use max/min so that a positive and negative value is plotted for each option type
                else if (Options.SelectedOption == BarrierResultsOptions.BarrierResultType.ImpactAngle)
                {
                    if (Options.ValueDisplayOption == BarrierResultsOptions.eValueDisplayOptions.Percentile)
                    {
                        int bufIndex = -1; // not used here
                        // PercentileNumber is a percentage, so 90 becomes 0.9.
                        double percentileFrac = Options.PercentileNumber / 100.0;

                        # region Positive Percentile Case

                        // Zero angles pass both this filter and the negative one below, so a zero
                        // feeds both percentiles.
                        var valuesPos = bucketedImpacts[j].Select(x => x.Item1).Where(y => y >= 0).ToList();
                        if (valuesPos.Count == 0)
                        {
                            bucketedDataValues.Add(new Tuple<double, int>(0, bufIndex));
                            yValues.Add(0);
                        }
                        else if (valuesPos.Count == 1)
                        {
                            bucketedDataValues.Add(new Tuple<double, int>(valuesPos[0], bufIndex));
                            yValues.Add(valuesPos[0]);
                        }
                        else
                        {
                            valuesPos.Sort();
                            // Interpolates linearly between two sorted neighbours. For values 1,
                            // 2, 3, 4 and fraction 0.9, floor(3.6) = 3, clamped to between 1 and
                            // Count - 1 = 3, so rem = 0.6 and the result is 3 + 0.6 * (4 - 3) =
                            // 3.6. The clamp keeps both baseIndex - 1 and baseIndex inside the
                            // list.
                            int baseIndex = Math.Min(valuesPos.Count - 1, Math.Max(1, (int) Math.Floor(percentileFrac * valuesPos.Count)));
                            double rem = percentileFrac * valuesPos.Count - baseIndex;
                            double percentileVal = valuesPos[baseIndex - 1] + rem * (valuesPos[baseIndex] - valuesPos[
                                                                                         baseIndex - 1]);

                            bucketedDataValues.Add(new Tuple<double, int>(percentileVal, -1));
                            yValues.Add(percentileVal);
                        }

                        # endregion Positive Percentile Case

                        # region Compute Negative Percentile Case

                        var valuesNeg = bucketedImpacts[j].Select(x => x.Item1).Where(y => y <= 0).ToList();
                        if (valuesNeg.Count == 0)
                        {
                            bucketedDataValues.Add(new Tuple<double, int>(0, bufIndex));
                            yValues.Add(0);
                        }
                        else if (valuesNeg.Count == 1)
                        {
                            bucketedDataValues.Add(new Tuple<double, int>(valuesNeg[0], bufIndex));
                            yValues.Add(valuesNeg[0]);
                        }
                        else
                        {
                            // Sorting descending puts values near 0 first and the most negative
                            // angle last, so a higher percentile moves toward larger clockwise
                            // magnitude, mirroring the positive case.
                            valuesNeg = valuesNeg.OrderByDescending(c => c).ToList();

                            int baseIndex = Math.Min(valuesNeg.Count - 1, Math.Max(1, (int) Math.Floor(percentileFrac * valuesNeg.Count)));
                            double rem = percentileFrac * valuesNeg.Count - baseIndex;
                            double percentileVal = valuesNeg[baseIndex - 1] +
                                                   rem * (valuesNeg[baseIndex] - valuesNeg[baseIndex - 1]);

                            bucketedDataValues.Add(new Tuple<double, int>(percentileVal, -1));
                            yValues.Add(percentileVal);
                        }

                        # endregion Compute Negative Percentile Case

                        // Each bucket adds two y values, positive then negative, but only one x
                        // value, so for this option yValues grows twice as fast as xValues.
                        xValues.Add(Math.Round((j + 1) * totalPolylineLength / Options.NumberOfBins, 3));
                    }
                    else
                    {
                        // get the max and min impact angles and their corresponding rock ID
                        double maxImpactAngle = 0; // most positive (counterclockwise)
                        double minImpactAngle = 0; // most negative (clockwise)
                        // Both extremes start at 0, so a bucket with no positive angle reports 0
                        // with rock ID 0 as its maximum, and one with no negative angle reports 0
                        // with rock ID 0 as its minimum.
                        int posId = 0;
                        int negId = 0;
                        foreach (var ia in bucketedImpacts[j])
                        {
                            // Strict comparisons keep the first rock reached when several share
                            // the extreme value.
                            if (ia.Item1 > maxImpactAngle)
                            {
                                maxImpactAngle = ia.Item1;
                                posId = ia.Item2;
                            }

                            if (ia.Item1 < minImpactAngle)
                            {
                                minImpactAngle = ia.Item1;
                                negId = ia.Item2;
                            }
                        }

                        // The maximum is added before the minimum for every bucket, so consumers
                        // read the values in pairs in that order.
                        bucketedDataValues.Add(new Tuple<double, int>(maxImpactAngle, posId));
                        bucketedDataValues.Add(new Tuple<double, int>(minImpactAngle, negId));

                        yValues.Add(maxImpactAngle);
                        yValues.Add(minImpactAngle);

                        xValues.Add(Math.Round((j + 1) * totalPolylineLength / Options.NumberOfBins, 3));
                    }
                }
                else if (Options.SelectedOption == BarrierResultsOptions.BarrierResultType.ImpactAngleAbs)
                {
                    if (Options.ValueDisplayOption == BarrierResultsOptions.eValueDisplayOptions.Percentile)
                    {
                        int bufIndex = -1; // not used here
                        double percentileFrac = Options.PercentileNumber / 100.0;

                        // Absolute values make clockwise and counterclockwise angles of equal size
                        // count the same, giving one y value for each x.
                        var values = bucketedImpacts[j].Select(x => Math.Abs(x.Item1)).ToList();
                        if (values.Count == 0)
                        {
                            bucketedDataValues.Add(new Tuple<double, int>(0, bufIndex));
                            yValues.Add(0);
                        }
                        else if (values.Count == 1)
                        {
                            bucketedDataValues.Add(new Tuple<double, int>(values[0], bufIndex));
                            yValues.Add(values[0]);
                        }
                        else
                        {
                            values.Sort();
                            int baseIndex = Math.Min(values.Count - 1, Math.Max(1, (int) Math.Floor(percentileFrac * values.Count)));
                            double rem = percentileFrac * values.Count - baseIndex;
                            double percentileVal = values[baseIndex - 1] +
                                                   rem * (values[baseIndex] - values[baseIndex - 1]);

                            bucketedDataValues.Add(new Tuple<double, int>(percentileVal, bufIndex));
                            yValues.Add(percentileVal);
                        }

                        xValues.Add(Math.Round((j + 1) * totalPolylineLength / Options.NumberOfBins, 3));
                    }
                    else
                    {
                        // get the max impact angle and its corresponding rock ID
                        double maxImpactAngle = 0; // most negative (clockwise)
                        int negId = 0;
                        foreach (var ia in bucketedImpacts[j])
                        {
                            // Starting from 0, any nonzero angle can win by its magnitude; the
                            // stored value is the magnitude, not the signed angle, and ties keep
                            // the earlier rock.
                            if (Math.Abs(ia.Item1) > maxImpactAngle)
                            {
                                maxImpactAngle = Math.Abs(ia.Item1);
                                negId = ia.Item2;
                            }
                        }

                        bucketedDataValues.Add(new Tuple<double, int>(maxImpactAngle, negId));

                        yValues.Add(maxImpactAngle);

                        xValues.Add(Math.Round((j + 1) * totalPolylineLength / Options.NumberOfBins, 3));
                    }
                }
                else
                {
                    if (Options.ValueDisplayOption == BarrierResultsOptions.eValueDisplayOptions.Percentile)
                    {
                        int bufIndex = -1; // not used here
                        double percentileFrac = Options.PercentileNumber / 100.0;

                        // Other result types use the raw values with the same interpolation as the
                        // impact-angle cases.
                        var values = bucketedImpacts[j].Select(x => x.Item1).ToList();
                        if (values.Count == 0)
                        {
                            bucketedDataValues.Add(new Tuple<double, int>(0, bufIndex));
                            yValues.Add(0);
                        }
                        else if (values.Count == 1)
                        {
                            bucketedDataValues.Add(new Tuple<double, int>(values[0], bufIndex));
                            yValues.Add(values[0]);
                        }
                        else
                        {
                            values.Sort();
                            int baseIndex = Math.Min(values.Count - 1, Math.Max(1,(int) Math.Floor(percentileFrac * values.Count)));
                            double rem = percentileFrac * values.Count - baseIndex;
                            double percentileVal = values[baseIndex - 1] +
                                                   rem * (values[baseIndex] - values[baseIndex - 1]);

                            bucketedDataValues.Add(new Tuple<double, int>(percentileVal, bufIndex));
                            yValues.Add(percentileVal);
                        }

                        xValues.Add(Math.Round((j + 1) * totalPolylineLength / Options.NumberOfBins, 3));
                    }
                    else
                    {
                        // get the max impact angle and its corresponding rock ID
                        double maxImpactAngle = 0; // most negative (clockwise)
                        int negId = 0;
                        foreach (var ia in bucketedImpacts[j])
                        {
                            // Because the maximum starts at 0, only positive values replace it; an
                            // empty bucket or one with no value above zero reports 0 with rock ID
                            // 0.
                            if (ia.Item1 > maxImpactAngle)
                            {
                                maxImpactAngle = ia.Item1;
                                negId = ia.Item2;
                            }
                        }

                        bucketedDataValues.Add(new Tuple<double, int>(maxImpactAngle, negId));

                        yValues.Add(maxImpactAngle);

                        xValues.Add(Math.Round((j + 1) * totalPolylineLength / Options.NumberOfBins, 3));
                    }
                }
            }

            // Only the bar values and rock IDs are returned; the plotting series come back through
            // the out parameters.
            return bucketedDataValues;
        }

        /// <summary>
        /// Function to generate values that will be used as chart labels
        /// </summary>
        public static void getChartLabels(BarrierResultsOptions Options, Units units, out string resultTypeLabel,
            out string resultTypeUnit, out bool prefix)
        {
            // prefix is false for the two count options and true for all others.
            prefix = Options.SelectedOption == BarrierResultsOptions.BarrierResultType.NumHits ||
                     Options.SelectedOption == BarrierResultsOptions.BarrierResultType.NumRocksOverBarrier
                ? false
                : true;
            resultTypeLabel = Options.SelectedOption.label;
            // The unit text is resolved in its long form for the unit system passed as units.
            resultTypeUnit = Units.GetUnitString(Options.SelectedOption.unit, units,
                Units.LabelLength.LONG);
        }

        /// <summary>
        /// Copied into the data type dimension of each context made by getGraphableLocalContext;
        /// getGraphableCopy does not carry it over, so a copy starts at 0.
        /// </summary>
        public ulong dataType { get; set; }

        // Bucketted Data Values is really just a list of points that outline a bar chart, essentially points in a 2d bar chart coordinate system
        public List<Tuple<double, int>> BuckettedDataValues { get; private set; } = new List<Tuple<double, int>>();

        /// <summary>
        /// Impact records in the order BucketResults indexes them, and serialized in that same
        /// order.
        /// </summary>
        public IList<BarrierResultsContainer> BarrierImpactResults { get; private set; } =
            new List<BarrierResultsContainer>();

        // This map ( <point of intersection on wall, rock id> ) is used instead of BarrierImpactResults if using the height over barrier and num rocks over barrier barrier options
        public Dictionary<HeightOverBarrierPoint3D, int> rockIDToHeightOverBarrierMap { get; private set; } =
            new Dictionary<HeightOverBarrierPoint3D, int>();

        /// <summary>
        /// IGraphable Implementation Starts Here
        /// </summary>

        public IGraphableEvaluationContext getGraphableLocalContext()
        {
            // The nested object initializer sets DataType on the DataTypeDimension the constructor
            // already built, replacing its initial ulong.MaxValue with this model's dataType. No
            // chart setup model is passed, so the context has no barrier dimension.
            return new Rocfall3LocalEvaluationContext(_proj) {DataType = {DataType = dataType}};
        }

        public string getGraphableEntityTypeName(bool plural)
        {
            string entityName;
            if (plural)
                entityName = "Barriers";
            else
                entityName = "Barrier";

            return entityName;
        }

        /// <summary>
        /// The copy keeps the project and name but starts with empty collections and dataType 0.
        /// </summary>
        public IGraphable getGraphableCopy()
        {
            // make and return a new instance that is a copy of myself.
            // This function is NON-CONST: because it generates a new graphable which can subsequently have its data modified prior to return
            // It also doesn't include sample values since they are LARGE and can be costly to have multiple copies
            return new BarrierResultsModel(_proj, name);
        }

        public void initializeGraphableData()
        {
            // In this case, not anything needed -- just returning
            return;
        }

        public int getGraphableTotalNumSamples()
        {
            // Counts the points held in BuckettedDataValues, not the impact records.
            return BuckettedDataValues.Count;
        }

        public IGraphableSampleIdentifier getGraphableSampleID(int sampleIndex,
            IGraphableSampleIdentifier previousSampleID = null)
        {
            return null;
        }

        public GraphableDataValue getGraphableSampleValue(int sampleIndex)
        {
            return default(GraphableDataValue);
        }

        public string getGraphableID()
        {
            return name;
        }

        public string getGraphableLabel()
        {
            // With the name B1 this gives "Barrier B1".
            return getGraphableEntityTypeName(false) + " " + getGraphableID();
        }

        public void setGraphableLocalContext(IGraphableEvaluationContext context)
        {
            ;
        }

        public bool generateGraphableSampleValues()
        {
            return true;
        }

        public bool getGraphableHasConstants(IGraphableEvaluationContext context)
        {
            return false;
        }

        public GraphableConstantData[] getGraphableConstantData(IGraphableEvaluationContext context)
        {
            return null;
        }

        public void disposeGraphableData()
        {
            return;
        }

        /// <summary>
        /// Barrier results belong to no material: 0.
        /// </summary>
        public int NodeMaterial
        {
            get { return 0; }
        }

        /// <summary>
        /// Set by the constructor or read from the stream; it is the first serialized field and
        /// serves as the graphable ID.
        /// </summary>
        private string name;
    }
}
