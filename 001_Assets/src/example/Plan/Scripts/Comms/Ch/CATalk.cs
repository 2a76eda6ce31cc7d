/*
 * Shows a channel's text conversation as a scrolling message list with an input field. TalkConvo
 * syncs a node store under the channel root. It turns participant nodes into TalkParticpant
 * records and forwards text nodes to CATalk.MergeIncomingMsg, which appends a TalkItem to the
 * TalkSA list and schedules a delayed scroll to the newest row. Typed text goes the other way:
 * SubmitText writes a new text node into the store and does not touch the list itself. CATalk
 * starts the conversation sync after the base channel sync in OnChannelStart, and cancels it
 * before the base teardown in OnChannelClosing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TMPro;
using UnityEngine.UI;

using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.CustomParams;
using Com.TheFallenGames.OSA.DataHelpers;
using Com.TheFallenGames.OSA.Util;


using DrabeTo.Repo;


namespace Plan {

//-------------------------------------------------------------------------------------------------
public class TalkItem {
	public string			body;
	public string			info;
	public Color			color;
	/// <summary>
	/// Set by TalkSA whenever this item's row must be re-measured, and cleared once its height has
	/// been recomputed.
	/// </summary>
	public bool				HasPendingSizeChange;
}


//-------------------------------------------------------------------------------------------------
public class CATalk : ChAdapter {

	public TMP_InputField			_MsgInput;

	/// <summary>
	/// Found once in Awake among the children; the list view that holds every displayed message.
	/// </summary>
	TalkSA							_SA;
	/// <summary>
	/// Whether the input field was focused as of the last frame without a submit; Update checks the
	/// Enter keys against this remembered value, not the current focus.
	/// </summary>
	bool							_enterSubmits;
	TalkConvo						Convo = new TalkConvo();


	//---------------------------------------------------------------------------------------------
	void Awake () {
		_SA = this.GetComponentInChildren<TalkSA> ();
	}


	//-------------------------------------------------------------------------------------------------
	public override void OnChannelStart() {
		base.OnChannelStart();

		// Needs ChRoot to be bound already, because the conversation store is rooted under
		// host.ChRoot.
		this.Convo.StartSync(this, "Alice");
	}


	//---------------------------------------------------------------------------------------------
	protected override void OnChannelClosing() {
		// Runs before the base teardown, which deactivates this object and cancels the channel
		// root's sync.
		this.Convo.CancelSync();
		base.OnChannelClosing();
	}


	/// <summary>
	/// Sentinel meaning no scroll is pending; any timer value above it counts as queued.
	/// </summary>
	const float kNoScrollQueued = -512;
	const float kStdScrollToLatestDelay = 0.15f;
	float _timeTillScroll;

	//---------------------------------------------------------------------------------------------
	void QueueScrollToLatest() {
		// Each new message restarts the 0.15 s countdown, so a burst of arrivals produces a single
		// scroll after the last one.
		_timeTillScroll = kStdScrollToLatestDelay;
	}


	//---------------------------------------------------------------------------------------------
	public void SubmitText() {
		string msgText = _MsgInput.text;
		// Empty input is ignored; the field is cleared only after a message has been handed to the
		// conversation.
		if (msgText != null && msgText.Length > 0) {
			this.Convo.SubmitText(msgText);
			_MsgInput.text = "";
		}
	}


	//---------------------------------------------------------------------------------------------
	public void MergeIncomingMsg(Node msg) {		
		// Each incoming message gets a random tint for its glyph, so colours are not stable per
		// sender or across redraws of the list.
		var item = new TalkItem {
			body		= msg.Text,
			info		= msg.RevTimeString,
			color		= new Color(UnityEngine.Random.Range(0.0f, 1.0f), UnityEngine.Random.Range(0.0f, 1.0f), UnityEngine.Random.Range(0.0f, 1.0f))
		};

		_SA.Data.InsertOneAtEnd(item);
		QueueScrollToLatest();
	}


	//---------------------------------------------------------------------------------------------
	protected void Update () {
		//i.e. send message if return or enter is pressed while focused
		if (this._enterSubmits && (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter))) {
			SubmitText();
		} else {
			_enterSubmits = _MsgInput.isFocused;
		}

		//scroll to bottom once pending content added
		if (_timeTillScroll > kNoScrollQueued) {
			// Uses unscaled time, so the delay is unaffected by Time.timeScale; at 60 fps the 0.15
			// s delay runs out after about 9 frames.
			_timeTillScroll -= Time.unscaledDeltaTime;
			if (_timeTillScroll <= 0) {
				int count = _SA.GetItemsCount ();
				if (count > 0) {
					// Scrolls so the last item sits at normalized offset 1.0. The field starts at
					// 0, so the very first Update also runs one such check.
					_SA.ScrollTo (count-1, 1.0f);
				}
				// Parks the timer at the sentinel so no further scrolls happen until another
				// message is queued.
				_timeTillScroll = kNoScrollQueued;
			}
		}
	}
}


//-------------------------------------------------------------------------------------------------
public class TalkParticpant {
	public Node					Node;
	public TalkConvo			Convo;

	private string				_memberID;
	private SortedList<string, long>	_nodeLookup;

	//---------------------------------------------------------------------------------------------
	public void ResetNode(Node node) {
		this.Node = node;
		// The member ID is taken from the node's LeafKey each time the participant node changes.
		this._memberID = this.Node.LeafKey;
	}
}


public class TalkConvo : INodeProtocol {
	/// <summary>
	/// Default sub keypath under the channel root when StartSync gets none.
	/// </summary>
	const string						kConvoNodeID = "talk0";
	public NodeStore					_talkRoot;
	string								_memberID;
	CATalk								_hostTalk;
	Dictionary<string, TalkParticpant>	_particpants = new Dictionary<string, TalkParticpant>();

	//---------------------------------------------------------------------------------------------
	public void StartSync(CATalk host, string memberID, string subKeypath = null) {
		this._memberID = memberID;
		this._hostTalk = host;
		if (subKeypath == null) {
			subKeypath = kConvoNodeID;
		}
		this._talkRoot = new NodeStore(this);
		// A new NodeStore is created on every StartSync, with this object as its protocol, so node
		// callbacks arrive in OnNodeChanged.
		this._talkRoot.StartSync(host.ChRoot, subKeypath);
	}

	//---------------------------------------------------------------------------------------------
	public void SubmitText(string msgText) {
		var node = Node.NewRev(null);
		node.TypeID = "plan/node/text";
		node.Text = msgText;
		// Builds root/member/revision; with a RevID of 255 the last segment is ff, so each
		// revision gets its own key under the member's folder.
		node.Keypath = string.Format("{0}/{1}/{2:x}", this._talkRoot.NodeURI.Keypath, this._memberID, node.RevID);
		this._talkRoot.PutNode(node);
	}

	//---------------------------------------------------------------------------------------------
	public void CancelSync() {
		if (this._talkRoot != null) {
			this._talkRoot.CancelSync();
		}
		// Safe to call repeatedly or before StartSync; afterwards the store reference is null.
		this._talkRoot = null;
	}

	//---------------------------------------------------------------------------------------------
	public KeypathScope NodeScope {
		get { return KeypathScope.ShallowAndDeep; }
	}

	//---------------------------------------------------------------------------------------------
	public virtual bool OnNodeEvent(NodeEvent nodeEvent) {
		// Reports events as unhandled.
		return false;
	}

	//---------------------------------------------------------------------------------------------
	public void OnNodeChanged(NodeStore sender, Node node) {
		if (node.IsTypeOf("plan/node/part/1")) {
			TalkParticpant participant;
			// Participants are keyed by the node's Str value; the record is created on first sight
			// and reused when the same key changes again.
			if (!this._particpants.TryGetValue(node.Str, out participant)) {
				participant = new TalkParticpant();
				participant.Convo = this;
				this._particpants[node.Str] = participant;
			}
			participant.ResetNode(node);
			return;
		}

		if (node.IsTypeOf("plan/node/text")) {
			// Text nodes are the only way messages reach the list.
			this._hostTalk.MergeIncomingMsg(node);
		}
	}

	//---------------------------------------------------------------------------------------------
	public bool OnNodeRemoved(string nodeKeypath, bool removeAll) {
		// Removals are not handled, so a removed message stays in the list.
		return false;
	}
}
	

}  // Plan
