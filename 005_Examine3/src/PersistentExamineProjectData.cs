/*
 * Holds, beyond the base project data, the IDs last selected in the material and joint property
 * windows, both starting as empty strings.
 */
using LORRAVIA;

namespace Examine3
{
	public class PersistentExamineProjectData : PersistentProjectData
	{
		public PersistentExamineProjectData()
		{
			MatPropWindowLastSelectedID = "";
			JointPropWindowLastSelectedID = "";
		}

		public string MatPropWindowLastSelectedID
		{
			get;
			set;
		}

		public string JointPropWindowLastSelectedID
		{
			get;
			set;
		}
	}
}
