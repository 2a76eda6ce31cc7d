namespace Plan.Common
{
public enum UIPropID
{
	Null,
 	
// Miscellaneous...

	InfoIndicator	= 10,
	/// <summary>
	/// Accessory1 through PushesMenu take 11 to 17; three more members would reach 20 and duplicate
	/// NavTitleStyle.
	/// </summary>
	Accessory1, 	Accessory2,
	Accessory3, 	Accessory4,
	Checkmark, 		InfoSymbol,
    PushesMenu,

// Style

	NavTitleStyle	= 20,
	CellTitleStyle,
	CellSubtitleStyle,
	
	CellBackground	= 30,
	MainIcon		= 40,
	
	ContentImage	= 50,											// UI icons: optional icons/prompts etc in menu; content image (e.g. reading image of debug render) fetched at runtime

// TouchEvents

	EnterButton		    = 60,
	CancelButton		= 61,
	CommitButton		= 62,
	NavBackButton		= 63,
    NavNextButton       = 64,
	
// Op Description

	OpDesc				= 65,


}
} // ns Plan.Common
