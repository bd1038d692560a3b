/*
 * COM dispatch interface for option quote data in which every member is a read-only call routed by
 * its DispId. TradingDay and TradingHours come back as int, while ImpVol, the Greeks, OI and VIX
 * come back as long. Symbol comes back as a BSTR, and GetGreeksValue reads a value by string key.
 * With [ComImport] and [TypeIdentifier], the runtime treats it as the same type as other
 * definitions that share its GUID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TCQuoteWrapperAPILib
{
	[ComImport]
	[Guid("586BD6FE-6AAF-4A2E-839C-A9FFBB5311A1")]
	[TypeIdentifier]
	public interface qdOptionGreeks
	{
		[DispId(3)]
		int TradingDay
		{
			[DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(4)]
		int TradingHours
		{
			[DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(9)]
		long ImpVol
		{
			[DispId(9), MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(12)]
		long Delta
		{
			[DispId(12), MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(13)]
		long Gamma
		{
			[DispId(13), MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(14)]
		long Vega
		{
			[DispId(14), MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(15)]
		long Theta
		{
			[DispId(15), MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(16)]
		long Rho
		{
			[DispId(16), MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(20)]
		long OI
		{
			[DispId(20), MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(25)]
		long VIX
		{
			[DispId(25), MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(32)]
		string Symbol
		{
			[DispId(32), MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// The key travels as a BSTR, and the result is a 64-bit value like the named properties.
		/// </summary>
		[DispId(33), MethodImpl(MethodImplOptions.InternalCall)]
		long GetGreeksValue([In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
	}
}
