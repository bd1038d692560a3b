/*
 * Delegate types whose signatures match the events of a COM event interface, so .NET handlers can
 * be attached to events the COM component raises; the TypeIdentifier attributes tie each delegate
 * to its COM type identity for type equivalence.
 */
namespace TCTradeWrapperAPILib
{
    using System.Runtime.InteropServices;

    // Delegates for COM events
    [TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnExecTCReportEventHandler")]
    public delegate void _ICTCTradeAPIExEvents_OnExecTCReportEventHandler([MarshalAs(UnmanagedType.BStr)] string ReportID);

    /// <summary>
    /// The report ID arrives marshaled from a COM BSTR as a .NET string.
    /// </summary>
    [TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnExecutionReportEventHandler")]
    public delegate void _ICTCTradeAPIExEvents_OnExecutionReportEventHandler([MarshalAs(UnmanagedType.BStr)] string strReportID);

    /// <summary>
    /// Takes no arguments, so handlers receive no data with the notification.
    /// </summary>
    [TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnInstrumentInfoUpdateEventHandler")]
    public delegate void _ICTCTradeAPIExEvents_OnInstrumentInfoUpdateEventHandler();

    /// <summary>
    /// Also parameterless; only the event itself reaches the handler.
    /// </summary>
    [TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnReportResetEventHandler")]
    public delegate void _ICTCTradeAPIExEvents_OnReportResetEventHandler();
}
