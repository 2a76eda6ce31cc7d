/*
 * Adapters that let Unity's async operations be awaited. IsCompleted reads isDone, OnCompleted
 * hangs the continuation on the operation's completed event, and GetResult returns the finished
 * web request, or nothing for a plain AsyncOperation.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

namespace PlansSDK.Common
{
	[DebuggerNonUserCode]
	public readonly struct UnityWebRequestAwaiter : INotifyCompletion
	{
		private readonly UnityWebRequestAsyncOperation _asyncOperation;

		public UnityWebRequestAwaiter(UnityWebRequestAsyncOperation asyncOperation)
		{
			_asyncOperation = asyncOperation;
		}

		public bool IsCompleted => _asyncOperation.isDone;
		/// <summary>
		/// The lambda drops the operation argument the event passes, because an await continuation
		/// takes none.
		/// </summary>
		public void OnCompleted(Action continuation) =>
			_asyncOperation.completed += _ => continuation();
		public UnityWebRequest GetResult() => _asyncOperation.webRequest;
	}

	[DebuggerNonUserCode]
	public readonly struct AsyncOperationAwaiter : INotifyCompletion
	{
		private readonly AsyncOperation _asyncOperation;

		public AsyncOperationAwaiter(AsyncOperation asyncOperation)
		{
			_asyncOperation = asyncOperation;
		}

		public bool IsCompleted => _asyncOperation.isDone;
		public void OnCompleted(Action continuation) =>
			_asyncOperation.completed += _ => continuation();
		public void GetResult() { }
	}
}
