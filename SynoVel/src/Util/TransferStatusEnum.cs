/*
 * States a transfer can be in, from Idle through Stopped.
 */
namespace SynoVel.Util
{
	public enum TransferStatusEnum
	{
		Idle,
		Paused,
		Transferring,
		Complete,
		Cancelled,
		Stopped,
	}
}
