/*
 * One entry in the notes list. It shows a note's first line and revision time, selects the note in
 * the enclosing CANotes when pressed, and offers a delete confirmation as its root menu. CANotes
 * feeds it nodes through OnNodeUpdate, and the confirmation calls back into CANotes.DeleteNote.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;

using UnityEngine.UI;
using TMPro;

using DrabeTo;
using DrabeTo.Repo;
using Plan.Cmdr;


namespace Plan
{
    public class NoteCell : VisorActor
    {
        public RectTransform _cellGroup;  
        public TextMeshProUGUI _summary;
        public TextMeshProUGUI _info;
        public Node _node;

        protected override void Awake ()
        {
            // The root menu provider is set to the delete confirmation before base.Awake runs.
            GetRootMenu = deleteNoteMenu;

            // The parent transform is the object the picker instantiates and CANotes destroys on
            // removal.
            _cellGroup   = transform.parent as RectTransform;
            base.Awake();
        }
        public void OnNodeUpdate (Node node)
        {
            _node = node;
            // The summary is the first line of the text, limited through FirstLine(60). Empty text
            // shows an italic placeholder using rich-text tags.
            string firstLine = node.Text.FirstLine(60);
            if (firstLine.Length == 0)
                firstLine = "<i>empty</i>";
            _summary.text = firstLine;
            _info.text = node.RevTimeString;
            // The group is activated on every update.
            _cellGroup.gameObject.SetActive(true);
        }
        public override void OnVisorPress ()
        {
            // Pressing selects this note in the nearest CANotes, which first saves the edits of
            // the previously selected note.
            GetComponentInParent<CANotes>().SwitchToNote(this);
        }

        CmdrRoot deleteNoteMenu ()
        {
            CmdrRoot root = new CmdrRoot();  {{
                root.Title = "Confirm Delete";
                
                root.AddItem("", null, CellTypeID.StdCell).Subtitle = "Permanently delete this note?";
                
                root.AddItem("Delete", "button/proceed", CellTypeID.ButtonCell)
                    .BindInvoke((ref CmdrEvent evt) =>
                        {
                            // confirmDelete false makes DeleteNote write the removal instead of
                            // reopening this menu. The menu context is then closed.
                            GetComponentInParent<CANotes>().DeleteNote(this, false);
                            root.Ctx.CloseCtx();
                        }, 0);
            }}
            return root;
        }
    }
}
