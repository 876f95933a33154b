/*
 * A view model that holds one rulers entity. It raises ViewedGeometryChanged when a display
 * setting relevant to that entity type changes, subscribing at init and unsubscribing in detach.
 */
using System.ComponentModel;
using System.Windows;

namespace LORRAVIA
{
	public class ViewportRulersViewModel : LORRAVIA2DViewModel
	{
		#region Constructors
		public ViewportRulersViewModel(CAD2DViewContext viewContext) : base(viewContext)
		{
			init();
		}

		public ViewportRulersViewModel()
		{
			init();
		}

		protected void init()
		{
			// Without a view context nothing is subscribed and the relevant-parameter list stays
			// null.
			if (ViewContext != null)
			{
				ViewContext.DisplaySettings.PropertyChanged += DisplaySettings_PropertyChanged;
				relevant_display_params = CAD2DDisplaySettings.getRelevantParamsPerType(typeof(ViewportRulersEntity));
			}
			// ConstructEntity adds the one rulers entity, with or without a context.
			ConstructEntity();
		}

		private void DisplaySettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A null parameter list, as when no view context was present at init, raises nothing.
			if(relevant_display_params?.Contains(e.PropertyName)??false)
			{
				ViewedGeometryChanged?.Invoke(this);
			}
		}

		#region IRFCUIObject methods
		public override void detach()
		{
			base.detach();  // This must be 1st to remove root referenced entity

			if (ViewContext != null)
			{
				ViewContext.DisplaySettings.PropertyChanged -= DisplaySettings_PropertyChanged;
			}
		}
		#endregion
		#endregion

		#region model helpers
		protected void ConstructEntity()
		{
			ViewedEntities.Add(new ViewportRulersEntity(ViewContext));
			ViewedEntities.ForceNotification();
		}
		#endregion
	}
}
