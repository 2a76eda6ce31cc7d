/*
 * Shows message items in a recycling OSA list with rows of variable height. TalkSA binds each
 * TalkItem to a TalkCellViews row. Row height is measured by enabling the row's ContentSizeFitter
 * only while a rebuild is pending. The fitter is turned off again in
 * OnItemHeightChangedPreTwinPass once the height is known. The per-item HasPendingSizeChange flag
 * carries the need to re-measure across recycling, and a viewport size change sets it on every
 * item.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.Util;
using Com.TheFallenGames.OSA.CustomParams;
using Com.TheFallenGames.OSA.DataHelpers;

using frame8.Logic.Misc.Other.Extensions;

using Plan.Common;


namespace Plan {
//-------------------------------------------------------------------------------------------------
public class TalkCellViews : BaseItemViewsHolder {
	public TextMeshProUGUI			content;
	public TextMeshProUGUI			info;
	public Image					chGlyph;

	public ContentSizeFitter		CSF { get; private set; }

	//---------------------------------------------------------------------------------------------
	public override void CollectViews() {
		base.CollectViews();
		// The fitter sits on the row root; the text and glyph are found by fixed child paths, so
		// the prefab must contain those names.
		this.CSF = root.GetComponent<ContentSizeFitter>();
		root.GetComponentAtPath("VFitter/contentText", out content);
		root.GetComponentAtPath("VFitter/infoText", out info);
		root.GetComponentAtPath("chGlyph", out chGlyph);
	}

	//---------------------------------------------------------------------------------------------
	public override void MarkForRebuild() {
		base.MarkForRebuild();
		// Enabling the fitter lets the next layout pass measure the row; the null check allows
		// prefabs without one.
		if (this.CSF)
			this.CSF.enabled = true;
	}

	//---------------------------------------------------------------------------------------------
	public static string GetRandomTextBody (int minLen=0, int maxLen=System.Int32.MaxValue) {
		// Random.Range with ints excludes the maximum, so minLen 10 and maxLen 20 give a prefix of
		// 10 to 19 characters; the default maxLen is capped at the text length.
		return LOREM_IPSUM.Substring(0, UnityEngine.Random.Range(minLen, Mathf.Min(maxLen, LOREM_IPSUM.Length)));
	}

	//---------------------------------------------------------------------------------------------
	public void resetContent(TalkItem inData, BaseParamsWithPrefab inParams) {
		// Copies the glyph tint, body and info text from the item onto the row.
		this.chGlyph.color = inData.color;
		this.content.text = inData.body;
		this.info.text = inData.info;
	}
	public const string LOREM_IPSUM = "Lorem Ipsum is simply dummy text of the printing and typesetting industry. Lorem Ipsum has been the industry's standard dummy text ever since the 1500s, when an unknown printer took a galley of type and scrambled it to make a type specimen book. It has survived not only five centuries, but also the leap into electronic typesetting, remaining essentially unchanged. It was popularised in the 1960s with the release of Letraset sheets containing Lorem Ipsum passages, and more recently with desktop publishing software like Aldus PageMaker including versions of Lorem Ipsum.";
}


//-------------------------------------------------------------------------------------------------
public class TalkSA : OSA<BaseParamsWithPrefab, TalkCellViews> {
	public SimpleDataHelper<TalkItem> Data { get; private set; }

	//---------------------------------------------------------------------------------------------
	protected override void Start() {
		// Data is null until Start; it is created before base.Start so it exists once the adapter
		// initializes.
		Data = new SimpleDataHelper<TalkItem>(this, paginateInChunks:true);

		base.Start();
	}

	#region OSA implementation
	//---------------------------------------------------------------------------------------------
	protected override TalkCellViews CreateViewsHolder(int inIndex) {
		var instance = new TalkCellViews();
		// Each holder is built from the prefab and parented to the content container.
		instance.Init(_Params.ItemPrefab, _Params.Content, inIndex);
		
		return instance;
	}


	//---------------------------------------------------------------------------------------------
	protected override void OnItemHeightChangedPreTwinPass(TalkCellViews cell) {
		base.OnItemHeightChangedPreTwinPass(cell);
		// Height has now been measured, so the flag is cleared and the fitter disabled; otherwise
		// every later bind would re-measure.
		this.Data.List[cell.ItemIndex].HasPendingSizeChange = false;
		cell.CSF.enabled = false;
	}

	//---------------------------------------------------------------------------------------------
	protected override void UpdateViewsHolder(TalkCellViews ioCell) {
		var model = this.Data[ioCell.ItemIndex];

		// This is where the magic happens. Associate your data with the UI in the method below
		ioCell.resetContent(model, _Params);

		//allows sizes to be resolved.  after twin pass, enabled to false in OnItemHeightChangedPreTwinPass
		if (ioCell.CSF.enabled) {
			// Ordinary binds keep the fitter off so a recycled row does not measure itself.
			ioCell.CSF.enabled = false;
		}
		if (model.HasPendingSizeChange) {
			// Only items marked as pending get a new measuring pass.
			this.ScheduleViewsHolderForRebuild(ioCell);
		}
	}

	//---------------------------------------------------------------------------------------------
	protected override void OnItemIndexChangedDueInsertOrRemove(TalkCellViews ioCell, int oldIndex, bool wasInsert, int removeOrInsertIndex) {
		base.OnItemIndexChangedDueInsertOrRemove(ioCell, oldIndex, wasInsert, removeOrInsertIndex);

		var model = this.Data[ioCell.ItemIndex];

		// Update the view itself, to reflect eventual changes in the index-dependent fields (like background color or text)
		ioCell.resetContent(model , _Params);
		// A row moved by an insert or removal is always re-measured, whether or not its item is
		// flagged.
		this.ScheduleViewsHolderForRebuild(ioCell);
	}
	#endregion

	//---------------------------------------------------------------------------------------------
	protected override void RebuildLayoutDueToScrollViewSizeChange ()
	{
		foreach (var item in this.Data) {
			// A new viewport size can change text wrapping, so every item is flagged before the
			// base rebuild rebinds the visible rows.
			item.HasPendingSizeChange = true;
		}
		base.RebuildLayoutDueToScrollViewSizeChange ();
	}
	

	//---------------------------------------------------------------------------------------------
	protected override void OnBeforeRecycleOrDisableViewsHolder(TalkCellViews inRecycleBinOrVisible, int newItemIndex)
	{
		base.OnBeforeRecycleOrDisableViewsHolder(inRecycleBinOrVisible, newItemIndex); //IMPORTANT
	}

	//-------------------------------------------------------------------------------------------------
	void ScheduleViewsHolderForRebuild(TalkCellViews ioCell) {
		ioCell.MarkForRebuild();
		// Forces a twin pass so the marked row is measured even if visibility did not change.
		base.ScheduleComputeVisibilityTwinPass (force:true);
	}



	//-------------------------------------------------------------------------------------------------
	public void AddItemsAt (int index, IList<TalkItem> items) {
		this.Data.InsertItems(index, items);
	}

	//-------------------------------------------------------------------------------------------------
	public void RemoveItemsFrom(int index, int count) {
		this.Data.RemoveItems(index, count);
	}

	//-------------------------------------------------------------------------------------------------
	public void SetItems(IList<TalkItem> items) {
		// Replaces the whole list contents.
		this.Data.ResetItems(items);
	}
}

}  // Plan
