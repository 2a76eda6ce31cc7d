/*
 * Walks the ctxs of one or more CmdrStacks, stack by stack, asking each stack for PeekCtx at a
 * rising index until it yields null, then moving to the next stack. Reset fills the stack list and
 * returns the first ctx, and Next returns each later one or null once all stacks are passed.
 */
using System;
using System.Collections.Generic;
using DrabeTo.Repo;

namespace Plan.Cmdr
{


// Iterates over the CmdrCtx's of multiple CmdrStacks or within a single CmdrStack
//
public class CmdrCtxEnumerator
{
	private bool				_foregroundOnly;

	private List<CmdrStack>		_ctxStacks			= new List<CmdrStack>(1);
	private int					_curStackIdx;
	private int					_curCmdrIdx;
	private bool				_end;

	public CmdrCtx Reset(List<CmdrStack> cmdrStacks, bool foregroundCtxOnly=false)
	{
		_ctxStacks.Clear();
		_ctxStacks.AddRange(cmdrStacks);
		return Reset(foregroundCtxOnly);
	}

	// CmdrStackEnumerator
	public CmdrCtx Reset(CmdrStack cmdrStack, bool foregroundCtxOnly=false)
	{
		_ctxStacks.Clear();
		_ctxStacks.Add(cmdrStack);
		return Reset(foregroundCtxOnly);
	}

	public CmdrCtx Reset(bool foregroundCtxOnly=false)
	{
		_foregroundOnly = foregroundCtxOnly;

		_curStackIdx	= 0;
		// Starts at -1 so the first Next raises it to index 0.
		_curCmdrIdx		= -1;
		// With no stacks the walk ends at once and Reset returns null.
		_end			= _ctxStacks.Count == 0;

		return Next();
	}

	// Returns null when the enuemrator is exhausted
	public CmdrCtx Next()
	{
		if (_end) {
			return null;
		}

		_curCmdrIdx++;
		CmdrCtx			curCtx = null;
		// In foreground-only mode any index past 0 leaves curCtx null, so only the top ctx of each
		// stack is returned.
		if (!_foregroundOnly || _curCmdrIdx == 0) { // './' not necessary, but just sayin'
			curCtx			= _ctxStacks[_curStackIdx].PeekCtx(_curCmdrIdx);
		}
		// Also steps past any stack whose PeekCtx(0) yields null.
		while (curCtx == null && !_end) {
			_curCmdrIdx		= 0;
			_curStackIdx++;
			if (_curStackIdx < _ctxStacks.Count) {
				curCtx		= _ctxStacks[_curStackIdx].PeekCtx(_curCmdrIdx);
			} else {
				_end		= true;
			}
		}

		return curCtx;
	}
}

}
