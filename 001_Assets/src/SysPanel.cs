/*
 * Maps a button's description string to an action: open the home or shared channel named in
 * settings, show the crate manager on the first visor, or open a web page. Any other string does
 * nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Plan
{
public class SysPanel : ContentRect
{
	public void OnButtonPressed(string desc)
	{
		if (desc == "home") {
			AppSession.Instance.OpenChFromSettingsKey("Home Space");
		}
		else if (desc == "home-shared") {
			AppSession.Instance.OpenChFromSettingsKey("Shared Space");
		}
		else if (desc == "crates") {
			AppSession.Visors[0].ActivateCrateMgr();
		}
		else if (desc == "web") {
			AppSession.OpenURL("https://charisma.ai/create");
		}
	}
}

} // end namespace
