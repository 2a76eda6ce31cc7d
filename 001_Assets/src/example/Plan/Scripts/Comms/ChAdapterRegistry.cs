/*
 * Registers the built-in channel types and builds one ChAdapterInfo for each of four of them:
 * Sheets, Space, Talk and Notes. ChAdapterHelper<T> gives each info a factory that loads the
 * adapter prefab from Resources the first time it is used, then clones it and stamps the info on
 * the clone. Lookups go by channel type ID. Calendar, Canvas and Files are registered as types
 * with no adapter, so GetAdapterForChTypeID returns null for them.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Plan;


namespace Plan {


//-------------------------------------------------------------------------------------------------
public class CordSpaceInfo {
	public float MaxX;
	public float MaxY;
	public float MaxZ;
	public float MinX;
	public float MinY;
	public float MinZ;
}


//-------------------------------------------------------------------------------------------------
/// <summary>
/// PluginAuthor is a helper struct for keeping track of capabilities offered by plug-ins
/// </summary>
//-------------------------------------------------------------------------------------------------
public class PluginAuthor {
	public string					AuthorID;
	public string					Desc;
	public string					IconID;
}


//-------------------------------------------------------------------------------------------------
public class ChAdapterInfo {
	public ChType					ChType;							// distinct CAs can implement the same ChType
	public PluginAuthor				Author;
	public string					Name;							// canonical UX name for CA implementation (instance)

	public string					Desc;
	/// <summary>
	/// Factory taking the parent transform for the new adapter instance.
	/// </summary>
	public Func<Transform, ChAdapter>	InstantiateCA;
}

public class ChAdapterHelper <T> where T : ChAdapter {
	//---------------------------------------------------------------------------------------------
	public static ChAdapterInfo GenInfo (ChType cp, PluginAuthor author, string caName=null)
	{
		// Captured by the factory closure, so the prefab loads once per info and is shared by all
		// later instances.
		T	_prefab = null ;		// local variable for closure
		if (caName == null) {
			caName = cp.DisplayName;
		}
		
		var chAdapter = new ChAdapterInfo {
			ChType = cp,
			Author = author,
			Name = caName,
			InstantiateCA = (parent) => {
				if (_prefab == null) {
					// The resource path is built from the adapter name, for example CA/Talk.
					_prefab = Resources.Load<T> ("CA/" + caName);				
					// The loaded prefab is deactivated, so clones start inactive and
					// ChAdapter.OnEnable runs only when a clone is activated.
					_prefab.gameObject.SetActive (false);
				}
				return UnityEngine.Object.Instantiate<T> (_prefab, parent, false); 
			}
		};
		// The inner factory is captured before InstantiateCA is reassigned; calling
		// chAdapter.InstantiateCA inside the new lambda would call itself.
		var instantiate = chAdapter.InstantiateCA;		// the instance's ChAdapterInfo is this one
		chAdapter.InstantiateCA = (parent) => { var ca = instantiate(parent); ca.ChAdapterInfo = chAdapter; return ca; };

		return chAdapter;
	}
}

public class ChAdapterRegistry {
	ChAdapterInfo[]									_adaptersByName;
	Dictionary<string, ChAdapterInfo>				_adaptersByTypeID = new Dictionary<string, ChAdapterInfo>();

	public ChAdapterInfo[] AdaptersByName {
		get { return _adaptersByName; }
	}

	public ChTypeRegistry ChTypeRegistry = new ChTypeRegistry();


	public void RegisterAdapters () {
		// The type registry must be filled first, because the lookups below go by display name and
		// return null otherwise.
		ChTypeRegistry.RegisterBuiltin();

		var plan = new PluginAuthor {
			AuthorID = "beltelix.org",
			Desc = "PLAN's default built-in channel adapters",
			IconID = "sys/sys"
		};

		var adapters = new List <ChAdapterInfo> ();

		adapters.Add (ChAdapterHelper<CASheets>.GenInfo (ChTypeRegistry["Sheets"], plan));

		adapters.Add (ChAdapterHelper<CASpace>.GenInfo (ChTypeRegistry["Space"], plan));

		adapters.Add (ChAdapterHelper<CATalk>.GenInfo (ChTypeRegistry["Talk"], plan));

		adapters.Add (ChAdapterHelper<CANotes>.GenInfo (ChTypeRegistry["Notes"], plan));

		_adaptersByName = adapters.ToArray();

		for (int i = 0; i < _adaptersByName.Length; i++) {
			var adapterInfo = _adaptersByName[i];
			// Keyed by type ID, for example plan/ch/talk, so a later adapter with the same type
			// would replace an earlier one.
			_adaptersByTypeID[adapterInfo.ChType.TypeID] = adapterInfo;
		}
	}

	public ChAdapterInfo GetAdapterForChTypeID (string chTypeID) {
		_adaptersByTypeID.TryGetValue (chTypeID, out var chAdapterInfo);
		// Returns null for a type with no adapter or before RegisterAdapters.
		return chAdapterInfo;
	}
	
}


}  // namespace
