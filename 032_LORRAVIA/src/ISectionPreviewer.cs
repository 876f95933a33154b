/*
 * Builds preview section entities from a view context, section plane data and the current geometry
 * views.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;


namespace LORRAVIA
{
	public interface ISectionPreviewer
	{
		SectionEntities get_preview_entities(CADProjectViewContext context,
			SectionPlaneNodeData section_data, List<GeometryNodeView> current_entities);
	}
}
