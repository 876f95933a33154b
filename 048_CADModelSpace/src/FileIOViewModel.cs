/*
 * Drives an I/O tool panel for a CAD control. It exposes lazily created commands that open native
 * .eye files, import DWG/DXF drawings, and export either the whole model or only its solid
 * geometry to DWG, DXF or PDF. The CAD control is supplied by Initialize, and every command's
 * can-execute check requires it to be non-null; CleanUp releases it again. Reads and writes are
 * handed to the control's StartWork, except an import with an OnImportDone subscriber, which runs
 * inline and passes the entities to that handler. Initialize also fills the SVG icon paths the
 * panel binds to.
 */
using DevExpress.Xpf.Docking;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Graphics;
using Microsoft.Win32;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Tooler.Utils;

namespace CADModelSpace
{
	public class FileIOViewModel : PropertyChangedRaiser, IMVVMDockingProperties
	{
		/// <summary>
		/// Starts as Visible, the enum's zero value, which matches _IsImportEnabled starting as
		/// true.
		/// </summary>
		private Visibility _IsImportVisible;

		/// <summary>
		/// Null until Initialize and again after CleanUp, and while it is null every command is
		/// disabled.
		/// </summary>
		private CADControl _CADMV;

		private RelayCommand _OpenCmd;
		private RelayCommand _SaveCmd;
		private RelayCommand _ImportCmd;
		private RelayCommand _ExportCmd;
		private RelayCommand _ExportTunnelGeometryOnlyCmd;

		private bool _IsImportEnabled = true;

		public FileIOViewModel()
		{
			this.Caption = "I/O";
		}

		public void CleanUp()
		{
			this._CADMV?.CleanUp();
			this._CADMV = null;
		}

		#region DevExpress.Xpf.Docking.IMVVMDockingProperties

		/// <summary>
		/// The getter returns the same group name whatever is assigned, because the setter discards
		/// its value.
		/// </summary>
		string IMVVMDockingProperties.TargetName
		{
			get { return "CommonToolGroup"; }
			set { }
		}

		#endregion

		public string Caption { get; set; }

		public PrintImageViewModel PrintImageVM { get; set; }

		public HelpViewModel HelpVM { get; set; }

		/// <summary>
		/// When this has a subscriber, OnImport reads the file itself and hands the entities to the
		/// handler instead of passing the importer to the CAD control.
		/// </summary>
		public event EventHandler<IList<Entity>> OnImportDone;

		public bool IsImportEnabled
		{
			get { return _IsImportEnabled; }
			set
			{
				// The equality guard keeps an unchanged value from raising notifications.
				if (this._IsImportEnabled != value)
				{
					this._IsImportEnabled = value;
					// Visibility follows the flag, so false collapses the import UI. Setting
					// IsImportVisible directly does not change the flag.
					this.IsImportVisible = this._IsImportEnabled ? Visibility.Visible : Visibility.Collapsed;
					this.RaisePropertyChanged(nameof(IsImportEnabled));
				}
			}
		}

		public Visibility IsImportVisible
		{
			get { return _IsImportVisible; }
			set
			{
				if (this._IsImportVisible != value)
				{
					this._IsImportVisible = value;
					this.RaisePropertyChanged(nameof(IsImportVisible));
				}
			}
		}

		public void Initialize(CADControl cadMV)
		{
			this._CADMV = cadMV;

			this.CopyImageToClipBoardSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", "Icons/File", "file-copy-image-to-clipboard.svg");
			this.ExportAsMeshSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", "Icons/File", "file-export-as-mesh.svg");
			this.ExportSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", "Icons/File", "file-export.svg");
			this.ImportSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", "Icons/File", "file-import.svg");
			this.PageSetupSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", "Icons/File", "file-page-setup.svg");
			this.PrintPreviewSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", "Icons/File", "file-print-preview.svg");
			this.PrintSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", "Icons/File", "file-print.svg");
			this.SaveAsImageSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", "Icons/File", "file-save-as-image.svg");
			this.WebsiteSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", "Icons/File", "file-website.svg");
			this.AboutSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", "Icons/File", "file-about.svg");
			this.TestSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace", "Icons", "download.svg");

			// One notification is raised under a combined name, not under the individual icon
			// property names.
			this.RaisePropertyChanged($"{nameof(FileIOViewModel)}.{nameof(Initialize)}");
		}
		public bool YAxisUp { get; set; }

