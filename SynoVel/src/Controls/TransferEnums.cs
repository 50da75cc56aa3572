/*
 * Enums that classify transfers by direction, as sent or received, and as new or resumed.
 */
using Microsoft.Office.Interop.Outlook;
using System.Windows;
using System.Windows.Controls;

namespace SynoVel.Controls
{
	public enum SentOrReceivedTransferEnum
	{
		Sent,
		Received,
	}

	internal enum OutgoingTransferTypeEnum
	{
		NewTransfer,
		ResumedTransfer
	}

	internal enum IncomingTransferTypeEnum
	{
		NewTransfer,
		ResumedTransfer,
	}

	public enum TransferType
	{
		Incoming,
		Outgoing,
	}
}
