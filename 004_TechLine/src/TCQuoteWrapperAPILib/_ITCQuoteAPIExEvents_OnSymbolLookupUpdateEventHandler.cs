/*
 * Delegate for a COM event that carries no arguments, so handlers take none.
 */
using System.Runtime.InteropServices;

namespace TCQuoteWrapperAPILib
{
	[TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnSymbolLookupUpdateEventHandler")]
	public delegate void _ITCQuoteAPIExEvents_OnSymbolLookupUpdateEventHandler();
}