		#region Commands
		public RelayCommand OpenCommand
		{
			get
			{
				// The command is created on first access, and later accesses return the same
				// instance.
				if (_OpenCmd == null)
				{
					_OpenCmd = new RelayCommand(
						p => OnOpen(p),
						p => CanOpen(p));
				}
				return _OpenCmd;
			}
		}
		private bool CanOpen(object parameter)
		{
			return this._CADMV != null;
		}
		private void OnOpen(object parameter)
		{
			// The command parameter is read as the owner window for the dialog.
			var wnd = parameter as Window;

			try
			{
				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.Filter = "Eyeshot (*.eye)|*.eye";
				openFileDialog.Multiselect = false;
				openFileDialog.AddExtension = true;
				openFileDialog.CheckFileExists = true;
				openFileDialog.CheckPathExists = true;
				openFileDialog.DereferenceLinks = true;

				// GetValueOrDefault turns a cancelled or closed dialog (false or null) into no
				// action.
				if (openFileDialog.ShowDialog(wnd).GetValueOrDefault())
				{
					this.YAxisUp = false;
					// Clear runs before StartWork, so the read begins on an emptied control.
					_CADMV.Clear();
					_CADMV.StartWork(new ReadFile(openFileDialog.FileName));
				}
			}
			catch (Exception)
			{
			}
		}

		public RelayCommand SaveCommand
		{
			get
			{
				if (_SaveCmd == null)
				{
					_SaveCmd = new RelayCommand(
						p => OnSave(p),
						p => CanSave(p));
				}
				return _SaveCmd;
			}
		}
		private bool CanSave(object parameter)
		{
			return _CADMV != null;
		}
		private void OnSave(object parameter)
		{
			var wnd = parameter as Window;

			try
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.Filter = "Eyeshot (*.eye)|*.eye";
				saveFileDialog.AddExtension = true;
				saveFileDialog.CheckPathExists = true;

				saveFileDialog.ShowDialog(wnd);
			}

			catch (Exception)
			{
			}
		}

		public RelayCommand ImportCommand
		{
			get
			{
				if (_ImportCmd == null)
				{
					_ImportCmd = new RelayCommand(
						p => OnImport(p),
						p => CanImport(p));
				}
				return _ImportCmd;
			}
		}
		private bool CanImport(object parameter)
		{
			return this._CADMV != null && this._IsImportEnabled;
		}
		private void OnImport(object parameter)
		{
			var wnd = parameter as Window;

			try
			{
				OpenFileDialog openFileDialog = new OpenFileDialog();
				// The first filter entry covers both .dwg and .dxf.
				openFileDialog.Filter = "All compatible file types (*.*)|*.dwg;*.dxf|CAD drawings (*.dwg)|*.dwg|Drawing Exchange Format (*.dxf)|*.dxf";
				openFileDialog.Multiselect = false;
				openFileDialog.AddExtension = true;
				openFileDialog.CheckFileExists = true;
				openFileDialog.CheckPathExists = true;

				bool flipAxes = false;
				if (openFileDialog.ShowDialog(wnd).GetValueOrDefault())
				{
					this.YAxisUp = flipAxes;

					// With Multiselect off, FileNames holds a single name. Any file that fails
					// Misc.IsAutoDeskFile gets a warning instead of an import.
					if (openFileDialog.FileNames.All(Misc.IsAutoDeskFile))
					{
						ReadAutodesk importer = new ReadAutodesk(openFileDialog.FileName, null, false, ReadAutodesk.hatchImportType.Associative);
						// With no subscriber, the importer is queued on the control. With a
						// subscriber, DoWork runs on the calling thread, so Entities is filled
						// before the event fires.
						if (OnImportDone == null)
						{
							_CADMV.StartWork(importer);
						}
						else
						{
							importer.DoWork();
							this.OnImportDone?.Invoke(this, importer.Entities);
						}
					}
					else
					{
						DevExpress.Xpf.Core.DXMessageBox.Show(@"Currently, only .dwg, .dxf files may be imported.", "File type not supported", MessageBoxButton.OK, MessageBoxImage.Warning);
					}
				}
			}

			catch (Exception)
			{
			}
		}

		public RelayCommand ExportCommand
		{
			get
			{
				if (_ExportCmd == null)
				{
					_ExportCmd = new RelayCommand(
						p => OnExport(p),
						p => CanExport(p));
				}
				return _ExportCmd;
			}
		}

		private bool CanExport(object parameter)
		{
			return _CADMV != null;
		}

