/*
 * Represents one visit in a site's history: either a single job with its iterations, or a project
 * whose ProjectVisits hold nested visits. LoadFromXML picks the project or job reader from the
 * "isproject" element, and SaveToXML writes the matching layout, so the readers and writers must
 * stay in step. Projects write isproject "Y", projecttype and a projectvisits element; jobs write
 * their iteration elements directly. The overview methods build display text from the latest
 * iteration or from the newest date across a project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.JobData {
  public class SiteVisit {
    /// <summary>
    /// Both lists start empty so that the loaders and callers can add items without null checks.
    /// </summary>
    public SiteVisit() {
      ProjectVisits = new List<SiteVisit>();
      this.Iterations = new List<SiteIteration>();
    }

    public int JobID { get; set; }

    public string JobNO { get; set; }

    public string Description { get; set; }

    public bool IsProject { get; set; }

    public string ProjectType { get; set; }

    public List<SiteVisit> ProjectVisits { get; set; }

    public List<SiteIteration> Iterations { get; set; }

    public static SiteVisit LoadFromXML(XmlNode visitNode) {
      SiteVisit retVal;
      var isProject = false;
      // A visit without an isproject element is read as a job.
      XmlNode isProjectNode = XMLFuncs.FindNodeNonRecursive("isproject", visitNode);
      if (isProjectNode != null) {
        isProject = isProjectNode.InnerText.ToBoolean();
      }

      if (isProject) {
        retVal = LoadProjectFromXML(visitNode);
      }
      else {
        retVal = LoadJobFromXML(visitNode);
      }
      return retVal;
    }

    private static SiteVisit LoadJobFromXML(XmlNode visitNode) {
      var retVal = new SiteVisit();
      XmlNode node = XMLFuncs.FindNodeNonRecursive("jobid", visitNode);
      // The found node is used without a null check, so jobid, jobno and description are expected
      // to be present. A non-numeric jobid makes int.Parse throw.
      retVal.JobID = int.Parse(node.InnerText);

      node = XMLFuncs.FindNodeNonRecursive("jobno", visitNode);
      retVal.JobNO = node.InnerText;

      node = XMLFuncs.FindNodeNonRecursive("description", visitNode);
      // Removes every "Â" character from the job description. The project reader does not do this.
      retVal.Description = node.InnerText.Replace("Â", "");

      List<XmlNode> iterationNodes = XMLFuncs.FindNodesNonRecursive("iteration", visitNode);
      foreach (XmlNode n in iterationNodes) {
        retVal.Iterations.Add(SiteIteration.LoadFromXML(n));
      }
      return retVal;
    }

    public string GetJobType() {
      // The last iteration is taken as the current one. An empty Iterations list throws.
      return this.Iterations[this.Iterations.Count - 1].JobType;
    }

    public string GetJobOverview() {
      SiteIteration iteration = this.Iterations[this.Iterations.Count - 1];
      string outcome;
      // For example, an outcome of "Fixed" with dates gives "Fixed on" plus the latest date as
      // dd/MM/yyyy, then "by" and the assignee. An empty outcome reads "Processed".
      if (string.IsNullOrEmpty(iteration.Outcome)) {
        outcome = "Processed";
      }
      else {
        outcome = iteration.Outcome;
      }

      if (iteration.DTs.Count > 0) {
        outcome += " on " + iteration.DTs.Max().ToString("dd/MM/yyyy");
      }

      outcome += " by " + iteration.AssignedTo;
      return outcome;
    }

    public string GetProjectOverview() {
      // The count picks the singular or plural: one visit gives "1 job", three give "3 jobs".
      string retVal = this.ProjectVisits.Count.ToString();
      if (this.ProjectVisits.Count == 1) {
        retVal += " job";
      }
      else {
        retVal += " jobs";
      }

      // Needs at least one date across the child iterations, since Max on an empty sequence
      // throws.
      DateTime maxDT = this.ProjectVisits.SelectMany(i => i.Iterations).SelectMany(d => d.DTs).Max();
      retVal += ", completed on " + maxDT.ToString("dd/MM/yyyy");
      return retVal;
    }

    /// <summary>
    /// Returns null rather than throwing when there are no visits, iterations or dates.
    /// </summary>
    public DateTime? GetMostRecentDT() {
      if (IsProject) {
        if (ProjectVisits.Count == 0) {
          return null;
        }
        // Only direct child visits' own iterations are read, so dates inside a nested project's
        // children are not included.
        List<DateTime> projectDTs = ProjectVisits.SelectMany(v => v.Iterations).SelectMany(i => i.DTs).ToList();
        if (projectDTs.Count == 0) {
          return null;
        }
        return projectDTs.Max();
      }
      if (Iterations.Count == 0) {
        return null;
      }
      List<DateTime> dts = Iterations.SelectMany(i => i.DTs).ToList();
      if (dts.Count == 0) {
        return null;
      }
      return dts.Max();
    }

    private static SiteVisit LoadProjectFromXML(XmlNode visitNode) {
      var retVal = new SiteVisit();
      retVal.IsProject = true;
      XmlNode node = XMLFuncs.FindNodeNonRecursive("jobid", visitNode);
      retVal.JobID = int.Parse(node.InnerText);

      node = XMLFuncs.FindNodeNonRecursive("jobno", visitNode);
      retVal.JobNO = node.InnerText;

      node = XMLFuncs.FindNodeNonRecursive("description", visitNode);
      retVal.Description = node.InnerText;

      node = XMLFuncs.FindNodeNonRecursive("projecttype", visitNode);
      retVal.ProjectType = node.InnerText;

      XmlNode projectNode = XMLFuncs.FindNodeNonRecursive("projectvisits", visitNode);
      // Each child goes back through LoadFromXML, so a child can itself be a project.
      List<XmlNode> projectVisits = XMLFuncs.FindNodesNonRecursive("visit", projectNode);
      foreach (XmlNode n in projectVisits) {
        retVal.ProjectVisits.Add(LoadFromXML(n));
      }
      return retVal;
    }

    public void SaveToXML(XmlNode visitHistoryNode, XmlDocument doc) {
      if (IsProject) {
        SaveProjectToXML(visitHistoryNode, doc);
        return;
      }
      SaveJobToXML(visitHistoryNode, doc);
    }

    private void SaveProjectToXML(XmlNode visitHistoryNode, XmlDocument doc) {
      // This layout is what LoadProjectFromXML expects: the isproject flag, projecttype, and the
      // child visits under projectvisits.
      XmlElement visitNode = XMLFuncs.AddNode(visitHistoryNode, doc, "visit", "");
      XMLFuncs.AddNode(visitNode, doc, "jobid", this.JobID.ToString());

      XMLFuncs.AddNode(visitNode, doc, "jobno", this.JobNO);

      XMLFuncs.AddNode(visitNode, doc, "description", this.Description);

      XMLFuncs.AddNode(visitNode, doc, "isproject", "Y");

      XMLFuncs.AddNode(visitNode, doc, "projecttype", this.ProjectType);

      XmlNode projectVisitsNode = XMLFuncs.AddNode(visitNode, doc, "projectvisits", "");
      foreach (SiteVisit v in this.ProjectVisits) {
        v.SaveToXML(projectVisitsNode, doc);
      }
    }

    private void SaveJobToXML(XmlNode visitHistoryNode, XmlDocument doc) {
      XmlNode visitNode = XMLFuncs.AddNode(visitHistoryNode, doc, "visit", "");
      XMLFuncs.AddNode(visitNode, doc, "jobid", this.JobID.ToString());

      XMLFuncs.AddNode(visitNode, doc, "jobno", this.JobNO);

      XMLFuncs.AddNode(visitNode, doc, "description", this.Description);

      // Iterations are written directly under the visit element, where LoadJobFromXML reads them
      // non-recursively.
      foreach (SiteIteration i in this.Iterations) {
        i.SaveToXML(visitNode, doc);
      }
    }
  }
}
