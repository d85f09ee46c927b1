/*
 * A list of site visits, together with a flag recording whether the server has been queried for
 * this history. It reads and writes the list under a "visithistory" element, and each SiteVisit
 * handles its own XML. Lookups find a visit by job ID or an iteration by iteration ID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.JobData {
  public class SiteHistory : List<SiteVisit> {
    public bool HasServerBeenQueried { get; set; }

    public SiteHistory() { }

    public static SiteHistory LoadFromXML(XmlNode dataNode) {
      var retVal = new SiteHistory();

      XmlNode visitHistoryNode;
      // Accepts either the visithistory element itself or a node containing it.
      if (dataNode.Name == "visithistory") {
        visitHistoryNode = dataNode;
      }
      else {
        visitHistoryNode = XMLFuncs.FindNode("visithistory", dataNode);
      }
      foreach (XmlNode n in XMLFuncs.FindNodesNonRecursive("visit", visitHistoryNode)) {
        retVal.Add(SiteVisit.LoadFromXML(n));
      }

      XmlNode hasBeenQueried = XMLFuncs.FindNodeNonRecursive("hasserverbeenqueried", visitHistoryNode);
      if (hasBeenQueried != null) {
        // A missing element leaves the flag false. SaveToXML stores the flag as "Y" or "N".
        retVal.HasServerBeenQueried = hasBeenQueried.InnerText.ToBoolean(false);
      }
      return retVal;
    }

    public void SaveToXML(XmlNode visitHistoryNode, XmlDocument doc) {
      foreach (SiteVisit v in this) {
        v.SaveToXML(visitHistoryNode, doc);
      }

      XMLFuncs.AddNode(visitHistoryNode, doc, "hasserverbeenqueried", this.HasServerBeenQueried ? "Y" : "N");
    }

    public SiteIteration GetIteration(int iterationID) {
      SiteIteration iteration = null;
      foreach (SiteVisit visit in this) {
        if (visit.IsProject) {
          // Only the iterations of a project's direct child visits are searched. SingleOrDefault
          // throws if one visit holds two iterations with the same ID.
          iteration =
              visit.ProjectVisits.SelectMany(i => i.Iterations).SingleOrDefault(i => i.IterationID == iterationID);
        }
        else {
          iteration = visit.Iterations.SingleOrDefault(i => i.IterationID == iterationID);
        }
        if (iteration != null) {
          break;
        }
      }
      return iteration;
    }

    public SiteVisit GetVisit(int jobID) {
      // SingleOrDefault throws if two visits share the job ID.
      return this.SingleOrDefault(i => i.JobID == jobID);
    }
  }
}
