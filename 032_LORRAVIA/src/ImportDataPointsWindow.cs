/*
 * Loads a delimited text file into an editable grid of rows, offers copy, paste, cut, append,
 * insert and delete commands, and hands the result on when the user imports. The constructor reads
 * the file before InitializeComponent and then makes the window its own DataContext, so the grid
 * binds to an already filled DataCollection. Importing copies the whole grid with the grid's copy
 * command, raises ImportAll and then calls Okay.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Alphaleonis.Win32.Filesystem;
using LORRAVIA.UserInterface;
using System.Collections.Generic;
using File = Alphaleonis.Win32.Filesystem.File;

namespace LORRAVIA
{
	/// <summary>
	/// Interaction logic for ImportDataPointsWindow.xaml
	/// </summary>
	public partial class ImportDataPointsWindow : ModelessWindow
	{
		private string _filename = null;
		private List<DataRow> temporaryItems = new List<DataRow>();

		public EventHandler ImportAll = null;

		public ImportDataPointsWindow(Window parent, string filename) : base(parent, true)
		{
			_filename = filename;
			DataCollection = new DelayedObservableCollection<DataRow>();
			ReadFile(_filename);
			InitializeComponent();
			this.DataContext = this;
			DataGridCopyButton.Command = ContentDataGrid.CopyCommand;
			DataGridPasteButton.Command = ContentDataGrid.PasteCommand;
		}

		public DelayedObservableCollection<DataRow> DataCollection { get; set; }
		public String FileContent { get; set; }

		/// <summary>
		/// The file is read twice: once whole into FileContent, then line by line into rows. Both
		/// opens use FileShare.ReadWrite, so a file another program holds open for writing can
		/// still be read.
		/// </summary>
		public void ReadFile(string filename)
		{
			//put entire text into a string so it can be saved to the file 
			using (StreamReader fileI = new StreamReader(File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				FileContent = fileI.ReadToEnd();
			}
			
			//read each line and create an appropriate data target
			using (StreamReader file = new StreamReader(File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				string line = "";
				char[] delimiterChars = { ' ', '\t', ';', ',' };

				line = file.ReadLine();
				while (line != null)
				{
					// Runs of spaces, tabs, semicolons and commas count as one break, so "1.5,
					// 2;3" gives the cells "1.5", "2" and "3" in columns 0 to 2, and a blank line
					// gives an empty row.
					string[] divisions = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

					var temp = new DataRow();
					for (int i = 0; i < divisions.Length; i++)
					{
						temp[i] = divisions[i];
					}
					DataCollection.Add(temp);

					line = file.ReadLine();
				}
			}
		}

		public override void okayButtonHandler(object sender, RoutedEventArgs args)
		{
			base.okayButtonHandler(sender, args);
		}

		private void DataGridLoadingRow(object sender, DataGridRowEventArgs e)
		{
			// Row headers show 1-based positions.
			e.Row.Header = (e.Row.GetIndex() + 1).ToString();
		}

		private void CutButton(object sender, EventArgs args)
		{
			ApplicationCommands.Copy.Execute(null, ContentDataGrid);
			// Cut is a copy to the clipboard followed by deleting the selected rows.
			DeleteRowButton(null, null);
		}

		private void AppendButton(object sender, EventArgs args)
		{
			int toAppend = 0;
			Window win = new RowsToAppendWindow(this);
			win.Closing += (target, a) =>
			{
				RowsToAppendWindow window = target as RowsToAppendWindow;
				// Rows are added only when the dialog closes with a true result; Number says how
				// many blank rows are appended at the end.
				if (window.ModelessResult == true)
				{
					toAppend = window.Number;
					for (int i = 0; i < toAppend; i++)
					{
						DataCollection.Add(new DataRow());
					}
					ContentDataGrid.Items.Refresh();
				}
			};
			win.Show();
		}

		private void InsertAboveButton(object sender, EventArgs args)
		{
			temporaryItems.Clear();
			var locations = ContentDataGrid.GetSelectedRows();
			// With nothing selected the blank row goes at the top; otherwise it is inserted at the
			// first selected row index, above that row.
			if (locations.Count == 0) locations.Add(0);
			if (locations.Count > 0)
			{
				int toAdd = locations[0];
				DataCollection.Insert(toAdd, new DataRow());
				ContentDataGrid.Items.Refresh();
			}
		}

		private void DeleteRowButton(object sender, EventArgs args)
		{
			DataCollection.DeleteIndexedItems(ContentDataGrid.GetSelectedRowsHashSet());
			ContentDataGrid.Items.Refresh();
		}

		private void ImportAllButtonHandler(object sender, RoutedEventArgs e)
		{
			using (new WaitCursor())
			{
				ContentDataGrid.SelectAllCells();
				ContentDataGrid.CopyCommand.Execute(null);
				ContentDataGrid.UnselectAllCells();
			}
			ImportAll?.Invoke(this, new EventArgs());
			Okay();
		}
	}
}
