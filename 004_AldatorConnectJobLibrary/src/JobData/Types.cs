/*
 * Parses text into an EHandHeldEditMode through TConverting.EnumParse, passing notSet as the
 * second argument.
 */
using Aldator.Common;


namespace Aldator.Connect.JobLibrary.JobData
{
	public class Types
	{
        public static EHandHeldEditMode ToEHandHeldEditMode(string value)
        {
            return (EHandHeldEditMode)TConverting.EnumParse(value, EHandHeldEditMode.notSet, 3365);
        }
    }
}
