/*
 * Holds the outcome of a validation pass: a validated flag, reason strings, the views found
 * invalid and valid, whether an outcome prompt is needed, and an optional outcome. It has no logic
 * of its own. The lists start empty and the flags false, so a new instance reads as not validated.
 */
namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    using System;
    using System.Collections.Generic;
    using Aldator.Connect.JobLibrary.JobData;
    using Aldator.Connect.Common;
    using Android.Views;
    using Aldator.Common;

    public class ValidationResult
    {
        public bool Validated
        {
            get { return m_validated; }
            set { m_validated = value; }
        }

        public List<String> Reasons
        {
            get { return m_reasons; }
            set { m_reasons = value; }
        }

        public List<View> InvalidViews
        {
            get { return m_invalidViews; }
            set { m_invalidViews = value; }
        }

        public List<View> ValidViews
        {
            get { return m_validViews; }
            set { m_validViews = value; }
        }

        public bool OutcomePromptRequired
        {
            get { return m_outComePromptRequired; }
            set { m_outComePromptRequired = value; }
        }

        public Aldator.Connect.JobLibrary.JobData.Outcome.OutcomeData OutCome
        {
            get { return m_outCome; }
            set { m_outCome = value; }
        }

        private bool m_validated = false;
        private bool m_outComePromptRequired = false;
        /// <summary>
        /// The lists are created up front so callers can add to them without null checks, though
        /// the setters can still replace them.
        /// </summary>
        private List<String> m_reasons = new List<string>();
        private List<View> m_invalidViews = new List<View>();
        private List<View> m_validViews = new List<View>();
        /// <summary>
        /// Stays null until a caller assigns an outcome.
        /// </summary>
        private JobData.Outcome.OutcomeData m_outCome= null;
    }

    

}
