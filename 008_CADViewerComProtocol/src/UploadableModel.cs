/*
 * Describes one model upload. The constructor sets the strings empty, the type to geology and
 * clearAll to false, and creates empty Geometry and Material objects whose own fields stay null.
 */
namespace CADViewerComProtocol
{
	
	public class UploadableModel: DataBase
	{
		public enum ModelType
		{
			geology,
			contourResults
		};
	
		public string units ;
		public string text ;
		public string guid ;
		public ModelType modelType ;
		public bool clearAll ;
		public Geometry geometry ;
		public Material material ;

		public UploadableModel()
		{
			units = string.Empty;
			text = string.Empty;
			guid = string.Empty;
			modelType = ModelType.geology;
			clearAll = false;
			geometry = new Geometry();
			material = new Material();
		}
	}
}
