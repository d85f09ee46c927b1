namespace Aldator.Connect.JobLibrary.EventsArchive
{
	/// <summary>
	/// CONNECT is 0 and is the default; RECORDER is 5.
	/// </summary>
	public enum EventsArchiveEventType
	{
		CONNECT, // the app has done something
		JOB, // something has happened in a job
		INTERNAL, // this is a pre arrange of something, an arrangement etc
		ACTIVITY,
		TRAVELHOME,
		RECORDER,
		ArrivedAtHome,
		ConnectLoginLogout,
		Error,
		ErrorRecovered,
		Information,
		PauseTimer,
		SENT,
		Warning,
		WarningRecovered,
		misc
	}
}
