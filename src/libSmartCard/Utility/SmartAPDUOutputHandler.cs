/*
 * Callback signature for APDU output events, receiving the sender and a SmartAPDUEventArgs.
 */
using System.Runtime.InteropServices;


namespace libSmartCard.Utility
{
	[ComVisible(true)]
	public delegate void SmartAPDUOutputHandler(object sender, SmartAPDUEventArgs e);

}
