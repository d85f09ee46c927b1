/*
 * Static conversion helpers: epoch-millisecond and DateTime conversions, a server-corrected clock,
 * lenient parsers that fall back to a default instead of throwing, simple formatters, and hex
 * colour conversions. The server clock rests on two values persisted through AppStorage shared
 * preferences and cached in static fields on first read. The first is a seconds offset, set by
 * CompareServerDTToDeviceDT and read by GetCurrentDT; the second is a server time zone, set
 * through TimeZone and read by GetDisplayTime. With neither stored, GetDisplayTime returns plain
 * DateTime.Now. Setting logutc makes the time methods write diagnostic log entries.
 */
using System;
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using Aldator.Common.DataStorage;
using System.Xml;
using System.Drawing;

namespace Aldator.Common
{
	public static class TConverting
	{
		/// <summary>
		/// When true, the time conversion methods write their inputs and results to the log as DATA
		/// entries.
		/// </summary>
		public static bool logutc = false;
		
        /// <summary>
        /// Shared-preference keys under which the server time zone and the seconds offset are
        /// persisted.
        /// </summary>
        private const string SERVER_TIMEZONE_KEY = "server.timezone";
		
		private const string SERVER_SECONDS_OFFSET_KEY = "server.seconds.offset";
		
		
		/// <summary>
		/// Builds the DateTime from the 1970-01-01 epoch plus utcTime milliseconds, then converts
		/// it with System.TimeZone. The name is fully qualified because the TimeZone property of
		/// this class would otherwise be found first. Example: 86,400,000 gives 1970-01-02 00:00
		/// before the local conversion.
		/// </summary>
		public static DateTime ConvertUTCTime(long utcTime)
		{			
			//Convert the UTC milliseconds from 1970-01-01T00:00:00 to System.DateTime
			DateTime startingTime = new DateTime(1970, 1, 1, 0, 0, 0);
			DateTime currentTime = startingTime.AddMilliseconds( utcTime );
			DateTime covertedToCurrentTimeZoneTime = System.TimeZone.CurrentTimeZone.ToLocalTime(currentTime);
			
			if(logutc == true)
				Log.WriteLog("UTC: ConvertUTCTime " + utcTime.ToString() + " to current time " + currentTime.ToString("yyyy-MM-ddTHH:mm:ss") + " to current time zone " + covertedToCurrentTimeZoneTime.ToString("yyyy-MM-ddTHH:mm:ss"), ELogType.DATA);
			
			return covertedToCurrentTimeZoneTime;
		}
		
		/// <summary>
		/// The inverse of ConvertUTCTime: dt is converted to universal time with the current zone,
		/// then the span from the epoch is taken in whole milliseconds. The cast drops any
		/// fraction, so 1.5 s after the epoch gives 1500.
		/// </summary>
		public static long ConvertToUTCTime(DateTime dt)
		{
			DateTime startingTime = new DateTime(1970, 1, 1, 0, 0, 0);
			
			//Convert System.DateTime to the UTC milliseconds from 1970-01-01T00:00:00
			dt = System.TimeZone.CurrentTimeZone.ToUniversalTime(dt);
						
			TimeSpan duration = dt - startingTime;
			long diff = (long)duration.TotalMilliseconds;
			
			if(logutc == true)
				Log.WriteLog("UTC: ConvertToUTCTime " + dt.ToString() + " to utc ms " + diff.ToString(), ELogType.DATA);
			
			return diff;
		}
		
		
		public static DateTime GetCurrentDT()
		{
			// Starts from device time so that, if reading the offset fails, the unadjusted device
			// time is still returned below.
			DateTime dt = DateTime.Now;
			bool lockTaken = false;
			
			try
			{
				if(m_dtLockObject == null)
					m_dtLockObject = new object();
			
		        // The offset comes from the cached or stored value and is 0 when nothing was ever
		        // stored, which leaves DateTime.Now unchanged. This method never enters the
		        // monitor, so lockTaken stays false and the finally block never calls
		        // Monitor.Exit.
		        int secondsOffsetFromServerDT = SecondsOffsetFromServerDT;
		
				dt = dt.AddSeconds(secondsOffsetFromServerDT);
				
				return dt;
			}
			catch(Exception)
			{
			}
			finally
			{
			    if (lockTaken) Monitor.Exit(m_dtLockObject);
			}
			
			//if an error occurred, return the current device dt
			return dt;
		}
		
