/*
 * Grid view model for multi-section path points, filled either from 3D points shifted by a global
 * offset or from a delimited text file. LoadPointsFromFile shows a CSV import dialog, then reads X
 * and Y from the columns the user mapped, replaces the collection and asks the plot to refresh.
 */
using LORRAVIA.IO.CSV;
using LORRAVIA.CSVControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using devDept.Geometry;
using LORRAVIA;

namespace LORRAVIA
{
	public class MultiSectionPathPointsDataGridViewModel : GenericPlainPointsDataGridUserControlViewModel<MultiSectionPoint>
	{
		private Point3D _global_offset;

		public MultiSectionPathPointsDataGridViewModel(Dictionary<string, Tuple<string, int, bool>> columns,
			DelayedObservableCollection<MultiSectionPoint> data_points, string title, Point3D global_offset) : base(data_points, columns, title, true,
				 "Text Files(*.txt, *.csv, *.xyz)|*.txt;*.csv;*.xyz|All Files (*.*)|*.*", false) {
			_global_offset = global_offset;
		}

		public void SetPoints(List<Point3D> pts) {
			points.Clear();

			foreach (Point3D pt in pts) 
			{
				// Only X and Y are kept: (1, 2, 3) with offset (10, 0, 0) becomes X 11, Y 2.
				points.Add(new MultiSectionPoint(pt + _global_offset));
			}
		}

		public override void LoadPointsFromFile(string file_name)
		{
			// The first two configured column names are mapped to X and Y below, so at least two
			// columns are needed.
			string[] data_column_names = column_types.Values.Select(t => t.Item1).ToArray();

			CSVImporterConstructor import = new CSVImporterConstructor(file_name, 1, data_column_names);

			import.ValidationRules.Add(CSVImporterConstructor.DoubleOnlyRule);

			RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(import);

			// Cancelling the dialog leaves the current points unchanged.
			if (!import.DialogResult) { return; }

			ReadCSVDataAsPoint<PointXY> reader = new ReadCSVDataAsPoint<PointXY>(file_name, 2, batch_size: 100, max_lines: int.MaxValue);

			reader.SetDelimiters(import.Delimiters);
			reader.AssignColumnToX(import.GetColumnIndex(data_column_names[0]));
			reader.AssignColumnToY(import.GetColumnIndex(data_column_names[1]));
			reader.NumberOfLinesToSkip = import.RowsToSkip;

			List<PointXY> values = new List<PointXY>();

			reader.GetDataFromFile(values);

			// File values are stored as read, without the global offset that SetPoints adds.
			DelayedObservableCollection<MultiSectionPoint> tempP = points;
			tempP.Clear();
			foreach (PointXY pt in values)
			{
				MultiSectionPoint point1 = new MultiSectionPoint();
				point1.X = pt.X;
				point1.Y = pt.Y;
				tempP.Add(point1);
			}

			RefreshPlot?.Invoke();
		}
	}
}
