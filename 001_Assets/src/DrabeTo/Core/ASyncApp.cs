using System;
using System.Diagnostics.CodeAnalysis;

using UnityEngine;

namespace DrabeTo 
{
/// <summary>
/// Flags for a download container
/// </summary>
public enum DownloadStatus
{ 	NotStarted,
	Queued,
	WaitingOnServer,												// have initiated request to server, waiting for a response
	Transferring,
	Unpacking,
	
	/// <summary>
	/// The last two values are outcomes; the states above them describe a download still under way.
	/// </summary>
	Completed,			
	Aborted
}

}  // ns DrabeTo
