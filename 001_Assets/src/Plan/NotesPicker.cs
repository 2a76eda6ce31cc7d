/*
 * Creates note cells under the scroll view's content and finds them by sibling position, so an
 * index matches the order shown in the list. NewNote and GetNoteByIndex both search inactive
 * objects, so they work while the panel is hidden.
 */
using System;

using UnityEngine;
using UnityEngine.Assertions;

using UnityEngine.UI;
using TMPro;


namespace Plan
{     
    public class NotesPicker : UnityEngine.MonoBehaviour
    {
        public RectTransform _NoteCellPrefab;
        public ScrollRect _ScrollRect;
        
        void Awake ()
        {
            _ScrollRect = GetComponent<ScrollRect>();
        }
        
        public NoteCell NewNote ()
        {
            var noteCellObject = Instantiate(_NoteCellPrefab, _ScrollRect.content, false);
            return noteCellObject.GetComponentInChildren<NoteCell>(true);   // the panel may be hidden (inactive)
        }
        
        public NoteCell GetNoteByIndex (int idx)
        {
            // Out-of-range indices, including -1, return null. CANotes relies on this null to try
            // a neighbor or to create a new note.
            if (idx < 0 || idx >= _ScrollRect.content.transform.childCount)
                return null;
            try {
                // Children are read in sibling order, and each child's NoteCell is searched in its
                // subtree, inactive objects included.
                var cellCanvas = _ScrollRect.content.transform.GetChild(idx);
                return cellCanvas.GetComponentInChildren<NoteCell>(true);
            }
            catch (IndexOutOfRangeException) {
                return null;
            }                
        }
    }
}
