using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
	/// <summary>
	/// Describes the contract for previewing a selected imported line segment structural element 
	/// within the 3D scene for a composite linesegment import geometry node.
	/// Supports updating preview based on property and geometry changes.
	/// </summary>
	public abstract class EditImportedLineSegmentStructuralElementPreviewer
	{
		/// <summary>
		/// Temporary geometry container used for preview.
		/// </summary>
		protected readonly TemporaryGeometry _tempGeom;

		/// <summary>
		/// Preview node responsible for rendering the editable structural elements.
		/// </summary>
		protected PreviewEditLineSegmentStructuralElementGeometryNode _previewNode;

		/// <summary>
		/// Derived types must implement preview creation.
		/// </summary>
		/// <returns>the preview node</returns>
		protected abstract PreviewEditLineSegmentStructuralElementGeometryNode CreatePreviewAndReturnNode();

		// Derived classes must implement property update.
		protected abstract void ApplyProperty(PropertyData value);

		/// <summary>
		/// Base constructor; derived classes may create _tempGeom externally and pass it in.
		/// </summary>
		/// <param name="tempGeom">the temporary geometry parent obj</param>
		protected EditImportedLineSegmentStructuralElementPreviewer(TemporaryGeometry tempGeom)
		{
			// Fails fast here so EndPreview never has to null-check the temporary geometry.
			_tempGeom = tempGeom ?? throw new ArgumentNullException(nameof(tempGeom));
		}

		/// <summary>
		/// Gets the preview node used for rendering preview structural elements.
		/// </summary>
		/// <value>the preview node</value>
		public PreviewEditLineSegmentStructuralElementGeometryNode PreviewNode => _previewNode;

		/// <summary>
		/// Starts the preview by creating the node.
		/// </summary>
		public bool StartPreview()
		{
			// A null node makes every later entry call a no-op through the null-conditional calls
			// below.
			_previewNode = CreatePreviewAndReturnNode();
			return _previewNode != null;
		}

		public void SetProperty(PropertyData value)
		{
			ApplyProperty(value);
		}

		/// <summary>
		/// Update preview geometry for a single row.
		/// Pass null geometry to invalidate that row (treated as NaN).
		/// </summary>
		public void SetSegmentEntry(int idx, LineSegmentStructuralElementGeometry geom)
		{
			// Before StartPreview, or if it returned false, this and the other entry calls
			// silently do nothing.
			_previewNode?.OnSetSegmentEntry(idx, geom); 
		}

		/// <summary>
		/// Insert a new element preview entry at the given index.
		/// </summary>
		public void InsertSegmentEntry(int idx, LineSegmentStructuralElementGeometry geom)
		{
			_previewNode?.OnInsertNewSegmentEntry(idx, geom);	
		}

		/// <summary>
		/// Append a new element preview entries.
		/// new entries are placed at the end of the preview entries list, in scene graph as well. 
		/// </summary>
		public void AppendSegmentEntries(IEnumerable<LineSegmentStructuralElementGeometry> geoms)
		{
			_previewNode?.OnAppendNewSegmentEntries(geoms);
		}

		/// <summary>
		/// Delete element preview entries.
		/// deleted entries are removed from the preview entries list, in scene graph as well. 
		/// </summary>
		public void DeleteSegmentEntries(IEnumerable<int> indices)
		{
			_previewNode?.OnDeleteSegmentEntries(indices);
		}

		/// <summary>
		/// Ends the preview on the temporary geometry.
		/// </summary>
		public void EndPreview()
		{
			// Goes to the temporary geometry rather than the node, so it works even when
			// StartPreview never made a node.
			_tempGeom.EndPreview();
		}
	}
}
