/*
 * Adds a toggle item to a menu: a cell event's content is converted to bool, saved under the store
 * key when both store and key are set, passed to OnToggled, and the item's cell, if any, is marked
 * for regeneration.
 */
using UnityEngine;

using System;
using DrabeTo.Repo;

namespace Plan.Cmdr
{
  public class CmdrToggle : CmdrItemControl
  {
    public System.Action<bool> OnToggled;

    public static CmdrToggle AddToMenu(CmdrItem menu, string title, string storeKey, IStore store = null)
    {
      var ctrl = new CmdrToggle() {
        StoreKey = storeKey,
        Store = store,
      };
      ctrl.Title = title;
      ctrl.CellTypeID = CellTypeID.ToggleCell;
      ctrl.BindInvoke((ref CmdrEvent evt)=>ctrl.onToggle(Convert.ToBoolean(evt.Content)), 0);
      menu.AddItem(ctrl);
      return ctrl;
    }

    void onToggle(bool boolValue)
    {
      if (Store != null && StoreKey != null) {
        Store.PutBool(StoreKey, boolValue);
      }

      if (OnToggled != null) {
        OnToggled.Invoke(boolValue);
      }

      Cell?.MarkForRegen();
    }
  }
}
