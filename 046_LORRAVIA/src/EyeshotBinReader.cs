/*
 * Reads an array of Eyeshot entities from a serial hierarchical document. LoadElements reads a
 * list object from the root, reads an element count from it, then reads that many child elements
 * in turn. Each child's label selects a factory from the dictionary, which builds the entity from
 * the document, the list and the current element. Entries are null when the list ends early or a
 * label has no factory. Messages from the reader and its factories are gathered in a set, so each
 * text is kept once.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    public class EyeshotBinReader
    {
        private SerialHierarchicalDocumentWithMetadata _shDoc = null;
        private SerialHierarchicalObjectElement _shRootObject = null;
        /// <summary>
        /// Set by LoadElements and read by LoadElement and LoadEntity, so those two only work
        /// during a LoadElements call.
        /// </summary>
        private SerialHierarchicalObjectElement _shElementList = null;
        private SerialHierarchicalObjectElement _shCurrentElement = null;
        /// <summary>
        /// Keyed by element label. It is protected so that an override of SetupFactories can add or
        /// replace readers.
        /// </summary>
        protected Dictionary<string, IEntityFactoryReader> _factoryDictionary;

        private readonly HashSet<string> _logMessages = new HashSet<string>();

        public EyeshotBinReader(SerialHierarchicalDocumentWithMetadata doc,
            SerialHierarchicalObjectElement shObject)
        {
            this._shDoc = doc;
            this._shRootObject = shObject;

            this._factoryDictionary = new Dictionary<string, IEntityFactoryReader>();
            // SetupFactories is virtual and called from the constructor, so an override runs
            // before any derived constructor body has run.
            this.SetupFactories();
        }

        ~EyeshotBinReader()
        {
        }

        protected virtual void SetupFactories()
        {
            //  Add default factories
            LORRAVIAEntityFactoryReader rfcFactory = new LORRAVIAEntityFactoryReader();

            // Dictionary.Add throws ArgumentException on a duplicate key, so an override that
            // calls this method must not add these labels again.
            this._factoryDictionary.Add("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}", rfcFactory);
            this._factoryDictionary.Add("Point", rfcFactory);
            this._factoryDictionary.Add("Line", rfcFactory);
            this._factoryDictionary.Add("FastPointCloud", rfcFactory);
            this._factoryDictionary.Add("PointCloud", rfcFactory);
            this._factoryDictionary.Add("Arc", rfcFactory);
            this._factoryDictionary.Add("Circle", rfcFactory);
            this._factoryDictionary.Add("EllipticalArc", rfcFactory);
            this._factoryDictionary.Add("Ellipse", rfcFactory);
            this._factoryDictionary.Add("Curve", rfcFactory);
            this._factoryDictionary.Add("CompositeCurve", rfcFactory);
            this._factoryDictionary.Add("MultiLinearPath", rfcFactory);
            this._factoryDictionary.Add("LinearPath", rfcFactory);
            this._factoryDictionary.Add("LinearDim", rfcFactory);
            this._factoryDictionary.Add("Region", rfcFactory);
            this._factoryDictionary.Add("Mesh", rfcFactory);
            this._factoryDictionary.Add("FemMesh", rfcFactory);
            this._factoryDictionary.Add("Solid", rfcFactory);
            this._factoryDictionary.Add("BoreholeEntity", rfcFactory);
            this._factoryDictionary.Add("EdgyMesh", rfcFactory);
            this._factoryDictionary.Add("EdgyMeshGeometry", rfcFactory);
            this._factoryDictionary.Add("NeverDrawnLinearPath", rfcFactory);
            this._factoryDictionary.Add("ContourSurfaceMesh", rfcFactory);
        }

        public devDept.Eyeshot.Entities.Entity[] LoadElements()
        {
            this._shElementList = this._shRootObject.ReadObjectElement();
            // The array is sized from this count, not from the children actually present. For
            // example, a count of 3 with 2 children gives a third entry of null.
            int numElements = this._shElementList.ReadInt32();

            devDept.Eyeshot.Entities.Entity[] outEntities = new devDept.Eyeshot.Entities.Entity[numElements];

            for (int index = 0; index < numElements; index++)
            {
                outEntities[index] = this.LoadElement();
            }

            return outEntities;
        }

        private devDept.Eyeshot.Entities.Entity LoadElement()
        {
            devDept.Eyeshot.Entities.Entity outEntity = null;

            // The list ended before the count was reached. The entry stays null and this message
            // is recorded.
            if (this._shElementList.getIsEndOfObject())
            {
                if (!this._logMessages.Contains("Some geometry has not been saved correctly."))
                {
                    this._logMessages.Add("Some geometry has not been saved correctly.");
                }
            }
            else
            {
                this._shCurrentElement = this._shElementList.ReadObjectElement();
                outEntity = this.LoadEntity(this._shCurrentElement.Label);
            }

            return outEntity;
        }

        private devDept.Eyeshot.Entities.Entity LoadEntity(string entityLabel)
        {
            if (!this._factoryDictionary.ContainsKey(entityLabel))
            {
                // An unknown label gives a null entry and adds no message.
                return null;
            }

            IEntityFactoryReader factory = this._factoryDictionary[entityLabel];
            // The list element is passed too, so the factory may read further from the list.
            devDept.Eyeshot.Entities.Entity outEntity = factory.LoadEntity(entityLabel, this._shDoc, this._shElementList, this._shCurrentElement);

            if (factory.LogMessages != null)
            {
                this._logMessages.UnionWith(factory.LogMessages);
            }

            return outEntity;
        }

        /// <summary>
        /// Exposes the live set, so it keeps growing if LoadElements is called again.
        /// </summary>
        public IReadOnlyCollection<string> LogMessages => this._logMessages;
    }
}
