/*
 * Pairs a transfer with the kind of change it underwent; both are set by the constructor and are
 * init-only.
 */
using System;
using FendeVio.Models;

namespace FendeVio.Api.Models.Notifications;

public class TransferChange
{
	public TransferChange(TransferChangeType type, Transfer transfer)
	{
		Type = type;
		Transfer = transfer;
	}

	public Transfer Transfer { get; init; }
	public TransferChangeType Type { get; init; }
}