		private void OnExport(object parameter)
		{
			var wnd = parameter as Window;

			try
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.Filter = "CAD drawings (*.dwg)|*.dwg|Drawing Exchange Format (*.dxf)|*.dxf|3D PDF (*.pdf)|*.pdf";
				saveFileDialog.AddExtension = true;
				saveFileDialog.CheckPathExists = true;

				if (saveFileDialog.ShowDialog(wnd).GetValueOrDefault())
				{
					WriteFileAsync writer = null;
					// FilterIndex is 1-based and follows the filter order: 1 is DWG, 2 is DXF and
					// 3 is PDF.
					switch (saveFileDialog.FilterIndex)
					{
						case 1:
						case 2:

							// If any entity is selected, the selection flag is set so that only
							// the selection is written; otherwise the whole model is written.
							bool exportSelected = _CADMV.Entities.Any(e => e.Selected);

							writer = new WriteAutodesk(new WriteAutodeskParams(_CADMV, null, exportSelected,
								false, 1.0), saveFileDialog.FileName);
							break;
						case 3:
							// The drawing rectangle is inset by 10 on every side of the 595 x 842
							// page: 10 + 575 + 10 = 595 and 10 + 822 + 10 = 842.
							writer = new WritePDF(new WritePdfParams(_CADMV, new Size(595, 842), new Rect(10, 10, 575, 822)), saveFileDialog.FileName);
							break;
					}

					_CADMV.StartWork(writer);
				}
			}

			catch (Exception)
			{
			}
		}

		public RelayCommand ExportTunnelGeometryOnlyCommand
		{
			get
			{
				if (_ExportTunnelGeometryOnlyCmd == null)
				{
					_ExportTunnelGeometryOnlyCmd = new RelayCommand(
						p => OnExportTunnelGeometryOnly(p),
						p => CanExportTunnelGeometryOnly(p));
				}
				return _ExportTunnelGeometryOnlyCmd;
			}
		}

		private bool CanExportTunnelGeometryOnly(object parameter)
		{
			return _CADMV != null;
		}

		private void OnExportTunnelGeometryOnly(object parameter)
		{
			var wnd = parameter as Window;

			try
			{
				// Only Brep solids are collected, and each is converted to a mesh, so no other
				// entity type reaches this export.
				List<Entity> meshs = new List<Entity>();
				foreach (var item in this._CADMV.Entities)
				{
					if (item is Brep)
					{
						Mesh mesh = ((Brep)item).ConvertToMesh(0.0, 0.0, Mesh.natureType.RichSmooth, true);
						meshs.Add(mesh);
					}
				}

				// The meshes go into a separate Model that is not the visible control, so the
				// writer sees only them and _CADMV's entities are not modified.
				Model model = new Model();
				model.InitializeViewports();
				model.Unlock("YOUR-EYESHOT-LICENSE-KEY");
				model.CreateControl();

				// Each mesh is put on the new model's first layer, because the layer names it
				// carried from the original control need not exist in this model.
				foreach (var item in meshs)
				{
					item.LayerName = model.Layers.First().Name;
				}
				model.Entities.AddRange(meshs);
				model.Invalidate();
				// Regen builds the entities' data before a writer reads them.
				model.Entities.Regen();

				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.Filter = "CAD drawings (*.dwg)|*.dwg|Drawing Exchange Format (*.dxf)|*.dxf|3D PDF (*.pdf)|*.pdf";
				saveFileDialog.AddExtension = true;
				saveFileDialog.CheckPathExists = true;

				if (saveFileDialog.ShowDialog(wnd).GetValueOrDefault())
				{
					WriteFileAsync writer = null;
					switch (saveFileDialog.FilterIndex)
					{
						case 1:
						case 2:
							// The selection flag is false here, so every mesh in the new model is
							// written.
							writer = new WriteAutodesk(new WriteAutodeskParams(model, null, false,
								false, 1.0), saveFileDialog.FileName);
							break;
						case 3:
							writer = new WritePDF(new WritePdfParams(model, new Size(595, 842), new Rect(10, 10, 575, 822)), saveFileDialog.FileName);
							break;
					}

					// The write runs on the new model, not on _CADMV.
					model.StartWork(writer);
				}

			}
			catch (Exception)
			{
			}
		}

		#endregion


		public string AboutSVG { get; set; }
		public string CopyImageToClipBoardSVG { get; set; }
		public string ExportAsMeshSVG { get; set; }
		public string ExportSVG { get; set; }
		public string ImportSVG { get; set; }
		public string PageSetupSVG { get; set; }
		public string PrintPreviewSVG { get; set; }
		public string PrintSVG { get; set; }
		public string SaveAsImageSVG { get; set; }
		public string WebsiteSVG { get; set; }
		public string TestSVG { get; set; }
	}
}