        /// <summary>
        /// If time is displayed to the user, then use this. Supports changing data for tablets to changing time zones
        /// </summary>
        /// <returns></returns>
        public static DateTime GetDisplayTime() 
        {
            DateTime realTime;
            
			realTime = GetCurrentDT();
			
            // realTime already includes the stored seconds offset. A null or empty zone, the
            // stored default being "", means it is returned with no zone correction.
            string connectServerTimeZone = TimeZone;
            
			if (connectServerTimeZone == null || connectServerTimeZone == "")
			{
				//no time zone information received from server
				if(logutc == true)
					Log.WriteLog("UTC: GetDisplayTime " + realTime.ToString() + " returned, no timezone info", ELogType.DATA);
				
				return realTime;
			}

            // realTime's fields are taken as milliseconds since 1970-01-01, since DateTime
            // subtraction ignores Kind; that single instant is passed to GetOffset for both zones.
            DateTime myDate = new DateTime(1970, 1, 1);
            TimeSpan duration = realTime - myDate;
            long milliseconds = (long)duration.TotalMilliseconds;

            Java.Util.TimeZone deviceTimezone = Java.Util.TimeZone.Default;
            Java.Util.TimeZone serverTimeZone = Java.Util.TimeZone.GetTimeZone(connectServerTimeZone);
			
			if(serverTimeZone == null)
			{
                //no time zone information received from server
				if(logutc == true)
					Log.WriteLog("UTC: GetDisplayTime " + realTime.ToString() + " returned, no connectServerTimeZone", ELogType.DATA);
				
                return realTime;
            }

			
			// Java's TimeZone.GetOffset gives the zone's offset from UTC in milliseconds at that
			// instant, daylight saving included. Their difference is therefore also in
			// milliseconds and is applied with AddMilliseconds.
			int deviceOffset = deviceTimezone.GetOffset(milliseconds);
			int serverOffset = serverTimeZone.GetOffset(milliseconds);

			int diff = deviceOffset - serverOffset;
                        
            DateTime displayDT = realTime.AddMilliseconds(diff);
			
			if(logutc == true)
				Log.WriteLog("UTC: GetDisplayTime " + realTime.ToString() + " to display time " + displayDT.ToString(), ELogType.DATA);
			
			return displayDT;
        }


        /// <summary>
        /// The timezone to display dates in
        /// </summary>
        public static String TimeZone
        { 
            get 
			{
				// Loaded once from shared preferences; the flag rather than the value marks the
				// load, so an empty stored zone is not re-read on every call. The setter writes
				// the preference and the cache together, so later reads skip storage.
				if(m_serverTimeZoneLoaded == false)
				{
					m_serverTimeZone = AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetString(SERVER_TIMEZONE_KEY, "");
					m_serverTimeZoneLoaded = true;
				}
					
                return m_serverTimeZone;
			}
            set 
			{
				AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutString(SERVER_TIMEZONE_KEY, value);
				m_serverTimeZone = value;
				m_serverTimeZoneLoaded = true;
			}
        }

        /// <summary>
        /// returns the number of seconds different to the device DT to get the server DT
        /// </summary>
        private static int SecondsOffsetFromServerDT
        { 
			get 
			{
				// Same lazy pattern as TimeZone with a default of 0; being private, it is changed
				// only through CompareServerDTToDeviceDT.
				if(m_serverDTOffsetLoaded == false)
				{
					m_secondsOffsetFromServerDT = AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetInt(SERVER_SECONDS_OFFSET_KEY, 0);
					m_serverDTOffsetLoaded = true;
				}
				
				return m_secondsOffsetFromServerDT;
			}
            set 
			{
				AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutInt(SERVER_SECONDS_OFFSET_KEY, value);
				m_secondsOffsetFromServerDT = value;
				m_serverDTOffsetLoaded = true;
			}
        }


