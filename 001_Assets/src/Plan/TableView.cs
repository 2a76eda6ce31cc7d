/*
 * A spreadsheet-style table with a row-number column and four input columns A to D over 100 rows,
 * synced through a node store. A local edit writes a "plan/node/cell" node at the store root plus
 * "/0" row "/0" column. A cell node reported by the store has its row and column parsed back from
 * its keypath and its text written into the table data. The render engine starts on the first
 * Update after Start and again after each re-enable.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using TMPro;

using SLS.Widgets.Table;
using DrabeTo.Repo;
using Plan.Cmdr;


namespace Plan
{
    public class TableView : UnityEngine.MonoBehaviour, INodeProtocol
    {
        TMP_InputField _editField;
        CASheets _CA;
        SLS.Widgets.Table.Table _table;
        public SLS.Widgets.Table.Table Table { get { return _table; } }

        /// <summary>
        /// Maps each row's generated uid to its 1-based row number.
        /// </summary>
        Dictionary<string, int> _rowLookup = new Dictionary<string, int>();
        /// <summary>
        /// Holds the last node written by each local edit, keyed by cell keypath.
        /// </summary>
        Dictionary<string, Node> _cellLookup = new Dictionary<string, Node>();
        bool _needsRenderStart;

        const string kSheetNodeID = "sheet0";
        public NodeStore _sheetRoot;

        void Awake ()
        {
            _table = GetComponent<SLS.Widgets.Table.Table>();
            _CA = GetComponentInParent<CASheets>();
        }
        
        void Start ()
        {
            MakeDefaults.Set();
            _table.ResetTable();
            _table.AddTextColumn();
            _table.AddInputColumn(OnInputFieldChange, "A");
            _table.AddInputColumn(OnInputFieldChange, "B");
            _table.AddInputColumn(OnInputFieldChange, "C");
            _table.AddInputColumn(OnInputFieldChange, "D");
            _table.Initialize(OnTableSelected);
            
            int nColumns = _table.columns.Count;
            // Builds 100 rows, each with a new uid. The first element is the row number in blue,
            // and the rest are empty, one per input column. Row i is stored at data[i-1].
            for (int i = 1; i <= 100; i++) {
                string rowRefID = Util.NewGuidBase64u();
                _rowLookup[rowRefID] = i;
                Datum datum = Datum.Body(rowRefID);
                        
                datum.elements.Add(i.ToString());
                for (int j = 1; j < nColumns; j++) {
                    datum.elements.Add("");
                }
                datum.elements[0].color = new Color(0.0f, 0.5f, 1.0f);
                _table.data.Add(datum, true);
            }
            _needsRenderStart = true;
        }
        
        void OnTableSelected (Datum datum, Column column)
        {
            if (column != null)
                column.idx.ToString();
        }
        public void HandleClearSelectionClick ()
        {
            _table.lastSelectedDatum = null;
            
        }
        protected void OnDisable ()
        {
            // Update does not run while the component is disabled, so this flag makes the render
            // engine start again on the first Update after re-enabling.
            _needsRenderStart = true;
        }
        public void Update ()
        {
            // Tab moves the selection one column to the right.
            if (Input.GetKeyDown(KeyCode.Tab))
                _table.MoveSelectionRight();
            if (_needsRenderStart)
            {
                _needsRenderStart = false;
                _table?.StartRenderEngine();
            }
        }
        
        private void OnInputFieldChange (Datum inRow, Column inCol, string oldVal, string newVal)
        {
            // Example: row 12, column index 3 gives "<root>/012/03". OnNodeChanged parses these
            // digits back.
            string cellKeypath = $"{_sheetRoot.NodeURI.Keypath}/0{_rowLookup[inRow.uid]}/0{inCol.idx}";
            _cellLookup.TryGetValue(cellKeypath, out Node node);

            Node node_new = Node.NewRev(node);
            node_new.TypeID = "plan/node/cell";
            node_new.Text = newVal;
            // Without an earlier node, the new revision gets the computed keypath.
            if (node == null)
                node_new.Keypath = cellKeypath;
            // Remembered so the next edit of the same cell builds on this revision.
            _cellLookup[node_new.Keypath] = node_new;

            _sheetRoot.PutNode(node_new);
        }

        public void StartSync (string memberID, string subKeypath = null)
        {
            _sheetRoot = new NodeStore(this);
            // A null subpath syncs under "sheet0".
            _sheetRoot.StartSync(_CA.ChRoot, subKeypath ?? kSheetNodeID);
        }
        public void CancelSync ()
        {
            _sheetRoot?.CancelSync();
            _sheetRoot = null;
        }
        public KeypathScope NodeScope => KeypathScope.ShallowAndDeep;

        public virtual bool OnNodeEvent (NodeEvent nodeEvent)
        {
            return false;
        }

        public void OnNodeChanged (NodeStore sender, Node node)
        {
            if (node.IsTypeOf("plan/node/cell"))
            {
                string cellKeyPath = node.Keypath;   
                // Scans the keypath from right to left. Digits build a number with growing powers
                // of ten, the first '/' closes the column and the second closes the row, and the
                // leading '0' adds nothing. Example: "/012/03" reads 3 then 0, so the column is 3;
                // then 2, 1, 0 give row 12.
                int rowIdx = -1, colIdx = -1, pow10 = 1, itemVal = 0;
                for (int i = cellKeyPath.Length-1; i > 0; i--)
                {
                    char ch = cellKeyPath[i];
                    if (ch >= '0' && ch <= '9') {
                        itemVal += pow10 * (ch - '0');
                        pow10 *= 10;
                    }
                    else if (ch == '/') {
                        if (colIdx < 0) {
                            colIdx = itemVal;
                            itemVal = 0;
                            pow10 = 1;
                        }
                        else if (rowIdx < 0) {
                            rowIdx = itemVal;
                            break;
                        }
                    }
                }
                // Both must be positive, so row 0 and column 0 (the row-number column) are
                // skipped. Row n writes data[n-1], and the column index is the element index.
                if (rowIdx > 0 && colIdx > 0) {
                    _table.data[rowIdx-1].elements[colIdx].value = node.Text;
                }
            }
        }
        public bool OnNodeRemoved (string nodeKeypath, bool removeAll)
        {
            return false;
        }
    }
}
