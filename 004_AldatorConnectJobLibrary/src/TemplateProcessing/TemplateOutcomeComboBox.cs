/*
 * A combo box for job outcomes. LoadTemplateXML loads the base combo settings first, then reads
 * the outcomes from a separate XML element. The outcome list always starts with the "<Please
 * Select>" placeholder, followed by one entry per child element, with flags taken from that
 * element's attributes. The spinner items are built from the outcome values. The filter methods
 * can rebuild the spinner with a subset, so GetSelectedOutcomeData finds the selected outcome by
 * its text rather than its position. SaveJobXML writes the selected value into the job XML and
 * writes nothing while the placeholder or no item is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Android.Content;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData.Outcome;
using Aldator.Common;
using Android.Widget;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
	public class TemplateOutcomeComboBox : TemplateComboBox
	{
        #region Private Data
		private OutcomeDataList m_Outcomes = new OutcomeDataList();
        #endregion

        #region Const
		/// <summary>
		/// The placeholder is always the first entry after LoadOutcomes. An XML outcome with the
		/// same text would resolve to the placeholder in GetSelectedOutcomeData, because
		/// FirstOrDefault takes the earliest match.
		/// </summary>
		public const string DEFAULT_OUTCOME_VALUE = "<Please Select>";
        #endregion

        #region Public Properties
		public OutcomeDataList Outcomes
        {
			get { return m_Outcomes; }
			set { m_Outcomes = value; }
        }

		#endregion

        #region Constructor
		public TemplateOutcomeComboBox(TemplatePage parentPage) : base(parentPage)
        {

        }

		public void LoadTemplateXML(XmlNode dataNode, Context context, XmlElement outcomes, bool isForDisplay)
        {
			// The base load runs first, so Name is set before LoadOutcomes may use it in its
			// alert. The outcome spinner items are assigned afterwards.
			LoadTemplateXML(dataNode, context, isForDisplay);
			LoadOutcomes(outcomes);
        }
		/// <summary>
		/// Looks up the outcome by the text of the selected spinner item, so spinner positions need
		/// not match Outcomes indexes after a filtered reload.
		/// </summary>
		public OutcomeData GetSelectedOutcomeData()
		{
			if (SpinnerInstance == null)
			{
				return null;
			}
			int index = SpinnerInstance.SelectedItemPosition;
			// SelectedItemPosition is -1 when nothing is selected.
			if (index == -1)
			{
				return null;
			}
			if (Outcomes == null)
			{
				return null;
			}
			// SpinnerItems is indexed by the spinner's position. While the placeholder is in the
			// list, position 0 returns the placeholder OutcomeData.
			string selectedValue = SpinnerItems[index].Value;
			// If values repeat, the earliest match wins; if nothing matches, the result is null.
			return Outcomes.FirstOrDefault(o => o.Value == selectedValue);
		}
        #endregion

        #region Public Methods
		public void LoadOutcomes(XmlNode eOutcomes)
		{
			// Clearing first means a repeated call replaces the outcomes rather than adding to
			// them.
			Outcomes.Clear();

			// The placeholder is added even when eOutcomes is null. In that case the spinner is
			// not reloaded, so SpinnerItems keeps its earlier contents.
			OutcomeData nextOutcome = new OutcomeData();
			Outcomes.Add(nextOutcome);
			nextOutcome.Value = DEFAULT_OUTCOME_VALUE;

			if (eOutcomes != null)
			{
				// Each child element becomes one outcome in document order. For example, a child
				// with text "Completed" becomes Outcomes[1], right after the placeholder.
				foreach (XmlElement child in eOutcomes.ChildNodes)
				{
					nextOutcome = new OutcomeData();
					Outcomes.Add(nextOutcome);
					nextOutcome.Value = child.InnerText;

					// Attributes with names not listed below are ignored. A repeated attribute
					// name would overwrite the earlier value.
					foreach (XmlAttribute att in child.Attributes)
					{
						switch (att.Name)
						{
							case EXmlAttributeText.enforceprint:
								nextOutcome.EnforcePrint = TConverting.ToBoolean(att.InnerText);
								break;
							case EXmlAttributeText.enforcesign:
								nextOutcome.EnforceSign = TConverting.ToBoolean(att.InnerText);
								break;
							case EXmlAttributeText.enforcevalidate:
								nextOutcome.EnforceValidate = TConverting.ToBoolean(att.InnerText);
								break;
							case EXmlAttributeText.allowreschedule:
								nextOutcome.AllowRescheduling = TConverting.ToBoolean(att.InnerText);
								break;
							case EXmlAttributeText.jobfinished:
								nextOutcome.JobFinished = TConverting.ToBoolean(att.InnerText);
								break;
							case EXmlAttributeText.setjobflag:
								nextOutcome.SetJobFlag = TConverting.ToBoolean(att.InnerText);
								break;
							case EXmlAttributeText.jobflag:
								nextOutcome.JobFlag = att.InnerText;
								break;
							case EXmlAttributeText.resettravel:
								nextOutcome.ResetTravel = TConverting.ToBoolean(att.InnerText);
								break;
							case EXmlAttributeText.prompt:
								nextOutcome.Prompt = att.InnerText;
								break;
							case EXmlAttributeText.documentoutput:
								nextOutcome.DocumentOutput = att.InnerText;
								break;
							case EXmlAttributeText.spoolqueue:
								nextOutcome.SpoolQueue = att.InnerText;
								break;
						}
					}

				}
				LoadOutcomesIntoSpinner();
			}
            else
            {
				// With no outcomes element, Outcomes holds only the placeholder and an alert names
				// this control.
				AlertHandler.SendAlert(JobLibrary.Alerts.AlertNumbers.OUTCOMES_DATA_MISSING, "No data for outcome control [" + this.Name + "]");
			}
		}

		/// <summary>
		/// Values are taken in Outcomes order, placeholder included, so spinner position n matches
		/// Outcomes index n until a filter method replaces SpinnerItems.
		/// </summary>
		protected void LoadOutcomesIntoSpinner()
		{
			List<string> outcomes = new List<string>();
			foreach (var outcome in Outcomes)
			{
				outcomes.Add(outcome.Value);
			}
			SpinnerItems = SpinnerItemList.LoadFromList(outcomes);
		}
		/// <summary>
		/// With a spinner, position 0 is treated as the placeholder, and it or -1 returns without
		/// writing any element. Without a spinner, Value is written as it is. Example: with items
		/// [placeholder, A, B] and position 2 selected, the method appends an element named after
		/// Name, with the type attribute and the text B.
		/// </summary>
		public override void SaveJobXML(ref XmlElement eJobData, XmlDocument xDoc, bool jobDone = false)
        {
			string output = "";
			if (SpinnerInstance != null)
			{
				var selectedIndex = SpinnerInstance.SelectedItemPosition;
				if (selectedIndex > 0)
				{
					output = SpinnerItems[selectedIndex].Value;
				}
				else
				{
					return;
				}
			}
			else
			{
				output = Value;
			}

			// CreateElement needs Name to be a valid XML name; otherwise it throws XmlException.
			XmlElement elem = xDoc.CreateElement(Name);

			XmlAttribute att = xDoc.CreateAttribute(ETemplateXmlAttribute.type);
			att.Value = this.Type;
			elem.Attributes.Append(att);

			elem.InnerText = output;
			eJobData.AppendChild(elem);
		}
        #endregion

        #region Public Methods

        /// <summary>
        /// Since this outcome is non-validate/sig, there is no point in it being shown. Let's keep it out of the list to begin with
        /// </summary>
        public void OnlyShowNonValidatingAndNonSigningOutcomes(OutcomeData selected)
        {
            // Keeps only outcomes that enforce neither signing nor validation. The spinner is
            // rebuilt only when the count differs, so repeat calls keep the current items and
            // selection. Example: with 5 outcomes of which 2 enforce signing, 3 items replace the
            // 5.
            List<string> outcomes = new List<string>(Outcomes.Where(o => o.EnforceSign == false && o.EnforceValidate == false).ToList().Select(o => o.Value));
			if (SpinnerItems.Count != outcomes.Count)
            {
				SpinnerItems = SpinnerItemList.LoadFromList(outcomes);
			} 
		}

		/// <summary>
		/// Show all of the outcomes. The array will contain all outcomes (this is currently only used for email outcomes, but leaving it generic
		/// in case there are more). Since they are isolated, there should be no chance the template contains outcomes that won't change visibility status
		/// </summary>
		public void ShowAllOutcomes(OutcomeData selected)
		{
			// Restores every outcome, placeholder included. After the filter above left 3 of 5,
			// the count differs, so all 5 items return.
			List<string> outcomes = new List<string>(Outcomes.Select(o => o.Value));
			if (SpinnerItems.Count != outcomes.Count)
			{
				SpinnerItems = SpinnerItemList.LoadFromList(outcomes);
			}
		}
		#endregion
	}
}
