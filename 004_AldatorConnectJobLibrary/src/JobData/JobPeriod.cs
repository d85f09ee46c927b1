/*
 * Job period type that adds nothing to PeriodBase; its constructor only calls the base
 * constructor.
 */
namespace Aldator.Connect.JobLibrary.JobData
{
  public class JobPeriod : PeriodBase
  {
    public JobPeriod()
      : base()
    {

    }
  }
}
