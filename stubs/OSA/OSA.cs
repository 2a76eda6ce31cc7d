// Stand-in for the OSA (Optimized ScrollView Adapter) store asset: OSA<TParams, TItemViewsHolder>, BaseItemViewsHolder,
// BaseParamsWithPrefab and SimpleDataHelper<T>. Not virtualized: every item has its views holder (an instance of
// the item prefab under Content), made, updated and reindexed as the data changes; nothing is scrolled on screen.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Com.TheFallenGames.OSA.Util;

namespace Com.TheFallenGames.OSA.Util
{
	/// <summary>What a data helper tells its adapter.</summary>
	public interface IOSA
	{
		void ResetItems(int count);
		void InsertItems(int index, int count);
		void RemoveItems(int index, int count);
	}
}

namespace Com.TheFallenGames.OSA.CustomParams
{
	[Serializable]
	public class BaseParamsWithPrefab
	{
		public RectTransform Content;
		public RectTransform ItemPrefab;
	}
}

namespace Com.TheFallenGames.OSA.Core
{
	public abstract class BaseItemViewsHolder
	{
		public RectTransform root;
		public int ItemIndex;
		internal bool rebuildPending;

		/// <summary>Instantiates the prefab under the parent as this holder's root and collects its views.</summary>
		public void Init(RectTransform rootPrefab, RectTransform parent, int itemIndex)
		{
			root = UnityEngine.Object.Instantiate(rootPrefab.gameObject, parent, false).GetComponent<RectTransform>();
			root.gameObject.SetActive(true);
			ItemIndex = itemIndex;
			CollectViews();
		}
		public virtual void CollectViews() { }
		public virtual void MarkForRebuild() => rebuildPending = true;
	}

	public abstract class OSA<TParams, TItemViewsHolder> : MonoBehaviour, IOSA
		where TParams : CustomParams.BaseParamsWithPrefab where TItemViewsHolder : BaseItemViewsHolder
	{
		[SerializeField] protected TParams _Params;
		readonly List<TItemViewsHolder> _holders = new List<TItemViewsHolder>();
		bool _started, _twinPassPending;

		protected virtual void Start() => _started = true;

		protected abstract TItemViewsHolder CreateViewsHolder(int itemIndex);
		protected abstract void UpdateViewsHolder(TItemViewsHolder newOrRecycled);
		protected virtual void OnItemHeightChangedPreTwinPass(TItemViewsHolder viewsHolder) { }
		protected virtual void OnItemIndexChangedDueInsertOrRemove(TItemViewsHolder shiftedViewsHolder, int oldIndex, bool wasInsert, int removeOrInsertIndex) { }
		protected virtual void OnBeforeRecycleOrDisableViewsHolder(TItemViewsHolder inRecycleBinOrVisible, int newItemIndex) { }

		/// <summary>Called when the view's size changes: every item is laid out again.</summary>
		protected virtual void RebuildLayoutDueToScrollViewSizeChange()
		{
			foreach (var vh in _holders) vh.MarkForRebuild();
			ScheduleComputeVisibilityTwinPass(true);
		}
		protected virtual void OnRectTransformDimensionsChange() { if (_started) RebuildLayoutDueToScrollViewSizeChange(); }

		/// <summary>Items marked for rebuild get their size pass at the end of the frame.</summary>
		public void ScheduleComputeVisibilityTwinPass(bool force = false) => _twinPassPending = true;
		void LateUpdate()
		{
			if (!_twinPassPending) return;
			_twinPassPending = false;
			foreach (var vh in _holders.ToArray())
				if (vh.rebuildPending) { vh.rebuildPending = false; OnItemHeightChangedPreTwinPass(vh); }
		}

		public int GetItemsCount() => _holders.Count;
		/// <summary>Nothing is scrolled on screen: all items are present.</summary>
		public void ScrollTo(int itemIndex, float normalizedOffsetFromViewportStart = 0f) { }

		public void ResetItems(int count)
		{
			foreach (var vh in _holders) discard(vh);
			_holders.Clear();
			InsertItems(0, count);
		}

		public void InsertItems(int index, int count)
		{
			for (int i = index; i < _holders.Count; i++) {
				var vh = _holders[i];
				vh.ItemIndex = i + count;
				OnItemIndexChangedDueInsertOrRemove(vh, i, true, index);
			}
			for (int i = index; i < index + count; i++) {
				var vh = CreateViewsHolder(i);
				_holders.Insert(i, vh);
				vh.root.SetSiblingIndex(i);
				UpdateViewsHolder(vh);
			}
		}

		public void RemoveItems(int index, int count)
		{
			// Removed holders are destroyed here, whereas OSA keeps views holders for reuse in its
			// recycle bin.
			for (int i = index; i < index + count; i++) discard(_holders[i]);
			_holders.RemoveRange(index, count);
			for (int i = index; i < _holders.Count; i++) {
				var vh = _holders[i];
				vh.ItemIndex = i;
				OnItemIndexChangedDueInsertOrRemove(vh, i + count, false, index);
			}
		}

		void discard(TItemViewsHolder vh)
		{
			OnBeforeRecycleOrDisableViewsHolder(vh, -1);
			if (vh.root != null) Destroy(vh.root.gameObject);
		}
	}
}

namespace Com.TheFallenGames.OSA.DataHelpers
{
	/// <summary>A list of models that keeps its adapter's items in step.</summary>
	public class SimpleDataHelper<T> : IEnumerable<T>
	{
		readonly IOSA _adapter;
		public SimpleDataHelper(IOSA adapter, bool paginateInChunks = false) { _adapter = adapter; }

		public List<T> List { get; } = new List<T>();
		public T this[int index] => List[index];

		public void InsertOneAtEnd(T item) => InsertItems(List.Count, new[] { item });
		public void InsertItems(int index, IList<T> items)
		{
			List.InsertRange(index, items);
			_adapter.InsertItems(index, items.Count);
		}
		public void RemoveItems(int index, int count)
		{
			List.RemoveRange(index, count);
			_adapter.RemoveItems(index, count);
		}
		public void ResetItems(IList<T> items)
		{
			List.Clear();
			List.AddRange(items);
			_adapter.ResetItems(List.Count);
		}

		public IEnumerator<T> GetEnumerator() => List.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
