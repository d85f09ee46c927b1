/*
 * Carries the details of newly saved jobs as the payload of a NewJob notification, holding the
 * given sequence by reference.
 */
using System.Collections.Generic;

namespace Aldator.Connect.JobLibrary.JobData {
  public class NewJobArrivedData {
    private IEnumerable<JobDetails> m_jobDetails;

    public IEnumerable<JobDetails> JobDetails {
      get { return this.m_jobDetails; }
      private set { this.m_jobDetails = value; }
    }

    public NewJobArrivedData(IEnumerable<JobDetails> jobDetails) {
      this.m_jobDetails = jobDetails;
    }
  }
}
