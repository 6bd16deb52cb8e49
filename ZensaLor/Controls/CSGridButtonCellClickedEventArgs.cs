/*
 * Event data for a click on a grid button cell. The constructor keeps the column, row and cell
 * objects and also copies out the column name, column index, row index and cell value, all behind
 * private setters.
 */
using System;
using System.Windows.Forms;
using ZensaLor.Controls;

namespace ZensaLor.Controls
{
	public class CSGridButtonCellClickedEventArgs : EventArgs
	{
		private string _ColumnName = "";
		private int _RowIndex = -1;
		private int _ColumnIndex = -1;
		private DataGridViewRow _Row;
		private object _CellValue;
		private DataGridViewCell _Cell;
		private DataGridViewColumn _Column;

		public string ColumnName
		{
			get
			{
				return _ColumnName;
			}
			private set
			{
				_ColumnName = value;
			}
		}

		public DataGridViewRow Row
		{
			get
			{
				return _Row;
			}
			private set
			{
				_Row = value;
			}
		}

		public int RowIndex
		{
			get
			{
				return _RowIndex;
			}
			private set
			{
				_RowIndex = value;
			}
		}

		public int ColumnIndex
		{
			get
			{
				return _ColumnIndex;
			}
			private set
			{
				_ColumnIndex = value;
			}
		}

		public object CellValue
		{
			get
			{
				return _CellValue;
			}
			private set
			{
				_CellValue = value;
			}
		}

		public DataGridViewCell Cell
		{
			get
			{
				return _Cell;
			}
			private set
			{
				_Cell = value;
			}
		}

		public DataGridViewColumn Column
		{
			get
			{
				return _Column;
			}
			private set
			{
				_Column = value;
			}
		}

		/// <summary>
		/// All three arguments must be non-null, since their members are read here. CellValue is
		/// the cell's Value at construction, so assigning a new value to the cell later does not
		/// change it.
		/// </summary>
		public CSGridButtonCellClickedEventArgs(DataGridViewColumn column, DataGridViewRow row, DataGridViewCell celda)
		{
			Column = column;
			Row = row;
			Cell = celda;
			ColumnName = column.Name;
			ColumnIndex = column.Index;
			RowIndex = row.Index;
			CellValue = celda.Value;
		}
	}
}
