/*
 * Chooses job status colours for escalation levels, decides whether a job's alerts are present or
 * already due, and stores colour settings sent by the server. Colours come from system directory
 * keys that have built-in hex defaults. UpdateFromServer writes the key/value rows that those
 * lookups later read. The alert helpers compare each JobAlert's AlertDT with the current time from
 * TConverting.
 */
using System;
using System.Linq;
using Aldator.Common;
using Aldator.Connect.Common;
using Android.Graphics;
using System.Xml;
using Aldator.Connect.JobLibrary.JobData.JobAlerts;

namespace Aldator.Connect.JobLibrary.JobData
{
  public class EscalationSupport
  {
    /// <summary>
    /// Levels 1 to 3 each have their own escalation key, while 0 and 4 share the overdue colour;
    /// any other level throws ArgumentException. For example, level 2 with nothing stored returns
    /// "#FF84FF".
    /// </summary>
    public static string GetColourForAlertLevelHexString(int alertLevel)
    {
      switch (alertLevel)
      {
        case 1:
          return GetColour("company.display.colours.jobstatus.escalation1", "FFB9FF");
        case 2:
          return GetColour("company.display.colours.jobstatus.escalation2", "FF84FF");
        case 3:
          return GetColour("company.display.colours.jobstatus.escalation3", "FF51A8");
        case 0:
        case 4:
          return GetColour("company.display.colours.jobstatus.processingoverdue", "FA6641");
        default:
          throw new ArgumentException("Unsupported alert level of [" + alertLevel.ToString() + "] in GetColourForAlertLevel");
      }
    }

    public static Color GetColourForAlertLevel(int alertLevel)
    {
      string colour = EscalationSupport.GetColourForAlertLevelHexString(alertLevel);
      return Color.ParseColor(colour);
    }

    /// <summary>
    /// Falls back to the default when the stored value is null or empty. Adds "#" when it is
    /// missing, because Color.ParseColor expects a leading hash.
    /// </summary>
    private static string GetColour(string sysKey, string aDefault)
    {
      string colour = SysDirManager.GetSysDirValue(sysKey, aDefault);
      if (colour == null || colour == "")
      {
        colour = aDefault;
      }
      if (!colour.Contains("#"))
      {
        colour = "#" + colour;
      }
      return colour;
    }

    /// <summary>
    /// True only when ProcessByDT is set and at least one alert time is earlier than now. A job
    /// with no alerts or no process-by time is never triggered.
    /// </summary>
    public static bool AreAnyAlertsTriggered(JobDetails jobDetail)
    {
      bool alertsTriggered = false;
      if (jobDetail.ProcessByDT.HasValue && jobDetail.Alerts != null && jobDetail.Alerts.Count > 0)
      {
        DateTime currentDT = TConverting.GetCurrentDT();
        for (int i = 0; i < jobDetail.Alerts.Count; i++)
        {
          if (jobDetail.Alerts[i].AlertDT < currentDT)
          {
            alertsTriggered = true;
            break;
          }
        }
      }
      return alertsTriggered;
    }

    /// <summary>
    /// Unlike AreAnyAlertsTriggered, this ignores the current time. A ProcessByDT earlier than the
    /// first fixed cutoff counts as unset, and only alerts dated after the later cutoff count as
    /// real.
    /// </summary>
    public static bool AreAlertsPresent(JobDetails jobDetail)
    {
      bool foundAlert = false;
      if (!jobDetail.ProcessByDT.HasValue || jobDetail.ProcessByDT.Value < new DateTime(1900, 1, 1))
      {
        return false;
      }
      if (jobDetail.Alerts != null && jobDetail.Alerts.Count > 0)
      {
        for (int i = 0; i < jobDetail.Alerts.Count; i++)
        {
          if (jobDetail.Alerts[i].AlertDT > new DateTime(2010, 1, 1))
          {
            foundAlert = true;
            break;
          }
        }
      }
      return foundAlert;
    }

    /// <summary>
    /// Scans from the end of the list and returns the last-positioned alert whose time has passed.
    /// Returns null when none has passed, which includes an empty list.
    /// </summary>
    public static JobAlert GetJobAlert(JobAlertList alerts)
    {
      JobAlert alert = null;
      DateTime currentDT = TConverting.GetCurrentDT();
      for (int i = (alerts.Count - 1); i >= 0; i--)
      {
        if (alerts[i].AlertDT <= currentDT)
        {
          alert = alerts[i];
          break;
        }
      }
      return alert;
    }

    /// <summary>
    /// Starts at Count - 1, so an empty list returns -1 without looping, and when no alert has
    /// passed the i == 0 branch also gives -1. Example: alerts [Escalation Level 1 passed,
    /// Escalation Level 2 future] return 0.
    /// </summary>
    public static int GetInsertionIndexFromAlerts(JobAlertList alerts)
    {
      int lastAlertIndex = alerts.Count - 1;
      DateTime currentDT = TConverting.GetCurrentDT();
      for (int i = (alerts.Count - 1); i >= 0; i--)
      {
        if (alerts[i].AlertDT <= currentDT)
        {
          lastAlertIndex = GetIndexFromAlertName(alerts[i].AlertName);
          break;
        }
        else if (i == 0)
        {
          lastAlertIndex = -1;
        }
      }
      return lastAlertIndex;
    }

    /// <summary>
    /// Names are matched case-insensitively. Levels 1, 2 and 3 map to 0, 1 and 2 and overdue maps
    /// to 3; unknown names are logged and give -1.
    /// </summary>
    private static int GetIndexFromAlertName(string alertName)
    {
      switch (alertName.ToLower())
      {
        case "overdue":
          return 3;
        case "escalation level 1":
          return 0;
        case "escalation level 2":
          return 1;
        case "escalation level 3":
          return 2;
      }
      Log.WriteLog("Unknown alert name of :" + alertName, ELogType.error);
      return -1;
    }

    /// <summary>
    /// Searches only direct children: results, then each row's syskey and sysval. Rows missing
    /// either are skipped, and failures are raised as alerts rather than thrown.
    /// </summary>
    public static void UpdateFromServer(XmlNode itemNode)
    {
      try
      {
        XmlNode resultsNode = XMLFuncs.FindNodeNonRecursive("results", itemNode);
        if (resultsNode != null)
        {
          XmlNode sysKeyNode, sysValueNode;
          string sysKey, sysValue;
          foreach (XmlNode rowNode in XMLFuncs.FindNodesNonRecursive("row", resultsNode))
          {
            sysKeyNode = XMLFuncs.FindNodeNonRecursive("syskey", rowNode);
            if (sysKeyNode != null)
            {
              sysKey = sysKeyNode.InnerText;
              sysValueNode = XMLFuncs.FindNodeNonRecursive("sysval", rowNode);
              if (sysValueNode != null)
              {
                sysValue = sysValueNode.InnerText;
                SysDirManager.SaveSysdirValue(sysKey, sysValue);
              }
            }
          }
        }
      }
      catch (System.Exception error)
      {
        AlertHandler.SendAlert(6896, "A problem occurred in EscalationSupport.UpdateFromServer", error, 2);
      }
    }
  }

}
