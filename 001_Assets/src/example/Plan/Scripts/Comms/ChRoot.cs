/*
 * Represents one channel on a repo session. Reset parses the channel URI and asynchronously
 * fetches the channel's index node. StartSync then syncs the attribute subtree, and
 * BindToChAdapter routes attribute changes and the closing event to a single adapter.
 * CreateChannelGenesisReq separately builds the transaction that creates a new channel, with its
 * index entry and starter attributes.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Google.Protobuf;

using DrabeTo;
using DrabeTo.Repo;


namespace Plan {
//-------------------------------------------------------------------------------------------------
/// <summary>
/// ChInfo is a helper struct for creating new channels
/// </summary>
//-------------------------------------------------------------------------------------------------
public class ChInfo {
	public string			Domain;
	public string			ChID;
	public string			Name;
	public string			Desc;
	public string			ChTypeID;
	public string			Glyph;
}


//-------------------------------------------------------------------------------------------------
/// <summary>
/// ChRoot models a channel as a clean room on top of a repo.
/// </summary>
//-------------------------------------------------------------------------------------------------
public class ChRoot : AttribStore, INodeParent {
	public const string 		kChIndexNodeID = "__index__";
	public const string 		kChInfoPath = "__index__/plan/ch/";
	/// <summary>
	/// Attribute keys are appended to this path, so the name attribute lives at
	/// __index__/plan/ch/attribs/name.
	/// </summary>
	public const string 		kChAttribsPath = "__index__/plan/ch/attribs/";
	public const string 		kChParticipants = "__index__/plan/ch/participants/";

	public const string 		kChAttrib_Name = "name";
	public const string 		kChAttrib_Glyph = "glyph";
	public const string 		kChAttrib_Desc = "desc";
	public const string 		kChAttrib_Skybox = "skybox";
	public const string 		kChAttrib_Grid = "grid";
	public const string 		kChAttrib_CamHideAlt = "cam-hide-alt";
	public const string 		kChAttrib_CamMoveSpeed = "cam-move-speed";
	public const string 		kChAttrib_CamState = "cam-state";
	public const string 		kChAttrib_Particpants = "parts";

	ChAdapter				_chAdapter;


	public RepoSession		RepoSess {  get; private set; }

	public NodeURI			NodeURI { get; private set; }

	public Node				IndexNode { get; private set; }

	public string			ChIDStr { get { return NodeURI.ChID; } }

	//---------------------------------------------------------------------------------------------
	public void Reset (RepoSession repoSess, string chURI, Action<ChRoot, ReqErr> onIndexLoaded) {

		this.RepoSess = repoSess;
		this.NodeURI = new NodeURI(chURI);
		// Cleared before the fetch, so IndexNode is null until the callback runs, and stays null
		// if no entry came back.
		this.IndexNode = null;

		// Make sure we have our channel's root fetched
		this.RepoSess.GetEntry(NodeURI?.ChURI, kChIndexNodeID, (chIndex, err) => {
			if (chIndex != null) {
				this.IndexNode = chIndex;
			}	
			// The callback runs whether or not the fetch succeeded; callers must check err.
			onIndexLoaded(this, err);
		});
	}

	//---------------------------------------------------------------------------------------------
	public void StartSync() {
		// Only the attribute subtree is synced, with this object as its own protocol.
		this.StartSync(this, kChAttribsPath);
	}

	//---------------------------------------------------------------------------------------------
	/// <summary>
	/// ChAdapters use this to receive ch-level events.
	/// </summary>
	//---------------------------------------------------------------------------------------------
	public void BindToChAdapter (ChAdapter chAdapter) {
		this._chAdapter = chAdapter;
		// Only one adapter is bound; binding another replaces both the reference and the delegate.
		this.AttribChangedDelegate = this._chAdapter.OnChAttribChanged;
	}


	//---------------------------------------------------------------------------------------------
	public override bool OnNodeEvent(NodeEvent nodeEvent) {

		bool eventHandled = false;
	
		switch (nodeEvent.EventID) {
			case NodeEventID.NodeClosing: {
				if (this._chAdapter != null) {
					eventHandled = true;
					// Closing the channel closes its tab; each step is null-conditional in case
					// the adapter is not docked.
					this._chAdapter?.ParentPanel?.Tab?.Close();
				}
			} break;
		}
		
		// True only for NodeClosing with a bound adapter; every other event is reported unhandled.
		return eventHandled;	
	}

	//---------------------------------------------------------------------------------------------
	public static ChReq CreateChannelGenesisReq (ChInfo chInfo) 
	{
		// The request is addressed by domain alone, since the channel ID does not exist yet.
		ChReq chReq = new ChReq {
			ChURI = chInfo.Domain,
			TxOp = new TxOp {
				ChannelGenesis = true
			}
		};

		// This tells the repo what kind of ch we're creating (CANotes, CATalks, etc.)
		chReq.TxOp.Entries.Add(new Node {
			Keypath =			kChIndexNodeID,
			TypeID =			chInfo.ChTypeID,

			//  The repo will use the attachment as the ch nonce
			Attachment =		 ByteString.CopyFrom(Guid.NewGuid().ToByteArray())
		});

		// Starter channel attriibutes:
		if (chInfo.Name != null) {
			// Name and glyph entries are added only when given; a named Talk channel with no glyph
			// yields two entries.
			chReq.TxOp.Entries.Add(new Node {
				Keypath = kChAttribsPath + kChAttrib_Name,
				Str		= chInfo.Name
			});
		}

		if (chInfo.Glyph != null) {
			chReq.TxOp.Entries.Add(new Node {
				Keypath = kChAttribsPath + kChAttrib_Glyph,
				Str		= chInfo.Glyph
			});
		}

		// Matches the type ID that ChType derives from "Space"; such channels get four extra
		// default attributes.
		if (chInfo.ChTypeID == "plan/ch/space") {
			chReq.TxOp.Entries.Add(new Node {
				Keypath = kChAttribsPath + kChAttrib_Skybox,
				Str		= App.Settings.GetStr("ch/space/skybox/default")
			});

			chReq.TxOp.Entries.Add(new Node {
				Keypath = kChAttribsPath + kChAttrib_Grid,
				Str		= "Base2Quads"
			});

			chReq.TxOp.Entries.Add(new Node {
				Keypath = kChAttribsPath + kChAttrib_CamMoveSpeed,
				Str		= "10.0"
			});

			// The camera-state entry is written with no string value.
			chReq.TxOp.Entries.Add(new Node {
				Keypath = kChAttribsPath + kChAttrib_CamState
			});
		}

		return chReq;
	}
}

}  // Plan
