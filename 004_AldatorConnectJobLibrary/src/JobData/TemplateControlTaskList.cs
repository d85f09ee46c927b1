/*
 * Holds the tasks of a task-list template control, reports completion counts and recharge totals,
 * and writes the list to XML. A task counts as recharged when its Recharged flag is set. The NET
 * and VAT totals of recharged tasks feed both the signature prompt and the summed cost.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.ServerCommunication;
using System.Xml;

namespace Aldator.Connect.JobLibrary.JobData
{
  public class TemplateControlTaskList
  {
    private List<TemplateControlTaskListItem> m_items = new List<TemplateControlTaskListItem>();
    public List<TemplateControlTaskListItem> Items { get { return m_items; } set { m_items = value; } }

    public string ControlType
    {
      get
      {
        return "tasklist";
      }
    }

    /// <summary>
    /// When the DisplayCostInRecharge setting is on (the default), NET and VAT are summed and shown
    /// with the gross. For example, NET 10 and 20 with VAT 2 and 4 give " Please sign below to
    /// confirm recharge of £36.00 (£30.00 + £6.00 VAT)". When the setting is off, only the task
    /// count is shown, with "s" added when there is more than one task.
    /// </summary>
    public string GetRechargeSignatureString(int jobID)
    {
      List<TemplateControlTaskListItem> recharedItems = GetAllRechargedTasks(jobID);
      StringBuilder signatureMessage = new StringBuilder();

      if (Settings.GetSettings("GetRechargeSignatureString").GetSettingValueBoolean("DisplayCostInRecharge", true))
      {
        double vatTotalAmount = recharedItems.Sum(i => i.VATTotal);
        double netTotalAmount = recharedItems.Sum(i => i.NETTotal);
        double grossTotalAmount = vatTotalAmount + netTotalAmount;
        signatureMessage.Append(" Please sign below to confirm recharge of £" + grossTotalAmount.ToString("0.00"));
        signatureMessage.Append(" (£" + netTotalAmount.ToString("0.00") + " + £" + vatTotalAmount.ToString("0.00") + " VAT)");
      }
      else
      {
        signatureMessage.Append(" Please sign below to confirm recharge for " + recharedItems.Count.ToString() + " task");
        if (recharedItems.Count > 1)
        {
          signatureMessage.Append("s");
        }
      }
      return signatureMessage.ToString();
    }

    /// <summary>
    /// Adds NET and VAT for each recharged task, giving the same gross that the signature string
    /// shows.
    /// </summary>
    public double GetSumOfRechargedTasks(int jobID)
    {
      double rechargingCost = 0;
      List<TemplateControlTaskListItem> recharedItems = GetAllRechargedTasks(jobID);
      foreach (TemplateControlTaskListItem item in recharedItems)
      {
        rechargingCost += item.NETTotal + item.VATTotal;
      }
      return rechargingCost;
    }

    /// <summary>
    /// Filters on the Recharged flag alone.
    /// </summary>
    public List<TemplateControlTaskListItem> GetAllRechargedTasks(int jobID)
    {
      return Items.Where(i => i.Recharged).ToList();
    }

    /// <summary>
    /// Returns true for an empty list.
    /// </summary>
    public bool AreAllTasksComplete()
    {
      foreach (TemplateControlTaskListItem item in Items)
      {
        if (!item.Complete)
        {
          return false;
        }
      }
      return true;
    }

    public int GetNoOfCompleteTasks()
    {
      int completed = 0;
      foreach (TemplateControlTaskListItem item in Items)
      {
        if (item.Complete)
        {
          completed++;
        }
      }
      return completed;
    }

    /// <summary>
    /// Produces &lt;tasks type="tasklist"&gt;&lt;items&gt;…&lt;/items&gt;&lt;/tasks&gt; with one
    /// child per item, in list order.
    /// </summary>
    public XmlElement SaveXML(XmlDocument xDoc)
    {
      XmlElement tasksNode = xDoc.CreateElement("tasks");
      XmlAttribute typeAtt = xDoc.CreateAttribute("type");
      XmlElement itemsNode = xDoc.CreateElement("items");
      typeAtt.InnerText = ControlType;
      tasksNode.AppendChild(itemsNode);
      tasksNode.Attributes.Append(typeAtt);
      foreach (TemplateControlTaskListItem item in m_items)
      {
        itemsNode.AppendChild(item.SaveXML(xDoc));
      }
      return tasksNode;
    }
  }
}
