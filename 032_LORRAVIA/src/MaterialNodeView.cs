/*
 * Views a material geometry node through a DefaultMeshRenderer and can hand out view options from
 * an optional alternative displayable. function_view starts null; when it is set, its views are
 * detached together with the base listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Graphics;
using devDept.Geometry;
using System.Collections;
using System.Windows.Controls;
using LORRAVIA.StageFactors;

namespace LORRAVIA
{
	public class MaterialNodeView : GroupableNodeView, IGenericViewOptionsProvider, IAlternativeViewOptionsProvidable
	{
		public PointSetView function_view { get; set; }

		public MaterialNodeView(GeometryNode geometry,
			StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory, bool selectComponentsAsUnit = true) : base(geometry, stageContext, cadContext, labelFactory, selectComponentsAsUnit)
		{
			function_view = null;
		}

		protected MaterialNodeView(GeometryNode geometry,
			StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory, Entity viewed_geometry, IEnumerable<Entity> viewed_geometry_list, bool selectComponentsAsUnit = true) : base(geometry, stageContext, cadContext, labelFactory, viewed_geometry, viewed_geometry_list, selectComponentsAsUnit)
		{
			function_view = null;
		}

		protected override void disconnectListeners()
		{
			base.disconnectListeners();
			if(function_view != null)
			{
				function_view.DetachViews();
			}
		}
		protected override void InitViewRenderer()
		{
			_viewRenderer = new DefaultMeshRenderer();

			// Texture mapping is used as soon as any stage holds a non-empty texture value; if
			// none does, the renderer's default mode applies.
			MeshRenderMode.Mode mode = GeometryNode.NodeTextures.StageValues.Where((n) => !String.IsNullOrEmpty(n.Value)).Empty() ? DefaultMeshRenderer.DefaultRenderMode : MeshRenderMode.Mode.TEXTURE_MAPPING;

			RenderMode = new MeshRenderMode(mode);
		}

		protected override void applyPropertyColour()
		{
			// Recolouring goes through the renderer with this view's render mode and the CAD
			// context's current stage; if _viewRenderer is null, nothing happens.
			_viewRenderer?.RenderViewGeometriesByMode(this.CADContext, this, this.RenderMode, this.CADContext.CurrentStage);
		}

		//****** IGenericViewOptions

		private IAlternativeViewDisplayable _alternativeViewDisplayable { get; set; }

		/// <summary>
		/// Null when no alternative displayable is set; otherwise MakeViewOptions is called on
		/// every read.
		/// </summary>
		public virtual ViewOptionsBase ViewOptionsAsBase => _alternativeViewDisplayable?.MakeViewOptions();

		//****** IAlternativeViewOptions
		public IAlternativeViewDisplayable AlternativeViewOptions { get => _alternativeViewDisplayable; set => _alternativeViewDisplayable = value; }

		/// <summary>
		/// True exactly when AlternativeViewOptions holds a non-null value.
		/// </summary>
		public bool AlternativeViewOptionsAvailable => _alternativeViewDisplayable != null;
	}
}
