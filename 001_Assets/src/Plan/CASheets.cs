/*
 * Connects the sheet table to the channel: it finds the TableView among its children in Awake,
 * starts the table's sync when the channel starts, and cancels that sync before the base class
 * closes the channel.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Assertions;
using TMPro;
using SimpleFileBrowser;


using DrabeTo;
using DrabeTo.Repo;
using Plan.Cmdr;
using SLS.Widgets.Table;


namespace Plan
{
    public class CASheets : ChAdapter
    {
        TableView _table;

        void Awake ()
        {
            _table = GetComponentInChildren<TableView>();
        }

        public override void OnChannelStart ()
        {
            base.OnChannelStart();
            // No subpath is passed, so the table syncs under its default "sheet0" node.
            _table.StartSync("Alice");
        }
        protected override void OnChannelClosing ()
        {
            _table.CancelSync();
            base.OnChannelClosing();
        }
    }
}
