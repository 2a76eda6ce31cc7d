// Stand-in for the SLS Widgets Table store asset: a table of rows (Datum) and columns (text or input). Nothing is drawn;
// `text` tells what a person would read in it.
// One cell is selected (Initialize selects the first input cell; MoveSelectionRight moves on, row by row); typing into the
// table's object (`type PATH TEXT`) edits the selected input cell and calls its column's change callback.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SLS.Widgets.Table
{
	public class Element
	{
		public string value;
		public Color color = Color.white;
	}

	public class Elements : List<Element>
	{
		public void Add(string value) => Add(new Element { value = value });
	}

	public class Datum
	{
		public string uid;
		public readonly Elements elements = new Elements();
		/// <summary>A body row with the given unique id.</summary>
		public static Datum Body(string uid) => new Datum { uid = uid };
	}

	public class Column
	{
		public int idx;
		public string header;
		internal Action<Datum, Column, string, string> onInputChange;
		internal bool isInput => onInputChange != null;
	}

	public class Data : List<Datum>
	{
		/// <summary>Adds a row; rendering waits for the table's render engine when deferRender is set.</summary>
		public void Add(Datum datum, bool deferRender) => Add(datum);
	}

	/// <summary>The table's default look; nothing is drawn here, so there is nothing to set.</summary>
	public static class MakeDefaults
	{
		public static void Set() { }
	}

	public class Table : MonoBehaviour
	{
		public readonly List<Column> columns = new List<Column>();
		public readonly Data data = new Data();
		public Datum lastSelectedDatum;
		Column _selectedColumn;
		Action<Datum, Column> _onSelected;
		bool _rendering;

		static Table()
		{
			var next = Keyboard.TypeInto;
			Keyboard.TypeInto = (go, typed) => {
				var table = go.GetComponent<Table>();
				if (table == null) return next?.Invoke(go, typed) ?? false;
				return table.typeIntoSelected(typed);
			};
		}

		public void ResetTable()
		{
			columns.Clear();
			data.Clear();
			lastSelectedDatum = null;
			_selectedColumn = null;
			_rendering = false;
		}

		public Column AddTextColumn(string header = null) => addColumn(header, null);
		public Column AddInputColumn(Action<Datum, Column, string, string> onChange, string header = null) => addColumn(header, onChange);
		Column addColumn(string header, Action<Datum, Column, string, string> onChange)
		{
			var c = new Column { idx = columns.Count, header = header, onInputChange = onChange };
			columns.Add(c);
			return c;
		}

		public void Initialize(Action<Datum, Column> onSelected) => _onSelected = onSelected;

		/// <summary>What is seen: the filled input cells by column header and row label (e.g. "A1=x"), then the selected cell.</summary>
		public string text
		{
			get {
				var sb = new System.Text.StringBuilder();
				if (!_rendering) return "";
				foreach (var d in data)
					foreach (var c in columns)
						if (c.isInput && !string.IsNullOrEmpty(d.elements[c.idx].value)) sb.Append(cellName(d, c)).Append('=').Append(d.elements[c.idx].value).Append("  ");
				if (lastSelectedDatum != null && _selectedColumn != null) sb.Append("selected ").Append(cellName(lastSelectedDatum, _selectedColumn));
				return sb.ToString();
			}
		}
		static string cellName(Datum d, Column c) => c.header + d.elements[0].value;

		/// <summary>Starts showing the rows; the first input cell is selected.</summary>
		public void StartRenderEngine()
		{
			_rendering = true;
			if (lastSelectedDatum == null && data.Count > 0) select(data[0], columns.Find(c => c.isInput));
		}

		/// <summary>Selects the next input cell to the right, or the first of the next row.</summary>
		public void MoveSelectionRight()
		{
			if (data.Count == 0) return;
			int row = lastSelectedDatum != null ? data.IndexOf(lastSelectedDatum) : -1;
			int col = row >= 0 && _selectedColumn != null ? _selectedColumn.idx : -1;
			if (row < 0) row = 0;
			for (int n = 0; n < data.Count * columns.Count; n++) {
				if (++col >= columns.Count) { col = 0; row = (row + 1) % data.Count; }
				if (columns[col].isInput) { select(data[row], columns[col]); return; }
			}
		}

		void select(Datum datum, Column column)
		{
			lastSelectedDatum = datum;
			_selectedColumn = column;
			_onSelected?.Invoke(datum, column);
		}

		bool typeIntoSelected(string typed)
		{
			if (!_rendering || lastSelectedDatum == null || _selectedColumn == null || !_selectedColumn.isInput) return false;
			var cell = lastSelectedDatum.elements[_selectedColumn.idx];
			string old = cell.value;
			cell.value = typed;
			_selectedColumn.onInputChange(lastSelectedDatum, _selectedColumn, old, typed);
			return true;
		}
	}
}
