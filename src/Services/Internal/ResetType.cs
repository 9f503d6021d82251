/*
 * Chooses how much hint-person state a reset clears and who is notified.
 */
namespace FTM.Research.Services.Internal
{
	internal enum ResetType
	{
		// Resets status and clears all notify.
		ClearAndNotify,
		// Resets status and clears all notify but current.
		ClearAndNotifyOnlySelf,
		// Do not reset anything and just nofifiy others, but current.
		NotifyOnly
	}
}