        /// <summary>
        /// This method compares the serverDT to the deviceDT
        /// the difference in seconds is stored for use later when GetCurrentDT is called
        /// This is so that dates displayed will be in server time instead of device time, if they differ
        /// </summary>
        /// <param name="serverDT"></param>
        public static void CompareServerDTToDeviceDT(DateTime serverDT) 
        {
			bool lockTaken = false;
			
            try
			{
				if(m_dtLockObject == null)
					m_dtLockObject = new object();
					
				// Taken so concurrent calls do not interleave computing and storing the offset.
				// lockTaken becomes true only once Enter succeeds, so the finally releases only
				// what was acquired.
				Monitor.Enter(m_dtLockObject, ref lockTaken);
				
                DateTime deviceDt = DateTime.Now;

                TimeSpan duration = serverDT - deviceDt;

                // Server minus device in whole seconds, truncated toward zero: server 12:00:30.9
                // against device 12:00:00 gives 30, after which GetCurrentDT returns DateTime.Now
                // plus 30 s. A negative value means the device clock is ahead.
                int offset = (int)duration.TotalSeconds;
				
				if(logutc == true)
					Log.WriteLog("UTC: CompareServerDTToDeviceDT " + serverDT.ToString() + " is " + offset.ToString() + " different to device date " + deviceDt.ToString(), ELogType.DATA);
				
                deviceDt.AddSeconds(offset);

                // Persisted through the private setter, so the offset survives restarts and is
                // reused until the next comparison.
                SecondsOffsetFromServerDT = offset;

            }
            catch (Exception e)
            {
                Log.WriteLog("An error occurred comparing the server time to the system time", ELogType.ERROR);
                Log.WriteErrorLog(e);
            }
			finally
			{
			    if (lockTaken) Monitor.Exit(m_dtLockObject);
			}
        }

        /// <summary>
        /// Convert a String to float
        /// </summary>
        /// <param name="aText"></param>
        /// <returns></returns>
        public static float ToFloat(this string aText)
        {
            return ToFloat(aText, 0);
        }

        /// <summary>
        /// Convert a String to float
        /// </summary>
        /// <param name="aInputNumber"></param>
        /// <param name="aDefault"></param>
        /// <returns></returns>
        public static float ToFloat(string aInputNumber, float aDefault)
        {
            try
            {
                // Invariant culture makes '.' the decimal separator whatever the device locale;
                // null or malformed text gives aDefault. ArgumentNullException must be caught
                // before its base type ArgumentException.
                return float.Parse(aInputNumber, CultureInfo.InvariantCulture);
            }
            catch (ArgumentNullException)
            {
                return aDefault;
            }
            catch (FormatException)
            {
                return aDefault;
            }
            catch (OverflowException)
            {
                return aDefault;
            }
            catch (ArgumentException)
            {
                return aDefault;
            }
        }
        /// <summary>
        /// Converts a string to Double. Returns 0 if Null
        /// </summary>
        /// <param name="aText"></param>
        /// <returns></returns>
        public static double ToDouble(this string aText)
        {
            // Defaults to 0, so to the caller a failed parse looks the same as a real "0".
            return ToDouble(aText, 0);
        }  

        /// <summary>
        /// Converts a "Yes/No" report string to a bool. returns false if string is neither.
        /// </summary>
        /// <param name="aBooleanValue"></param>
        /// <returns></returns>
        public static bool ToBoolean(this string aBooleanValue)
        {
            return ToBoolean(aBooleanValue, false);
        }

        /// <summary>
        /// Converts a "Yes/No" report string to a bool. returns default value if string is neither.
        /// </summary>
        /// <param name="aBooleanValue"></param>
        /// <param name="aDefaultValue"></param>
        /// <returns></returns>
        public static bool ToBoolean(this string aBooleanValue, bool aDefaultValue)
        {
            bool dummy;
            return ToBoolean(aBooleanValue, aDefaultValue, out dummy);
        }

        /// <summary>
        /// Converts a "Yes/No" report string to a bool. returns default value if string is neither.
        /// </summary>
        /// <param name="aBooleanValue"></param>
        /// <param name="aDefaultValue"></param>
        /// <returns></returns>
        public static bool ToBoolean(string aBooleanValue, bool aDefaultValue, out bool wasSuccessful)
        {
            // wasSuccessful is set true up front, so null and empty input count as a successful
            // false even when aDefaultValue is true; only unrecognised text reports failure.
            wasSuccessful = true;
            //a null or empty string is considered a false value
            if (aBooleanValue == null) { return false; }
            if (aBooleanValue == "") { return false; }

            // Matching ignores case but is otherwise exact: "YES" gives true, while " yes" with a
            // space falls to the default branch, is logged as an error, and returns aDefaultValue.
            switch (aBooleanValue.ToLower())
            {
                case "y":
                case "yes":
                case "true":
                case "1":
                    {
                        return true;
                    }
                case "n":
                case "no":
                case "false":
                case "0":
                    {
                        return false;
                    }
                default:
                    {
                        wasSuccessful = false;
                        Log.WriteLog("Unknown value for ToBoolean procedure: [" + aBooleanValue + "]; Using default value of: [" + aDefaultValue.ToString() + "]", ELogType.ERROR);
                        return aDefaultValue;
                    }
            }
        }

