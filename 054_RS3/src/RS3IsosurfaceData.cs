/*
 * Isosurface settings that add a choice of where to draw: the whole mesh, every region of interest
 * or a selected subset of stress grids. They also keep a store of per-point result arrays keyed by
 * region UID, data type and stage. The list-taking constructor fills that store from each region's
 * stored results, and UpdateSelectedUIDs turns the selection text into the UID list. The serial
 * methods write and read the settings with an optional trailing block for UID and selection.
 */
using LORRAVIA;

using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public class RS3IsosurfaceData : IsosurfaceData
    {
        public RS3IsosurfaceData(List<StressGridBoxFieldPointNode> regionList)
            : base(regionList)
        {
            _pointResults = new Dictionary<string, Dictionary<ulong, Dictionary<Stage, double[]>>>();
            foreach (RegionOfInterestNode gridNode in regionList)
            {
                // Regions without results are skipped; for the others the tuple's third item holds
                // the values, the second the stage and the first the data type.
                if (gridNode.PointResults is not null)
                    SetPointResults(gridNode.PointResults.Item3.ToArray(), gridNode.PointResults.Item2, gridNode.PointResults.Item1, gridNode.UID);
            }
        }

        private Dictionary<string, Dictionary<ulong, Dictionary<Stage,double[]>>> _pointResults = new();

        public static String ALL_REGIONS_OF_INTEREST = "All Regions of Interest";
        
        public static String MESH = "Mesh";

        public RS3IsosurfaceData() : base()
        {
        }

        public void SetUID()
        {
            if (_uid is null)
            {
                _uid = Guid.NewGuid().ToString();
            }
        }

        protected override void UpdateSelectedUIDs()
        {
            // The value All is rewritten to the all-regions text through the property rather than
            // the field.
            if (_stressGridSelection == "All")
                StressGridSelection = ALL_REGIONS_OF_INTEREST;

            // With no stress grids the selection falls back to Mesh, whatever was chosen.
            if (_stressGrids.Count == 0)
            {
                _stressGridSelection = MESH;
                return;
            }
            if (_stressGridSelection == MESH)
            {
                _selectedStressGridUIDs = new List<string>();
                return;
            }
            if (_stressGridSelection == ALL_REGIONS_OF_INTEREST)
            {
                _selectedStressGridUIDs = new List<string>(_stressGridUIDs);
                return;
            }
            base.UpdateSelectedUIDs();
        }

        public Dictionary<string, Dictionary<ulong, Dictionary<Stage, double[]>>> PointResults => _pointResults;

        public void SetPointResults(double[] results, Stage stage, ulong dataType, string uid)
        {
            if (!PointResults.ContainsKey(uid))
            {
                PointResults[uid] = new();
            }
            if (!PointResults[uid].ContainsKey(dataType))
            {
                PointResults[uid][dataType] = new();
            }
            // A copy of the array is stored, and an existing entry for the same UID, type and
            // stage is overwritten.
            PointResults[uid][dataType][stage] = results.ToArray();
        }

        #region SERIAL OBJECT

        public override void ToSerialObject(SerialHierarchicalObjectElement shObjectElement, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObjectElement.Write(_dataType);               // uint64
            shObjectElement.Write(_valueToPlot);            // double
            shObjectElement.Write((Int32)_sourceOfColour);  // int32
            shDoc.colourToBinary(_customColour);            // RFComColour
            // Without a UID only the four leading values are written, and FromSerialObject detects
            // that short form by reaching the end of the object.
            if (_uid is not null)
            { 
                shObjectElement.Write(_uid);                        // string
                shObjectElement.Write(_stressGridSelection);        // string
                if (_selectedStressGridUIDs is null)
                {
                    // A null list is written as count zero and read back as an empty list.
                    shObjectElement.Write(0);
                }
                else
                { 
                    shObjectElement.Write(_selectedStressGridUIDs.Count);
                    foreach (string sglUID in _selectedStressGridUIDs)
                    { 
                        shObjectElement.Write(sglUID);                   // list of strings
                    }
                }
            }
        }

        public override void FromSerialObject(SerialHierarchicalObjectElement shObjectElement, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            _dataType = shObjectElement.ReadUInt64();
            _valueToPlot = shObjectElement.ReadDouble();
            _sourceOfColour = (ColourSource)shObjectElement.ReadInt32();
            _customColour = shDoc.colourFromBinary();
            // For the short form the UID stays unchanged and the selection defaults to the whole
            // mesh.
            if (shObjectElement.getIsEndOfObject())
            {
                _stressGridSelection = RS3IsosurfaceData.MESH;
                _selectedStressGridUIDs = new();
            }
            else
            { 
                _uid = shObjectElement.ReadString();
                _stressGridSelection = shObjectElement.ReadString();
                Int32 numElms = shObjectElement.ReadInt32();
                _selectedStressGridUIDs = new(numElms);
                for (Int64 i = 0; i < numElms; i++)
                { 
                    _selectedStressGridUIDs.Add(shObjectElement.ReadString());
                }
            }
        }

        #endregion
    }
}
