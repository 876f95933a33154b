/*
 * Serializes Eyeshot entities into a hierarchical serial document by mapping each entity's runtime
 * type name to a writer factory. The constructor stores the document, root object and project,
 * then fills the factory map. WriteElements opens an "EntityList" object under the root, writes
 * the entity count and hands each entity to its factory. Null entities are routed through a fixed
 * label. Every name registered here shares one LORRAVIAEntityFactoryWriter built from the project.
 */
using LORRAVIA;
using System.Collections.Generic;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using CM2Util;

namespace LORRAVIA
{
	public class EyeshotBinWriter
	{
        protected SerialHierarchicalDocumentWithMetadata _shDoc;
        protected SerialHierarchicalObjectElement _shRootObject;
        protected SerialHierarchicalObjectElement _shElementList;
        protected SerialHierarchicalObjectElement _shCurrentElement;
        /// <summary>
        /// Keyed by the full type name as returned by GetEntityType, so lookups are exact string
        /// matches.
        /// </summary>
        protected Dictionary<string, IEntityFactoryWriter> _factoryDictionary;

        /// <summary>
        /// Sentinel key that GetEntityType returns for null, letting null entries reach a factory
        /// through the same lookup as real entities.
        /// </summary>
        public const string NULL_ENTITY_LABEL = "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}";

        protected ICAD3DProject _cadProject;

        public EyeshotBinWriter(SerialHierarchicalDocumentWithMetadata shDoc, SerialHierarchicalObjectElement shObject, ICAD3DProject cadProject )
        {
            _shDoc = shDoc;
            _shRootObject = shObject;
            _cadProject = cadProject;
            _factoryDictionary = new Dictionary<string, IEntityFactoryWriter>();
            // SetupFactories is virtual and called here, so an override in a subclass runs before
            // that subclass's constructor body.
            SetupFactories();
        }

		~EyeshotBinWriter()
		{
		}

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so an override that registers a name already
        /// added here must use the indexer instead.
        /// </summary>
        protected virtual void SetupFactories()
        {
            IEntityFactoryWriter entityFactory = new LORRAVIAEntityFactoryWriter(_cadProject);
            _factoryDictionary.Add(EyeshotBinWriter.NULL_ENTITY_LABEL, entityFactory);
            _factoryDictionary.Add("devDept.Eyeshot.Entities.Point", entityFactory);
            _factoryDictionary.Add("devDept.Eyeshot.Entities.Line", entityFactory);
            _factoryDictionary.Add("devDept.Eyeshot.Entities.PointCloud", entityFactory);
            _factoryDictionary.Add("devDept.Eyeshot.Entities.FastPointCloud", entityFactory);
            _factoryDictionary.Add("devDept.Eyeshot.Entities.Arc", entityFactory);
            _factoryDictionary.Add("devDept.Eyeshot.Entities.Circle", entityFactory);
            _factoryDictionary.Add("devDept.Eyeshot.Entities.EllipticalArc", entityFactory);
            _factoryDictionary.Add("devDept.Eyeshot.Entities.Ellipse", entityFactory);
            _factoryDictionary.Add("devDept.Eyeshot.Entities.Curve", entityFactory);
            _factoryDictionary.Add("devDept.Eyeshot.Entities.CompositeCurve", entityFactory);
            _factoryDictionary.Add("Eyeshot3DView.MultiLinearPath", entityFactory);
            _factoryDictionary.Add("LORRAVIA.MultiLinearPath", entityFactory);
            _factoryDictionary.Add("devDept.Eyeshot.Entities.LinearPath", entityFactory);
            _factoryDictionary.Add("devDept.Eyeshot.Entities.LinearDim", entityFactory);
            _factoryDictionary.Add("devDept.Eyeshot.Entities.Region", entityFactory);
            _factoryDictionary.Add("devDept.Eyeshot.Entities.Mesh", entityFactory);
            _factoryDictionary.Add("devDept.Eyeshot.Entities.FemMesh", entityFactory);
            _factoryDictionary.Add("devDept.Eyeshot.Entities.Solid", entityFactory);
            _factoryDictionary.Add("LORRAVIA.BoreholeEntity", entityFactory);
            _factoryDictionary.Add("LORRAVIA.EdgyMesh", entityFactory);
            _factoryDictionary.Add("LORRAVIA.AnnotationPolylineNeverDrawn", entityFactory);
            _factoryDictionary.Add("LORRAVIA.AnnotationPolyline", entityFactory);
            _factoryDictionary.Add("LORRAVIA.SubSelectableLinearPath", entityFactory);
            _factoryDictionary.Add("LORRAVIA.SubSelectableMesh", entityFactory);
            _factoryDictionary.Add("LORRAVIA.ContourSurfaceMesh", entityFactory);
            _factoryDictionary.Add("LORRAVIA.LORRAVIAContourMesh", entityFactory);
            _factoryDictionary.Add("CM2Util.ColouredMesh", entityFactory);
        }

        public void WriteElements(params Entity[] entities)
        {
            _shElementList = _shRootObject.beginWriteNewObject("EntityList");
            // The count written is the full array length, taken before any entity is checked
            // against the factory map.
            _shElementList.Write(entities.Length);

            // LOOP OVER ELEMENT LIST
            foreach (Entity ent in entities)
            {
                string typeName = GetEntityType(ent);
                // An entity whose type is not registered is passed over with nothing written, and
                // this includes a subclass of a registered type.
                if (_factoryDictionary.ContainsKey(typeName))
                    _factoryDictionary[typeName].WriteElement(ent, _shDoc, _shElementList, _shCurrentElement);
            }
            // Closes the object opened at the start of this method, so the begin and end calls
            // must stay paired.
            _shRootObject.endWriteNewObject();
        }

        /// <summary>
        /// Returns the namespace-qualified runtime type name, for example
        /// "devDept.Eyeshot.Entities.Line" for a Line.
        /// </summary>
        public static string GetEntityType(Entity ent)
        {
            if (ent != null)
                return ent.GetType().ToString();
            else
                return NULL_ENTITY_LABEL;
        }
    }
}
