// Stand-in for the UnityAsync store asset: awaitables that switch between the main thread's frame loop and a background thread.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace UnityAsync
{
	public static class Await
	{
		/// <summary>Continues on the main thread, in the frame loop.</summary>
		public static SyncContextAwaitable UnitySyncContext() => new SyncContextAwaitable(Player.SyncContextInstance);
		/// <summary>Continues on a thread-pool thread.</summary>
		public static SyncContextAwaitable BackgroundSyncContext() => new SyncContextAwaitable(null);
	}

	public readonly struct SyncContextAwaitable : INotifyCompletion
	{
		readonly SynchronizationContext _target;
		public SyncContextAwaitable(SynchronizationContext target) { _target = target; }
		public SyncContextAwaitable GetAwaiter() => this;
		public bool IsCompleted => _target == null ? SynchronizationContext.Current == null && Thread.CurrentThread.IsThreadPoolThread
			: SynchronizationContext.Current == _target && Thread.CurrentThread == Player.MainThreadInstance;
		public void OnCompleted(Action continuation)
		{
			if (_target == null) ThreadPool.UnsafeQueueUserWorkItem(_ => continuation(), null);
			else _target.Post(_ => continuation(), null);
		}
		public void GetResult() { }
	}
}
