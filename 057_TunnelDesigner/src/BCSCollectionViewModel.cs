/*
 * Presents a test collection model as a list of BCS sequence view models and keeps the two in
 * step. Refresh rebuilds one child per model test sequence through AddSequence, which hooks each
 * child's extended change event. Subscribe and Unsubscribe attach and detach the children and the
 * tunnel view model handler, so calls should come in pairs. When the tunnel reports an inner-curve
 * update, every model test sequence is removed and the children are detached.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows.Controls;

namespace TunnelDesigner
{
	class BCSCollectionViewModel : SequenceViewModel, INotifyPropertyChanged
	{
		public Boolean isAdded = false;

		private TestCollectionModel _TestCollectionModel;

		public BCSCollectionViewModel(TestCollectionModel l, object parentVM) : base(l, parentVM)
		{
			application_mode = TunnelBCApplication.None;
			bc_entity_type = BCSType.None;

			// Stored before Refresh runs, since Refresh reads it to build the children.
			_TestCollectionModel = l;
			Refresh();
		}

		/// <summary>
		/// Declared with new, so it hides the base event; only handlers attached through this type
		/// hear about application_mode changes.
		/// </summary>
		public new event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public BCSType bc_entity_type { get; set; }

		public TunnelBCApplication application_mode_;
		public TunnelBCApplication application_mode
		{
			get
			{
				return application_mode_;
			}
			set
			{
				if (value != application_mode_)
				{
					application_mode_ = value;
					var handler = PropertyChanged;
					if (handler != null)
					{
						handler(this, new PropertyChangedEventArgs("application_mode"));
					}
					return;
				}
			}
		}

		void TunnelViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Uses Contains rather than equality, so a longer change chain holding this text also
			// triggers the reset.
			if (e.PropertyName.Contains("GeometryPropertyChanged:SequencePropertyChanged:UpdateInnerCurves"))
			{
				foreach(var s in _TestCollectionModel.TestSequences)
				{
					s.RemoveSelf();
				}

				foreach (var s in Sequences)
				{
					var r = (s as BCSSequenceViewModel);
					if (r != null)
						r.Unsubscribe();
				}

				RaisePropertyChanged("TunnelViewModel_PropertyChanged");
			}
		}

		public void Unsubscribe()
		{
			foreach (var s in Sequences)
			{
				if (s is BCSSequenceViewModel)
					(s as BCSSequenceViewModel).Unsubscribe();
			}

			TunnelVM.PropertyChanged -= TunnelViewModel_PropertyChanged;
		}
		public void Subscribe()
		{
			// With no list, it returns before attaching the tunnel handler.
			if (_Sequences == null)
				return;

			foreach (var s in _Sequences)
			{
				if (s is BCSSequenceViewModel)
					(s as BCSSequenceViewModel).Subscribe();
			}

			TunnelVM.PropertyChanged += TunnelViewModel_PropertyChanged;
		}

		public override void AddSequence(SequenceViewModel s)
		{
			s.PropertyChangedExtended += SequencePropertyChanged;
			_Sequences.Add(s);
		}
		public override void RemoveSelf()
		{
			// Names are copied before base.RemoveSelf and ClearSequence empty the list, so the
			// raised event can still report them.
			List<string> old_names = new List<string>(Sequences.Count);
			foreach (var s in Sequences)
			{
				old_names.Add(new string(s.Name.ToCharArray(), 0, s.Name.Length));
			}
			base.RemoveSelf();
			ClearSequence();
			RaisePropertyChanged("RemoveSelf", old_names, null, SequenceViewModel.AuxChangeRaiserValues(this));
		}

		public override void RemoveSequence(SequenceViewModel s)
		{
			base.RemoveSequence(s);
			RaisePropertyChanged("RemoveSequence", -1, -1, SequenceViewModel.AuxChangeRaiserValues(s));
		}

		public void RunAddNewMod(BCSType type_ = BCSType.None, TunnelBCApplication application_ = TunnelBCApplication.None)
		{
			// A None argument keeps the collection's own setting; passing only a type uses that
			// type with the current application_mode.
			BCSType type = bc_entity_type;
			TunnelBCApplication application = application_mode;

			if (type_ != BCSType.None)
				type = type_;
			if (application_ != TunnelBCApplication.None)
				application = application_;

			_TestCollectionModel.AddBlank(application, type);
			Refresh();

			// The event name ends with the enum member name, for example AddedBlankSupportSUPPORTS
			// when Type is SUPPORTS.
			RaisePropertyChanged("AddedBlankSupport" + Type.ToString());
		}

		/// <summary>
		/// Rebuilds the sequence view models from the collection model
		/// </summary>
		public void Refresh()
		{
			// Cleared first so repeated refreshes never duplicate children; an absent or empty
			// model leaves none.
			ClearSequence();

			if (_TestCollectionModel == null ||
				_TestCollectionModel.Sequences.Count == 0)
				return;

			foreach (var s in _TestCollectionModel.TestSequences)
			{
				BCSSequenceViewModel vm = new BCSSequenceViewModel(s, this);
				AddSequence(vm);
			}
		}

		public override bool ReApply(object args)
		{
			try
			{
				string changetype;
				_TestCollectionModel.ReApply(args, out changetype);
				
			}
			catch (Exception)
			{
				return false;
			}

			return false;
		}
	}

}
