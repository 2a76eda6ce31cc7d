using UnityEngine;
using UnityEngine.UI;

using TMPro;

using Plan.Common;

namespace Plan.Cmdr
{

/// <summary>
/// MonoBehavior that overrides <c>CellSection</c> to allow editing <c>string</c> values.
/// </summary>

public class TextEditSection : CellSection
{	[SerializeField] TMP_InputField	_input;

	RectTransform _inputRect;
	
	public override CellSectionID SectionID				=> CellSectionID.TextEditSection;

 	/// <summary>
 	/// Caches _inputRect, which DoLayout uses, so this has to run before the first layout.
 	/// </summary>
 	public override void ApplyTheme(LayoutInfoIN IN)
	{	if(_inputRect == null)
			_inputRect = _input.transform as RectTransform;
			
		IN.Theme.ApplyFont(UIPropID.CellSubtitleStyle, null, _input);
 	}

	
	public override void ApplyItemToCell(CmdrItem item, ItemCell cell, LayoutInfoIN IN)
	{	CmdrTextEdit	textEdit = null;
	
		// Precondition: the item or one of its ancestors is a CmdrTextEdit; the item itself is
		// checked first.
		while(item != null)								// find settings for this cell in hierarchy
		 { textEdit = item as CmdrTextEdit;
		   if(textEdit != null)
			  break;
		   item = item.ParentItem;
		 }

		_input.text = textEdit.ContentText;
		_input.characterLimit = textEdit.CharLimit;
		_input.lineLimit = textEdit.LineLimit;
		_input.lineType = textEdit.IsMultiLine ? TMP_InputField.LineType.MultiLineNewline : TMP_InputField.LineType.SingleLine;
	}

	void OnEnable()										// select input field on visible so user can start typing
	{ DrabeTo.Runtime.EnqueueAction(() => { _input?.Select(); }, 0.1f);	
	}

	public override void DoLayout(LayoutInfoIN IN, ref float ioCellHeight)
	{	float y = ioCellHeight;
		float h = _input.preferredHeight;
	
		// Example: a 20-point font gives a minimum height of 30.
		h = Mathf.Max(h, 1.5f * _input.pointSize);					// has got to be at least one line tall

		// Placed below the content laid out so far; e.g. an incoming height of 40 and h of 30
		// occupy 40 to 70, and the cell height becomes 70.
		_inputRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, y, h);

		// Example: a cell 300 wide with insets of 12 on each side gives 276.
		float w = IN.CellWidth - IN.Inset.L - IN.Inset.R;
		_inputRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, IN.Inset.L, w);

		ioCellHeight += h;
	}
	
	public override void ExportContent(CellContent content)
	{	content.str = _input.text;
	}
}



}  // ns Plan.Cmdr
