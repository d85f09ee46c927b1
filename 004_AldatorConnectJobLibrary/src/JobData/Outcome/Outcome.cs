/*
 * Holds one outcome choice, a text value plus flags and settings, and round-trips it through XML.
 * SaveXML writes an outcome element containing one item element: the item's text is the value and
 * its attributes carry the rest. LoadXML reads the same shape back. Booleans are written as Y or N
 * and read back through TConverting.ToBoolean. OutcomeDataList is a plain list of these objects.
 */
namespace Aldator.Connect.JobLibrary.JobData.Outcome 
{ 
    public class OutcomeData
    {
        /// <summary>
        /// String fields start empty, so a fresh instance serialises with empty attribute values.
        /// </summary>
        private string m_Value = "";
        private string m_JobFlag = "";
        private string m_Prompt = "";
        private string m_DocumentOutput = "";
        private string m_SpoolQueue = "";

        /// <summary>
        /// AllowRescheduling is not assigned here and keeps the bool default of false like the
        /// others.
        /// </summary>
        public OutcomeData()
        {
            EnforcePrint = false;
            EnforceSign = false;
            EnforceValidate = false;
            ResetTravel = false;
            JobFinished = false;
            SetJobFlag = false;
        }

        public string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        /// <summary>
        /// EnforcePrint and SetJobFlag have private getters: outside code can set them, but only
        /// this class, for example SaveXML, can read them.
        /// </summary>
        public bool EnforcePrint { private get; set; }
        public bool EnforceSign { get; set; }
        public bool EnforceValidate { get; set; }
        public bool AllowRescheduling { get; set; }
        public bool JobFinished { get; set; }
        public bool SetJobFlag { private get; set; }

        public string JobFlag
        {
            get { return m_JobFlag; }
            set { m_JobFlag = value; }
        }

        public bool ResetTravel { get; set; }

        public string Prompt
        {
            get { return m_Prompt; }
            // Stored trimmed, also when loaded from XML; assigning null makes Trim throw
            // NullReferenceException.
            set { m_Prompt = value.Trim(); }
        }

        /// <summary>
        /// DocumentOutput and SpoolQueue are write-only; their values are read only by SaveXML.
        /// </summary>
        public string DocumentOutput
        {
            set { m_DocumentOutput = value; }
        }

        public string SpoolQueue
        {
            set { m_SpoolQueue = value; }
        }
        public override string ToString()
        {
            return m_Value;
        }

        /// <summary>
        /// Equality depends on Value alone, ignoring every flag. Anything that is not an
        /// OutcomeData, null included, throws instead of returning false.
        /// </summary>
        public bool Equals2(object obj)
        {
            if (obj is OutcomeData)
            {
                return (m_Value == ((OutcomeData)obj).m_Value);
            }

            throw new Aldator.Common.Exceptions.AldatorBaseException(3882, "Equals object is not an Outcome.");
        }

