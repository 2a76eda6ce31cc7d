/*
 * Hosts one ContentRect under ContentCanvas and owns a command menu rect and stack bound to its
 * parent visor, linked both ways with a DockTab. Tab callbacks drive visibility and closing: an
 * attempted close asks every registered IPanelDependency through a coroutine and closes the tab
 * only if all agree, while a closing tab notifies the dependents and defers teardown until the
 * last one removes itself. finishClose closes the command stack, destroys the content and the
 * command rect, and detaches the tab. Actor events go to the visor layer first, then invoked
 * actors are forwarded to the command dispatcher with the active stacks.
 */
using System;
using System.Collections.Generic;
using DrabeTo;
using DrabeTo.Crates;
using Battlehub.UIControls.DockPanels;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Plan.Glyph;
using System.Collections;
using Plan.Cmdr;

namespace Plan
{

/// <summary>
/// A rect on the desktop that has a tab on the left dock.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class DockPanel : ViewportRect, ITabDelegate, IActorDispatch
{
	public	CmdrRect			CmdrRect;
	public	CmdrStack			CmdrStack;
	public	Canvas				ContentCanvas;
	[SerializeField]
	private	GlyphSheet			_glyphSheet;
    private ContentRect			_content;
	private	Visor				_parentVisor;

	/// <summary>
	/// Holds the panel's own CmdrStack, added in Awake; HasActiveCmdrs and UpdateReticles iterate
	/// over this list.
	/// </summary>
	private	List<CmdrStack>		_activeStacks		= new List<CmdrStack>(1);
	private	bool				_isVisible;
	
	private DockTab				_tab;
	private bool				_closePending;

	
	private void Awake()
	{
		_activeStacks.Add(CmdrStack);

		OnRectResized += onRectResized;
	}

	private void OnDestroy()
	{
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// _isVisible starts false and OnTabVisible acts only on a change while a tab is set, so
		// enabling before a tab is assigned does nothing.
		OnTabVisible(_tab, true);
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
		OnTabVisible(_tab, false);
	}
	
	public bool	HasActiveCmdrs
	{
		get
		{
			// A stack counts as active when it has a context at index 0.
			for (int i=0; i<_activeStacks.Count; i++)
			{
				if (_activeStacks[i].PeekCtx(0)!=null)
					return true;
			}
			return false;
		}
	}

	public void UpdateReticles()
	{
		for (int i=0; i<_activeStacks.Count; i++)
		{
			CmdrStack stack	= _activeStacks[i];
			CmdrCtx ctx;
			int ctxIdx	= 0;
			while ((ctx=stack.PeekCtx(ctxIdx))!=null)
			{
				ctx.UpdateReticle();
				ctxIdx++;
			}
		}
	}

	private void onRectResized(ViewportRect sender)
	{
		CmdrRect?.QueueRectUpdate();
	}


	public bool HandleActorEvent(ref ActorEvent evt)
	{
		// The returned value comes only from the visor layer; forwarding an invoked actor to the
		// dispatcher does not change it.
		bool handled	= ParentVisor.VisorLayer.HandleActorEvent(ref evt);
		if (evt.EventID==ActorEventID.ActorInvoked)
		{
			CmdrDispatch.Instance.OnActorInvoked(evt.Actor, _activeStacks);
		}
		return handled;
	}

	public ContentRect Content
	{
		get
		{
			return _content;
		}
		set
		{
			_content							= value;
			
			// ParentPanel is set before OnAddedToPanel runs, which WebBrowser.OnAddedToPanel
			// depends on when it reads ParentPanel.Tab.
			_content.ParentPanel				= this;
			_content.transform.SetParent(ContentCanvas.transform, false);
			_content.transform.localScale		= Vector3.one;
			_content.RectTransform.Stretch();
			_content.OnAddedToPanel();
			_content.gameObject.SetActive(true);
			ContentCanvas.gameObject.SetActive(true);
		}
	}

	public Visor ParentVisor
	{
		get
		{
			return _parentVisor;
		}
		set
		{
			_parentVisor				= value;
			CmdrRect.ParentVisor		= _parentVisor;
			CmdrStack.ParentVisor		= _parentVisor;
			if (_parentVisor!=null)
			{
				// Setting null leaves the command rect under its previous parent.
				CmdrRect.transform.SetParent(_parentVisor.CmdrStacks, false);
			}
		}
	}

	public DockTab Tab
	{
		get
		{
			return _tab;
		}
		set
		{
			if (_tab==value)
				return;

			// _tab is cleared before the old tab is unlinked, so anything reached from
			// oldTab.DockPanel = null sees this panel with no tab; that unlink also makes the
			// tab's VisorActor close its scope.
			if (_tab!=null)
			{
				DockTab oldTab	= _tab;
				_tab			= null;
				ParentVisor		= null;
				oldTab.DockPanel	= null;
			}

			_tab				= value;
			if (_tab!=null)
			{
				_tab.DockPanel	= this;
			}
		}
	}
	
	public void OnTabAttemptClose(Tab tab)
	{
		ParentVisor.StartCoroutine(attemptClose());
	}

	public void OnTabClosing(Tab tab)
	{
		_closePending		= true;
		// Dependents are called in reverse over a copy, so they may call RemoveDependency during
		// the call; once the last one is removed, _closePending makes RemoveDependency run
		// finishClose.
		int dependentsCount	= _dependents.Count;
		if (dependentsCount>0)
		{
			IPanelDependency[] dependents		= _dependents.ToArray();
			for (int i=dependentsCount-1; i>=0; i--)
				dependents[i].OnPanelClosing(this);
			return;
		}
		finishClose();
	}

	public void OnTabVisible(Tab tab, bool isVisible)
	{
		if (_isVisible!=isVisible && Tab!=null)
		{
			_isVisible			= isVisible;
			if (Tab.VisorActor!=null)
				Tab.VisorActor.ActorEnabled	= isVisible;

			bool showMenu		= isVisible && HasActiveCmdrs;
			CmdrRect?.gameObject.SetActive(showMenu);
		}
	}

	private void finishClose()
	{
		CmdrStack?.CloseAll(false);
		
		if (_content!=null)
		{
			_content.OnRemovingFromPanel();
			_content.gameObject.SetActive(false);
			_content.ParentPanel	= null;
			
			Destroy(_content.gameObject);
			_content				= null;
		}
		
		DockTab tab		= _tab;
		if (tab!=null)
		{
			// Going through the Tab setter clears ParentVisor and the tab's DockPanel link before
			// the tab is closed.
			Tab			= null;
			tab?.Close();
		}
		
		if (CmdrRect!=null)
		{
			Destroy(CmdrRect.gameObject);
			CmdrRect			= null;
			CmdrStack			= null;
		}
	}

	readonly List<IPanelDependency>			_dependents			= new List<IPanelDependency>();
	
	public void AddDependency(IPanelDependency dep)
	{
		// Duplicate registrations are ignored.
		if (!_dependents.Contains(dep))
			_dependents.Add(dep);
	}

	public void RemoveDependency(IPanelDependency dep)
	{
		if (dep!=null)
			_dependents.Remove(dep);

		if (_closePending && _dependents.Count==0)
			finishClose();
	}

	
	/// <summary>
	/// Each dependent replies through a callback, possibly frames later, and the coroutine yields
	/// one frame at a time until all have replied. Example: three dependents where one refuses
	/// gives yay 2 against N 3, so completion gets false. With no dependents both counts are zero
	/// and the tab closes straight away, through an action queued with zero delay.
	/// </summary>
	private IEnumerator attemptClose(Action<bool> onCompletion = null)
	{
		IPanelDependency[] dependents	= _dependents.ToArray();
		int N							= dependents.Length;
			
		int remaining					= N;
		int yay							= 0;
		for (int d=0; d<N; d++)
		{
			dependents[d].OnAttemptClose(this, (proceed)=>
			{
				remaining--;
				if (proceed)
					yay++;
			});
		}
			
		while (remaining>0)
		{
			yield return null;
		}
		
		if (yay==N)
		{
			Runtime.EnqueueAction(()=>
			{
				Tab?.Close();
				onCompletion?.Invoke(true);
			}, 0f);
		}
		else
		{
			onCompletion?.Invoke(false);
		}
	}

	#region ----ITabDelegate Boilerplate----
	
	public void Log(string text, params object[] args)
	{
		Debug.Log(string.Format(text, args));
	}
	
	public void Assert(bool condition, string reason)
	{
	}
	#endregion
}
}
