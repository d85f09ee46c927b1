namespace Aldator.Common
{
	/// <summary>
	/// The log type tags each log line; new values should be added at the end so existing numeric
	/// values stay the same.
	/// </summary>
	public enum ELogType
	{
		_SEND, 
		SEND, 
		FILE, 
		XML, 
		GUI, 
		CAMERAS, 
		ERROR, 
		JOB, 
		SETUP, 
		SQL, 
		TEST, 
		GPSRAW, 
		GPS, 
		JOBCHECK, 
		OTHER,
		GIS,
		PLUGIN,
		DATA,
		TIMER,
		CAMERA,
		ATTACHMENTS,
		FEATURES,
		TOMTOM,
		SYGIC,
		TIMESHEETS,
		AddLine,
		SENSOR,
        NIM
	}

	/// <summary>
	/// The explicit numbers rank detail levels from 1 to 3.
	/// </summary>
	public enum ELogLevel
	{
		Standard = 1,
		Details = 2,
		Developer = 3
	}

    public enum ELetterCase
    {
        normal,
        lower,
        upper,
        title,
        notSet
    }
}