        /// <summary>
        /// The element is created in doc but not attached there, so the caller must append the
        /// returned outcome element where it belongs.
        /// </summary>
        public System.Xml.XmlElement SaveXML(System.Xml.XmlDocument doc)
        {
            var eOutcome = doc.CreateElement("outcome");
            var eOutcomeItem = doc.CreateElement("item");
            var aEnforcePrint = doc.CreateAttribute("enforceprint");
            var aEnforceSign = doc.CreateAttribute("enforcesign");
            var aEnforceValidate = doc.CreateAttribute("enforcevalidate");
            var aAllowReschedule = doc.CreateAttribute("allowreschedule");
            var aJobFinished = doc.CreateAttribute("jobfinished");
            var aSetJobFlag = doc.CreateAttribute("setjobflag");
            var aJobFlag = doc.CreateAttribute("jobflag");
            var aResetTravel = doc.CreateAttribute("resettravel");
            var aPrompt = doc.CreateAttribute("prompt");
            var aDocumentOutput = doc.CreateAttribute("documentoutput");
            var aSpoolQueue = doc.CreateAttribute("spoolqueue");
            eOutcomeItem.InnerText = m_Value;
            aEnforcePrint.InnerText = (EnforcePrint) ? "Y" : "N";
            aEnforceSign.InnerText = (EnforceSign) ? "Y" : "N";
            aEnforceValidate.InnerText = (EnforceValidate) ? "Y" : "N";
            aAllowReschedule.InnerText = (AllowRescheduling) ? "Y" : "N";
            aJobFinished.InnerText = (JobFinished) ? "Y" : "N";
            aSetJobFlag.InnerText = (SetJobFlag) ? "Y" : "N";
            aJobFlag.InnerText = m_JobFlag;
            aResetTravel.InnerText = (ResetTravel) ? "Y" : "N";
            aPrompt.InnerText = Prompt;
            aDocumentOutput.InnerText = m_DocumentOutput;
            aSpoolQueue.InnerText = m_SpoolQueue;
            eOutcome.AppendChild(eOutcomeItem);
            eOutcomeItem.Attributes.Append(aEnforcePrint);
            eOutcomeItem.Attributes.Append(aEnforceSign);
            eOutcomeItem.Attributes.Append(aEnforceValidate);
            eOutcomeItem.Attributes.Append(aAllowReschedule);
            eOutcomeItem.Attributes.Append(aJobFinished);
            eOutcomeItem.Attributes.Append(aSetJobFlag);
            eOutcomeItem.Attributes.Append(aJobFlag);
            eOutcomeItem.Attributes.Append(aResetTravel);
            eOutcomeItem.Attributes.Append(aPrompt);
            eOutcomeItem.Attributes.Append(aDocumentOutput);
            eOutcomeItem.Attributes.Append(aSpoolQueue);

            return eOutcome;
        }

        public void LoadXML(System.Xml.XmlNode eOutcome)
        {
            // The outcome element's InnerText is the text of its children, which for the saved
            // shape is the item text; attribute values are not part of InnerText.
            m_Value = eOutcome.InnerText;
            if (eOutcome.FirstChild != null && eOutcome.FirstChild.Attributes != null)
            {
                // Only the first child's attributes are read. Names match case-insensitively and
                // unknown names are ignored, so any attribute that is absent leaves its current
                // value unchanged.
                foreach (System.Xml.XmlNode aOutcome in eOutcome.FirstChild.Attributes)
                {
                    switch (aOutcome.Name.ToLower())
                    {
                        case "enforceprint":
                            this.EnforcePrint = Aldator.Common.TConverting.ToBoolean(aOutcome.Value);
                            break;
                        case "enforcesign":
                            this.EnforceSign = Aldator.Common.TConverting.ToBoolean(aOutcome.Value);
                            break;
                        case "enforcevalidate":
                            this.EnforceValidate = Aldator.Common.TConverting.ToBoolean(aOutcome.Value);
                            break;
                        case "allowreschedule":
                            this.AllowRescheduling = Aldator.Common.TConverting.ToBoolean(aOutcome.Value);
                            break;
                        case "jobfinished":
                            this.JobFinished = Aldator.Common.TConverting.ToBoolean(aOutcome.Value);
                            break;
                        case "setjobflag":
                            this.SetJobFlag = Aldator.Common.TConverting.ToBoolean(aOutcome.Value);
                            break;
                        case "jobflag":
                            m_JobFlag = aOutcome.Value;
                            break;
                        case "resettravel":
                            this.ResetTravel = Aldator.Common.TConverting.ToBoolean(aOutcome.Value);
                            break;
                        case "prompt":
                            // Goes through the Prompt setter, so the loaded value is trimmed.
                            this.Prompt = aOutcome.Value;
                            break;
                        case "documentoutput":
                            m_DocumentOutput = aOutcome.Value;
                            break;
                        case "spoolqueue":
                            m_SpoolQueue = aOutcome.Value;
                            break;
                    }
                }
            }
        }
    }

    public class OutcomeDataList : System.Collections.Generic.List<OutcomeData>
    {
        public OutcomeDataList()
        {
        }
    }
}
