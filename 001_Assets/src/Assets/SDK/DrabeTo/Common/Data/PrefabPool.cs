using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DrabeTo
{
	/// <summary>
	/// This type should never be instantiated directly via e.g. new() or AddComponent().
	/// A single, internal instance belonging to a single prefab will be created by that prefab
	/// when Acquire is called for the first time. It is then responsible for managing its copies,
	/// whether by Acquiring new copies or by having Reclaim called on existing copies.
	/// </summary>
	public class Pool : MonoBehaviour
	{
		[NonSerialized]
		public readonly Stack<Poolable> AvailableItems = new();
		
		Poolable	_prefab;
		string		_nameFormat;
		int			_itemsIssued;
		int			_poolID;
		
		public void PairWithPrefab(Poolable prefab)
		{
			_prefab = prefab;
			_poolID = prefab.ParentPoolID;
			// "{{0}}" is a literal {0} for the later string.Format, giving names like "Crate #3".
			_nameFormat = $"{prefab.gameObject.name} #{{0}}";
		}
		
		public void GrowPool(int numToGrow)
		{
			for ( var i=0; i<numToGrow; i++ )
			{
				// Copies sit under the pool's inactive GameObject and are deactivated themselves
				// until acquired.
				var item = Instantiate(_prefab, this.transform);
				
				var go = item.gameObject;
				go.SetActive(false);
				go.name = string.Format(_nameFormat, ++_itemsIssued);
				// ParentPoolID is NonSerialized, so Instantiate does not carry it over. It is set
				// here so Reclaim and later Acquire calls on a copy find this pool.
				item.ParentPoolID = _poolID;
				
				AvailableItems.Push(item);
			}
		}
	}
	
	// Base class for all Unity components that need to create copies of themselves as needed at runtime.
	// The first time a Poolable instance is Acquired, it will create a new Pool object, to which it pairs itself.
	// All copies that it (and its descendants) make of themselves will then parent to that Pool object.
	public class Poolable : MonoBehaviour
	{
		[NonSerialized]
		public int ParentPoolID = 0;
		
		[NonSerialized]
		static Dictionary<int,Pool> sPools = new ();
		
		// Put this copy back into the Pool that was used to create it originally.
		public void Reclaim()
		{
			this.gameObject.SetActive(false);
			OnReclaim();

			// A copy whose pool is not registered is destroyed instead of being stored.
			if ( sPools.TryGetValue( ParentPoolID, out Pool pool ) )
			{
				this.transform.SetParent(pool.transform, false);
				pool.AvailableItems.Push(this);
			}
			else
			{
				Destroy(this.gameObject);
			}
		}
		
		// Called when the item just popped out of the pool's Available list.
		protected virtual void OnAcquire() { }
		
		// Called when the item just got pushed back into the pool's Available list.
		protected virtual void OnReclaim() { }
		
		// Acquire an active copy of this poolable.
		public T Acquire<T>(Transform dstParent, bool activate=false, bool keepWorldPos=false) where T : Poolable
		{
			Pool myPool = GetPoolAsPrefab();
			// An empty pool grows by four copies at a time.
			if ( myPool.AvailableItems.Count == 0 )
				myPool.GrowPool(4);
			
			var result = myPool.AvailableItems.Pop();
			result.transform.SetParent(dstParent, keepWorldPos);
			result.OnAcquire();
			// With activate false, the copy is returned inactive.
			if ( activate )
				result.gameObject.SetActive(true);
			
			// Returns null if the pooled type is not a T.
			return result as T;
		}
		
		public Pool GetPoolAsPrefab()
		{
			var pID = ParentPoolID;
			Pool pool;
			// ID 0 means this object is not paired yet. It then becomes the prefab, is
			// deactivated, and its instance ID keys the new pool.
			if ( pID != 0 && sPools[pID] != null )
			{
				pool = sPools[pID];
			}
			else
			{
				pID = this.GetInstanceID();
				ParentPoolID = pID;
				this.gameObject.SetActive(false);
				
				var go = new GameObject($"Pool -- {this.name}");
				
				pool = go.AddComponent<Pool>();
				pool.gameObject.SetActive(false);
				
				pool.PairWithPrefab(this);
				
				sPools[pID] = pool;
			}
			
			return pool;
		}
	}
}
