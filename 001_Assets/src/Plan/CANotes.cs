/*
 * Keeps a list of notes in step with a node store synced under the channel's "notes" path, and
 * edits the selected note in one text field. The store reports note nodes through OnNodeChanged
 * and OnNodeRemoved. Those calls create, update or destroy NoteCell entries in the picker, tracked
 * by keypath in _notes. Edits are debounced: each change restarts a three-second countdown in
 * Update, which then calls PushCurrentEdits to write a new node revision. Switching notes or
 * closing the channel pushes pending text first, so typed text is not lost.
 */
using System.Collections.Generic;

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
    public class CANotes : ChAdapter, INodeProtocol
    {
        const string kNotesPath = "notes";
        public TMP_InputField _Editor;
        public Image _EditorBack;
        public Color _noteBackColor;
        public Color _noteSelectedColor;
        public NotesPicker _notesPicker;
        public NodeStore _nodeRoot;
        /// <summary>
        /// Maps each note node's keypath to its list cell. Awake makes it case-sensitive, so
        /// keypaths that differ only in letter case are separate entries.
        /// </summary>
        SuperTrie<NoteCell> _notes;
        NoteCell _curNote;
        float _noteCheckTimer;
        /// <summary>
        /// A sentinel far below zero that means no save is pending. The timer starts at 0, so the
        /// first Update pushes once (which writes nothing while the editor is empty and no note is
        /// selected) and then goes idle.
        /// </summary>
        const float kNoTimerSet = -100e6f;
        const float kNoteSaveDelay = 3f;
        void Awake ()
        {
            _notes = new SuperTrie<NoteCell>(SuperTrieOpts.kCaseSensitive);
            _Editor.onValueChanged.AddListener(OnEdit);
        }
        public override void OnChannelStart ()
        {
            base.OnChannelStart();
            _nodeRoot = new NodeStore(this);
            // Notes sync under "notes" beneath the channel root, and the store calls back into
            // this object.
            _nodeRoot.StartSync(ChRoot, kNotesPath);
        }
        /// <summary>
        /// Pending editor text is pushed before the sync is cancelled and the store is dropped,
        /// because PushCurrentEdits writes through _nodeRoot.
        /// </summary>
        protected override void OnChannelClosing  ()      { PushCurrentEdits(); _nodeRoot?.CancelSync(); _nodeRoot = null; base.OnChannelClosing(); }
        public void CancelSync ()
        {
        }
        public KeypathScope NodeScope => KeypathScope.ShallowAndDeep;

        public virtual bool OnNodeEvent (NodeEvent nodeEvent)
        {
            if (nodeEvent.EventID == NodeEventID.SyncComplete)
                LayoutRebuilder.ForceRebuildLayoutImmediate(_notesPicker._ScrollRect.content);
            return false;
        }
        public void OnNodeChanged (NodeStore sender, Node node)
        {
            // Nodes of any other type are ignored.
            if (node.IsTypeOf("plan/node/note"))
            {
                NoteCell noteCell;
                _notes.TryGetValue(node.Keypath, out noteCell);
                // The first report of a keypath creates a cell, and later reports update that same
                // cell.
                if (noteCell == null)   {
                    noteCell = _notesPicker.NewNote();
                    _notes.Put(node.Keypath, noteCell);
                }
                noteCell.OnNodeUpdate(node);
                
                // When nothing is selected, the first note reported becomes current. This is also
                // how a note created by SwitchToNote(int) or PushCurrentEdits gets selected.
                if (_curNote == null) {                              
                    SwitchToNote(noteCell);
                }
            }
        }
        public bool OnNodeRemoved (string nodeKeypath, bool removeAll)
        {
            if (_notes.TryGetValue(nodeKeypath, out NoteCell noteCell))
            {
                _notes.Remove(nodeKeypath);
                int selfIndex = -1;
                // The sibling index is read before the cell is detached, while it still marks the
                // removed slot.
                if (noteCell == _curNote)
                    selfIndex = noteCell._cellGroup.GetSiblingIndex();
                
                GameObject noteCellObject = noteCell._cellGroup.gameObject;
                noteCellObject.SetActive(false);
                noteCellObject.transform.SetParent(null, false);     // no longer among the notes, though destroyed only at the frame's end
                Destroy(noteCellObject);

                // Selects the cell that moved into the slot, or else the one before it. Example:
                // with cells A, B, C and B current and removed, selfIndex is 1 and C, now at 1, is
                // selected. If C was current (index 2), nothing is at 2, so B is selected. If no
                // cells remain, SwitchToNote(null) leaves nothing selected.
                if (selfIndex >= 0) {
                    _Editor.text = "";
                    _curNote = null;                                  // gone: nothing of it to save
                    SwitchToNote(_notesPicker.GetNoteByIndex(selfIndex) ?? _notesPicker.GetNoteByIndex(selfIndex - 1));
                }
            }
            return false;
        }
        public void CreateNewNote (string text="")
        {
            Node node = new Node();
            node.TypeID = "plan/node/note";
            // The new note's id is appended to the store's root keypath. Its cell appears only
            // when the store reports the node through OnNodeChanged.
            node.SetKeypath(_nodeRoot.NodeURI.Keypath, Util.NewGuidBase64u());
            node.Text = text;
            _nodeRoot?.PutNode(node);
        }
        public void DeleteCurrentNote ()
        {
            DeleteNote(null, true);
        }
        /// <summary>
        /// A null note means the current note, and nothing happens if there is none.
        /// </summary>
        public void DeleteNote (NoteCell note=null, bool confirmDelete=true)
        {
            if (note == null)
                note = _curNote;
            if (note == null)
                return;
            // With confirmation, the cell is invoked as an actor. NoteCell's root menu is a
            // confirmation whose Delete item calls back here with confirmDelete false.
            if (confirmDelete)
            {
                note.InvokeActor();
                return;
            }
            // A removal revision of the node is written. The cell itself is destroyed in
            // OnNodeRemoved, not here.
            Node node = Node.RemoveNodeRev(note._node, true);
            _nodeRoot.PutNode(node);
            // Clearing the editor and the selection keeps a later PushCurrentEdits from writing
            // the removed note's text as a new revision.
            if (_curNote == note) {
                _Editor.text = "";    
                _curNote = null;
            }
        }
        public void SwitchToNote (int idx=-1)
        {
            // A negative idx keeps the current note; a non-negative idx, or having no current
            // note, looks the note up by picker position. If that finds nothing (idx -1 with no
            // selection, or an index out of range), an empty note is created and becomes current
            // when the store reports it.
            NoteCell note = _curNote;
            if (idx >= 0 || note == null)
                note = _notesPicker.GetNoteByIndex(idx);
            if (note == null) {
                CreateNewNote("");
                return;
            }
            SwitchToNote(note);
        }
        public void SwitchToNote (NoteCell note, bool saveCurrent = true)
        {
            if (_curNote != note) {
                // The outgoing note's edits are saved before the editor text is replaced;
                // otherwise they would be lost.
                if (saveCurrent && _curNote != null)
                    PushCurrentEdits();
                
                if (_curNote != null)
                    _curNote.Image.color = _noteBackColor;
                _curNote = note;
                if (_curNote != null) {
                    _curNote.Image.color = _noteSelectedColor;
                    // Setting the text fires onValueChanged and so OnEdit, which restarts the save
                    // timer. The later push finds the text unchanged and writes nothing.
                    _Editor.text = _curNote?._node.Text ?? "";
                }
            }
        }
        public void PushCurrentEdits (bool autoCreate = true)
        {
            string text = _Editor.text;
            Node node_prime = null;
            // With no note selected, non-empty text becomes a new note rather than being dropped.
            // Empty text, or autoCreate false, does nothing.
            if (_curNote == null) {
                if (autoCreate && text.Length > 0) {
                    CreateNewNote(text);
                    return;
                }
            }
            else if (text != _curNote._node.Text) {
                node_prime = Node.NewRev(_curNote._node);
                node_prime.Text = text;
                _nodeRoot?.PutNode(node_prime);
            }
        }
        protected void Update ()
        {
            // The debounce countdown uses unscaled time, so the game's time scale does not stretch
            // the delay. Example: keys at 0s and 1s each reset the timer to 3, so the push happens
            // at about 4s and the timer returns to the sentinel.
            if (_noteCheckTimer > kNoTimerSet)
            {
                _noteCheckTimer -= Time.unscaledDeltaTime;
                if (_noteCheckTimer <= 0.0f) {
                    PushCurrentEdits();
                    _noteCheckTimer = kNoTimerSet;
                }
            }
        }
        public void OnEdit (string text)
        {
            // Each change restarts the full delay instead of saving at once.
            _noteCheckTimer = kNoteSaveDelay;
        }
    }
}