        /// <summary>
        /// Checks if a string can be converted to string
        /// </summary>
        /// <param name="aText"></param>
        /// <returns></returns>
        public static bool IsString(string aText)
        {
            //we must allow any text, we do not know what minimum, maximum or what kind of text it is
            return true;
        }

        /// <summary>
        /// Checks if a string can be converted to DateTime
        /// </summary>
        /// <param name="aText"></param>
        /// <returns></returns>
        public static bool IsDateTime(string aText)
        {
            try
            {
                // Parsed with en-GB rules, so the day comes first: "03/04/2020" is 3 April. Only
                // null and format errors are caught.
                DateTime.Parse(aText, CultureInfo.GetCultureInfo("en-GB"));
                return true;
            }
            catch (ArgumentNullException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public static bool IsValidDateTime(DateTime dateTime)
        {
            // Only times strictly later than 2000-01-01 00:00 count as valid; that exact moment
            // and the DateTime.MinValue returned by a failed ToDateTime are both invalid.
            if(dateTime > GetInvalidDateTime())
            	return true;
			return false; 
        }
		
		public static DateTime GetInvalidDateTime()
		{
			return new DateTime(2000,1,1);
		}

        /// <summary>
        /// Remove Seconds from datetime
        /// </summary>
        /// <param name="aDateTime"></param>
        public static DateTime TrimSeconds(DateTime aDateTime)
        {
            // Also drops milliseconds, and the new value has DateTimeKind.Unspecified whatever the
            // input's kind.
            return new DateTime(aDateTime.Year,aDateTime.Month,aDateTime.Day,aDateTime.Hour,aDateTime.Minute,0);
        }

        /// <summary>
        /// Remove time from datetime
        /// </summary>
        /// <param name="aDateTime"></param>
        public static DateTime TrimTime(DateTime aDateTime)
        {
            // Gives midnight at the start of the same day, also with Unspecified kind.
            return new DateTime(aDateTime.Year, aDateTime.Month, aDateTime.Day, 0, 0, 0);
        }

        public static bool IsPhoneNumber(string aText)
        {
			// Null input throws here. Spaces are removed, a leading '+' causes every '+' to be
			// removed, then leading zeros are stripped before the integer check. "+44 0123"
			// becomes "440123" and passes, while "000" becomes "" and fails.
			if(aText.Length > 0)
			{
	            while (aText.Contains(" ") == true)
	            {
	                aText = aText.Replace(" ", "");
	            }

	            if (aText.Length > 0)
	            { 
	                if (aText[0] == '+')
	                {
	                    aText = aText.Replace("+", "");
	                }
	            }

	            while (aText.Length > 0)
	            {
	                if (aText[0] == '0')
	                {
	                    aText = aText.Substring(1, aText.Length - 1);
	                }
	                else
	                {
	                    break;
	                }

	            }
			}

            // Int64.Parse with the current culture and default integer style, so a leading minus
            // sign such as "-123" is also accepted.
            return IsInteger64(aText);
        }

        /// <summary>
        /// Converts a string to DateTime, returns the default date in case of error
        /// </summary>
        /// <param name="aText"></param>
        /// <returns></returns>
        public static DateTime ToDateTime(this string aText)
        {
            // new DateTime() is DateTime.MinValue, 0001-01-01, which IsValidDateTime treats as
            // invalid.
            return ToDateTime(aText, new DateTime());
        }

        /// <summary>
        /// Converts a string to DateTime
        /// </summary>
        /// <param name="aText"></param>
        /// <param name="aDefault"></param>
        /// <returns></returns>
        public static DateTime ToDateTime(this string aText, DateTime aDefault)
        {
            try
            {
                return DateTime.Parse(aText, CultureInfo.GetCultureInfo("en-GB"));
            }
            catch (ArgumentNullException)
            {
                return aDefault;
            }
            catch (FormatException)
            {
                return aDefault;
            }
        }

        /// <summary>
        /// Converts a string to DateTime
        /// </summary>
        /// <param name="aText"></param>
        /// <param name="aDefault"></param>
        /// <returns></returns>
        public static DateTime? ToDateTime(string aText, DateTime? aDefault)
        {
            try
            {
                // Same en-GB parse as the non-nullable overload, but the fallback can be null.
                return DateTime.Parse(aText, CultureInfo.GetCultureInfo("en-GB"));
            }
            catch (ArgumentNullException)
            {
                return aDefault;
            }
            catch (FormatException)
            {
                return aDefault;
            }           
        }

        /// <summary>
        /// Converts a list of strings into a formattable plain String
        /// </summary>
        /// <param name="aListOfString"></param>
        /// <returns></returns>
        public static string ToString(List<string> aListOfString)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var error in aListOfString)
            {
                // AppendLine follows every entry, the last one included; a null list throws.
                sb.AppendLine(error);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Converts a String to decimal, default to 0
        /// </summary>
        /// <param name="aText"></param>
        /// <returns></returns>
        public static decimal ToDecimal(string aText)
        {
            return ToDecimal(aText, 0);
        }


        public static Enum EnumParse(string aValue, Enum aDefaultValue, Action<Exception, string> onError)
        {
            try
            {
                // Null or empty text returns the default without calling onError.
                if (string.IsNullOrEmpty(aValue))
                    return aDefaultValue;

                // The target type comes from aDefaultValue and case is ignored, so "red" matches a
                // member named Red. Enum.Parse also accepts numeric text and returns that number
                // as the enum even when no member has it.
                return (Enum)Enum.Parse(aDefaultValue.GetType(), aValue, true);
            }
            catch (ArgumentNullException ex)
            {
                // Each failure passes the exception and the raw text to onError, then falls
                // through to return aDefaultValue.
                onError(ex, aValue);
            }
            catch (ArgumentException ex)
            {
                onError(ex, aValue);
            }
            catch (OverflowException ex)
            {
                onError(ex, aValue);
            }
            return aDefaultValue;
        }

        /// <summary>
        /// Logs the exception at Standard level if present, then a message tagged with the alert
        /// code. Code 12 produces a message starting "[ac12]" that names the enum type, the
        /// rejected text and the default used.
        /// </summary>
        private static void EnumParseOnError(Exception aErrorThrown, string aValue, Enum aDefaultValue, int aAlertCode)
        {
            if (aErrorThrown != null)
                Log.LogInterface.WriteErrorLog(ELogLevel.Standard, aErrorThrown);

            Log.WriteLog(string.Format("[ac{0}] Error during parsing enum of type: [{1}], value [{2}] is not valid, default value [{3}] used"
                    , aAlertCode
                    , aDefaultValue.GetType()
                    , aValue
                    , aDefaultValue)
                , ELogType.ERROR);
        }

        /// <summary>
        /// A missing or unknown value gives aDefaultValue; a parse failure is written to the log.
        /// </summary>
        public static Enum EnumParse(string aValue, Enum aDefaultValue)
        {
            return EnumParse(aValue, aDefaultValue, (ex, valueToParse) => Log.WriteErrorLog(ex));
        }

        public static Enum EnumParse(this string aValue, Enum aDefaultValue, int aAlertCode)
        {
            // Routes failures to EnumParseOnError so each message carries aAlertCode; the
            // two-argument overload logs just the exception.
            return EnumParse(aValue, aDefaultValue, (ex, valueToParse) => EnumParseOnError(ex, aValue, aDefaultValue, aAlertCode));
        }


        public static decimal ToDecimal(string aInputNumber, decimal aDefault)
        {
            try
            {
                return decimal.Parse(aInputNumber, CultureInfo.InvariantCulture);
            }
            catch (ArgumentNullException)
            {
                return aDefault;
            }
            catch (FormatException)
            {
                return aDefault;
            }
            catch (OverflowException)
            {
                return aDefault;
            }
            catch (ArgumentException)
            {
                return aDefault;
            }
        }

        public static double ToDouble(XmlNode aInputNumberInNode, double aDefault)
        {
            // A missing node gives aDefault; otherwise the node's InnerText is parsed as
            // invariant-culture text.
            if (aInputNumberInNode != null)
                return ToDouble(aInputNumberInNode.InnerText, aDefault);

            return aDefault;
        }

        /// <summary>
        /// Converts a string to double
        /// </summary>
        /// <param name="aInputNumber"></param>
        /// <param name="aDefault"></param>
        /// <returns></returns>
        public static double ToDouble(string aInputNumber, double aDefault)
        {
            try
            {
                return double.Parse(aInputNumber, CultureInfo.InvariantCulture);
            }
            catch (ArgumentNullException)
            {
                return aDefault;
            }
            catch (FormatException)
            {
                return aDefault;
            }
            catch (OverflowException)
            {
                return aDefault;
            }
            catch (ArgumentException)
            {
                return aDefault;
            }
        }

        /// <summary>
        /// Converts an enumeration to an array of its values
        /// </summary>
        /// <param name="enumeration"></param>
        /// <returns></returns>
        public static Enum[] EnumToArray(Enum enumeration)
        {
            // An enum's public static fields are its members, so the array has one entry per
            // member; GetValue ignores its instance argument for static fields.
            System.Reflection.FieldInfo[] fields = enumeration.GetType().GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            Enum[] arrayOfEnums = new Enum[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                arrayOfEnums[i] = (Enum)fields[i].GetValue(enumeration);
            }
            return arrayOfEnums;
        }

        /// <summary>
        /// Converts a string to Integer, returns 0 if error
        /// </summary>
        /// <param name="aText"></param>
        /// <returns></returns>
        public static int ToInt(this string aText)
        {
            return ToInt(aText, 0);
        }

        public static string GetStringNotNull(object aInput, string aDefault)
        {
            // Only null is replaced; any other object, an empty string included, gives its own
            // ToString.
            if (aInput == null)
                return aDefault;
            return aInput.ToString();
        }

        /// <summary>
        /// Converts a string to integer using default value if failed to parse.
        /// </summary>
        /// <param name="aText"></param>
        /// <returns></returns>
        public static int ToInt(this string aText, int aDefault)
        {
            // The handler does nothing, so parse failures here are silent and just return
            // aDefault.
            return ToInt(aText, aDefault, ex => { });
        } 
        public static int ToInt(string aText, int aDefault, Action<Exception> aOnError)
        {
            try
            {
                // Parses with the invariant culture, whereas IsInteger, IsInteger64 and ToLong use
                // the current culture.
                return int.Parse(aText, CultureInfo.InvariantCulture);
            }
            catch (ArgumentNullException ex)
            {
                aOnError(ex);
                return aDefault;
            } 
            catch (FormatException ex)
            {
                aOnError(ex);
                return aDefault;
            } 
            catch (OverflowException ex)
            {
                aOnError(ex);
                return aDefault;
            } 
            catch (ArgumentException ex)
            {
                aOnError(ex);
                return aDefault;
            }
        }

        public static bool IsInteger64(string aText)
        {
            try
            {
                // Used by IsPhoneNumber; any value that fits in a signed 64-bit integer passes,
                // and larger ones fail with OverflowException.
                Int64.Parse(aText);
                return true;
            }
            catch (ArgumentNullException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Converts a string to Integer64 returns 0 if error
        /// </summary>
        /// <param name="aText"></param>
        /// <returns></returns>
        public static long ToLong(string aText)
        {
            return ToLong(aText, 0);
        }

        public static long ToLong(string aText, long aDefault)
        {
            return ToLong(aText, aDefault, ex => { });
        }

        public static long ToLong(string aText, long aDefault, Action<Exception> aOnError)
        {
            try
            {
                // Errors go to aOnError before the default is returned; the two-argument overload
                // supplies a handler that does nothing.
                return Int64.Parse(aText);
            }
            catch (ArgumentNullException ex)
            {
                aOnError(ex);
                return aDefault;
            }
            catch (FormatException ex)
            {
                aOnError(ex);
                return aDefault;
            }
            catch (OverflowException ex)
            {
                aOnError(ex);
                return aDefault;
            }
            catch (ArgumentException ex)
            {
                aOnError(ex);
                return aDefault;
            }
        }

        /// <summary>
        /// Checks if a string can be converted to Integer
        /// </summary>
        /// <param name="aText"></param>
        /// <returns></returns>
        public static bool IsInteger(string aText)
        {
            try
            {
                // The range is that of a 32-bit int, so "3000000000" returns false here but true
                // from IsInteger64.
                int.Parse(aText);
                return true;
            }
            catch (ArgumentNullException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public static string IntegerFormatter(string aStringInput)
        {
            // Text that is not an invariant-culture integer becomes "0", so "12.5" formats as "0".
            return ToInt(aStringInput, 0).ToString();
        }

        public static string EmptyFormatter(string aStringInput)
        {
            return aStringInput;
        }

        public static Color HexStringToColor( string hexColor)
        {
            // Only exactly six hex digits are accepted after the other characters are stripped.
            // "#FF8000" gives red 255, green 128, blue 0, fully opaque, while an eight-digit ARGB
            // value or a short form like "#F80" gives Color.Empty.
            String hc = ExtractHexDigits(hexColor);
            if (hc.Length != 6)
            {
                return Color.Empty;
            }
            String rs = hc.Substring(0, 2);
            String gs = hc.Substring(2, 2);
            String bs = hc.Substring(4, 2);
            Color retColor;
            try
            {
                int r = Int32.Parse(rs, System.Globalization.NumberStyles.HexNumber);
                int g = Int32.Parse(gs, System.Globalization.NumberStyles.HexNumber);
                int b = Int32.Parse(bs, System.Globalization.NumberStyles.HexNumber);
                retColor = Color.FromArgb(r, g, b);
            }
            catch
            {
                return Color.Empty;
            }
            return retColor;
        }

        public static String ExtractHexDigits( String input)
        {
            // remove any characters that are not hex digits (like #)
            System.Text.RegularExpressions.Regex isHexDigit
                = new System.Text.RegularExpressions.Regex("[abcdefABCDEF\\d]+", System.Text.RegularExpressions.RegexOptions.Compiled);
            String newnum = "";
            // Each character is tested on its own. \d in .NET also matches non-ASCII digits, which
            // then fail the hex parse in HexStringToColor and yield Color.Empty. Null input throws
            // at the foreach.
            foreach (char c in input)
            {
                if (isHexDigit.IsMatch(c.ToString()))
                    newnum += c.ToString();
            }
            return newnum;
        }

        public static Color ToColorFromHex( string aHexString, Color aDefault )
        {
        	try
			{
				// Only exceptions, such as a null string, return aDefault; input of the wrong
				// length still returns Color.Empty from HexStringToColor.
				return HexStringToColor(aHexString);
			}
			catch(Exception)
			{
				return aDefault;
			}
        }
                
        public static string ToHex( Color aColor )
        {
        	// ToArgb as hex puts alpha in the first two digits, which are then dropped: opaque
        	// orange 0xFFFF8000 gives "FFFF8000", then "#FF8000". A value of 0, as for
        	// Color.Empty, has only one digit and maps to "#000000".
        	string hexValue = aColor.ToArgb().ToString("x").ToUpper();
			
			if(hexValue.Length > 2)
			{
				hexValue = hexValue.Substring(2);
			}
			else
			{
				hexValue = "000000";
			}
			
        	return "#" + hexValue;
        }
        
        public static string DateTimeFormatter(string aStringInput)
        {
            // A failed parse formats DateTime.MinValue, giving "01/Jan/0001 00:00" in an English
            // culture; the month name and the '/' separator come from the current culture.
            return ToDateTime(aStringInput).ToString("dd/MMM/yyyy HH:mm");
        }

        public static string DateFormatter(string aStringInput)
        {
			return ToDateTime(aStringInput).ToString("dd/MM/yyyy");
        }
        
        public static string StringFormatter(string aStringInput)
        {
            return aStringInput;
        } 

        public static string TimeFormatter(string aStringInput)
        {
			return ToDateTime(aStringInput).ToString("HH:mm");
        }

        public static string DoubleFormatter(string aStringInput)
        {
            // Unparseable text becomes 0 and prints as "0.00". The output's decimal separator
            // follows the current culture, even though the input is read with the invariant one.
            return ToDouble(aStringInput).ToString("0.00");
        }

        public static bool IsDouble(string aInputNumber)
        {
            try
            {
                double.Parse(aInputNumber, CultureInfo.InvariantCulture);
                return true;
            }
            catch (ArgumentNullException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
		
	    /// <summary>
	    /// Load flags and cached values behind the TimeZone and SecondsOffsetFromServerDT
	    /// properties; a false flag means the next read goes to shared preferences.
	    /// </summary>
	    private static bool m_serverTimeZoneLoaded = false;
        private static string m_serverTimeZone = "";
		
        private static bool m_serverDTOffsetLoaded = false;
        private static int m_secondsOffsetFromServerDT = 0;
        
        /// <summary>
        /// Guards CompareServerDTToDeviceDT; the null checks before use recreate it only if it was
        /// ever cleared.
        /// </summary>
        private static object m_dtLockObject = new object();
	}
	

}
