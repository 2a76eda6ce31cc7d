using System.Security.Cryptography;
using System.Diagnostics.CodeAnalysis;

using UnityEngine;
using UnityEngine.SceneManagement;					// unloadLevel, loadLevel

using Plan.Common;										// AssetRefdSet

using Newtonsoft.Json;

using DrabeTo.Repo;

namespace DrabeTo 
{
/// <summary>
/// Startup parameters.
/// </summary>
public struct AppParams
{
	/// <summary>
	/// The key for persistent state, so changing it no longer finds state saved under the old name.
	/// </summary>
	public string AppDomainName;									// appName key for persitent state
}

}  // ns DrabeTo
