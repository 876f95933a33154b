/*
 * Holds a grid of material IDs as nested lists alongside its width and height.
 */
using System.Collections.Generic;

namespace RF3Engine {
	public class AutoAssignedMaterialsWrapper {
		public List<List<int>> materialIDGrid;

		public int width;
		public int height;

		public AutoAssignedMaterialsWrapper() { }
	}
}
