using DrabeTo.Repo;

namespace Plan.Cmdr
{
// Iterates over the menu items, supporting the insert of footer at the end to source an itembar at the bottom of the display
public class MenuItemEnumerator
{
	private CmdrItem	_menu;
	private CmdrItem	_curItem;
	private CmdrItem	_footer;

	public void Reset()
	{
		// lazy init
		if (_footer == null) {
			// A single footer is created once and reused across resets and menus.
			_footer		= new CmdrItem() { CellTypeID = CellTypeID.MenuFooterCell };
		}

		_curItem		= _menu;
	}

	public CmdrItem Menu
	{
		get { return _menu; }
		set { _menu = value; Reset(); }
	}
	public CmdrItem Current { 
		get { return _curItem; }
	}

	public bool MoveNext()
	{
		// Yields the menu's items, then the footer once, then false. An empty menu yields only the
		// footer; a null menu yields nothing.
		if (_curItem == _footer || _curItem == null) {
			_curItem	= null;
			return false;
		}

		if (_curItem == _menu) {
			_curItem	= _menu?._subItemsHead;
		} else {
			_curItem	= _curItem != null ? _curItem._nextItem : null;
		}

		_curItem		= _curItem != null ? _curItem : _footer;

		return true;
	}
};
}
