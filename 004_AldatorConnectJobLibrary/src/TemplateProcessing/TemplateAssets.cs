/*
 * Builds the assets button for a template page from its XML definition, and at validation time
 * checks that every asset on the loaded job is complete. LoadTemplateXML takes a button from the
 * parent page's pool, or builds a new one when the pool returns null, and adds it to Controls. It
 * then reads the element's children, copying the name, label, position, job sheet settings and
 * visible code, and passes over a long list of known elements that have no effect here. LabelText
 * keeps the stored label and the button caption in step once the button exists. The control adds
 * no template results, and GetCurrentData returns the base Value unchanged.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Android.Content;
using Android.Widget;

using Aldator.Common;
using Aldator.Connect.Common;

using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.JobData.Assets;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplateAssets : TemplateControl
    {
        /// <summary>
        /// Keeps the label apart from the button, so a label set before LoadTemplateXML runs is not
        /// lost; it starts empty.
        /// </summary>
        private string m_labelText = "";
        /// <summary>
        /// Set from the context argument given to LoadTemplateXML.
        /// </summary>
        private Context m_context;
        /// <summary>
        /// Button shown for this control; it stays null until LoadTemplateXML allocates or creates
        /// it.
        /// </summary>
        private Android.Widget.Button m_button;

        public string LabelText
        {
            get => m_labelText;
            set
            {
                // Before the button exists, setting the label only stores the text. After that,
                // the caption changes too, so a labeltext element replaces the default "Assets"
                // caption.
                m_labelText = value;
                if (m_button != null) m_button.Text = value;
            }
        }

        /// <summary>
        /// Returns a new empty list on each call, so this control adds nothing to the template
        /// results.
        /// </summary>
        public override List<TemplateResults> GetSelectedDataForControls()
        {
            //do nothing.
            return new List<TemplateResults>();
        }

        /// <summary>
        /// Null until LoadTemplateXML has run.
        /// </summary>
        public Android.Widget.Button AssetsButton => m_button;

        public TemplateAssets(TemplatePage parentPage) : base(parentPage)
        {
        }

        /// <summary>
        /// Loads the template XML.
        /// </summary>
        /// <param name="dataNode">Data node.</param>
        /// <param name="context">Context.</param>
        public void LoadTemplateXML(XmlNode dataNode, Context context)
        {
            // These are stored before the try block, so they stay set even when loading fails
            // partway.
            TemplateNode = dataNode;
            m_context = context;

            try
            {
                // Type comes from the element's own name, which is why the "type" child is skipped
                // below.
                Type = dataNode.Name;

                // Reuses a button from the page when one is available. A null result means there
                // is none, so a new button is built from the context.
                m_button = ParentPage.AllocateButton();
                if (m_button == null)
                {
                    m_button = new Android.Widget.Button(context);
                }

                // Default caption. A later labeltext element replaces it through the LabelText
                // setter.
                m_button.Text = "Assets";
                m_button.SetTextColor(Android.Graphics.Color.Black);
                Controls.Add(m_button);

                // Lets androiddisplaycode take priority over smsorder whatever their order. If
                // smsorder comes first it sets VisibleCode and androiddisplaycode then overwrites
                // it. If androiddisplaycode comes first, a later smsorder is skipped.
                bool androiddisplaycodeFound = false;

                // Each child is cast to XmlElement in the loop. A child of another node type
                // throws InvalidCastException, which the outer catch reports, and the remaining
                // children are not read.
                foreach (XmlElement node in dataNode.ChildNodes)
                {
                    // Matching is case-sensitive, so a name that differs only in case goes to the
                    // default branch.
                    switch (node.Name)
                    {
                        case "type":
                            //already covered
                            break;

                        case "smsenabled":
                            //not supported SMS
                            break;

                        case "printorder":
                            //not supported
                            break;

                        case "descriptionorder":
                            //not supported.
                            break;

                        case "despatchervisible":
                            //not supported
                            break;

                        // Known elements with no effect on this control are listed here so they do
                        // not reach the default branch and get logged as unknown.
                        case "idfield":
                            break;

                        case "quantityfield":
                            break;

                        case "popupgroupfields":
                            //not supported here. supported in TemplateTextBox
                            break;

                        case "deletedata":
                            break;

                        case "pricingtotals":
                            break;

                        case "livelookup":
                            break;

                        case "labelposition":
                            break;

                        case "jobcostingrate":
                            break;

                        case "print":
                            break;

                        case "labelsizepos":
                            break;

                        case "buttons":
                            break;

                        case "displayfields":
                            break;

                        case "popupfields":
                            break;

                        case "launchtemplate":
                            break;

                        case "lookupfields":
                            //handled in TemplateForm
                            break;

                        case "lookupqueries":
                            //not supported android.
                            break;

                        case "lookuprequired":
                            //not supported android.
                            break;

                        case "lookuptype":
                            //not supported android
                            break;

                        case "lookupfreeentry":
                            //not supported android
                            break;

                        case "sourcequery":
                            //can't see this one getting implemented in mobile!
                            break;

                        case "handheldedit":
                            //not supported we will always edit it since we must send assets back. It's not an index type thing.
                            break;

                        case "sourcequeries":
                            //not supported
                            break;

                        case "androidextrafields":
                            //not supported Android
                            break;

                        case "androiddisplayfields":
                            //Not supported Android.
                            break;

                        case "onlyallowoneitem":
                            //not audited. Not supported in Android
                            break;

                        case "statusdisplayoptions":
                            //Not supported in Android.
                            break;

                        case "reset":
                            //Going to support this but not as part of a default assets.
                            break;

                        case "minnoitems":
                            //Not supported.
                            break;

                        case "mustberuneveryday":
                            //Not supported Android
                            break;

                        case "runeveryday":
                            //Not supported Android.
                            break;

                        case "pageorder":
                            //Not supported Android
                            break;

                        case "allowpartialsave":
                            //Manually implemented for assets.
                            break;

                        case "isgrid":
                            //Not supported Android.
                            break;

                        case "invalidbackgroundcolour":
                            //Not supported
                            break;

                        case "verticaltable":
                            //Not supported
                            break;

                        case "classictable":
                            //Not supported
                            break;

                        case "despatcheredit":
                            //We already know this but doesn't stop this being an unknown element
                            break;

                        case "processingflowlink":
                            //Don't know what this for
                            break;

                        case "copydatatonewiterations":
                            //Not audited - Not supported
                            break;

                        case "ongridselect":
                            //not supported android
                            break;

                        case "gridmode":
                            //not supported android
                            break;

                        case "linkedassettemplates":
                            //handled in form
                            break;

                        case "filterassetswhencreatingjob":
                            break;

                        case "nogridrowstodisplay":
                            break;

                        case "name":
                            Name = node.InnerText;
                            break;

                        case "jobsheetorder":
                            // The job sheet order text is handed to the base class's
                            // LoadJobSheetOrder to parse.
                            LoadJobSheetOrder(node.InnerText);
                            break;

                        case "labeltext":
                            // The same text serves both as the on-screen button caption and as the
                            // job sheet label.
                            LabelText = node.InnerText;
                            LabelTextJobSheet = node.InnerText;
                            break;

                        case "left":
                            // The four position fields are each converted with TConverting.ToInt
                            // and stored in Position.
                            Position.Left = TConverting.ToInt(node.InnerText);
                            break;

                        case "top":
                            Position.Top = TConverting.ToInt(node.InnerText);
                            break;

                        case "width":
                            Position.Width = TConverting.ToInt(node.InnerText);
                            break;

                        case "height":
                            Position.Height = TConverting.ToInt(node.InnerText);
                            break;

                        case "smsorder":
                        case "androiddisplaycode":
                            //android has specific control. Personally I would have picked a different name for this element
                            //but its all doesn't I guess.
                            try
                            {
                                if (!androiddisplaycodeFound)
                                {
                                    if (node.Name == "androiddisplaycode")
                                    {
                                        // The flag is set before parsing, so a malformed
                                        // androiddisplaycode still stops a later smsorder from
                                        // setting VisibleCode.
                                        androiddisplaycodeFound = true;
                                    }
                                    // byte.Parse accepts only whole numbers from 0 to 255. Text
                                    // outside that range, or text that is not numeric, throws; the
                                    // inner catch reports it, VisibleCode keeps its earlier value,
                                    // and the loop goes on.
                                    VisibleCode = byte.Parse(node.InnerText);
                                }
                            }
                            catch (Exception ex)
                            {
                                AlertHandler.SendAlert(5907, "A problem occurred converting [" + node.InnerText + "] to the VisibleCode for a tasklist", ex, (byte)2);
                            }
                            break;

                        case "displayonjobsheet":
                            DisplayOnJobSheet = node.InnerText;
                            break;

                        default:
                            // An unrecognised element is always written to the log. It is also
                            // raised as an alert, but only on beta builds.
                            string strMessage = "Unknown XMLNode [" + node.Name + "] in TemplateAssets";
                            Log.WriteLog(strMessage);
                            if (TSetupBase.GeneralInfo.IsBetaVersion) AlertHandler.SendAlert(6251, strMessage, (byte)2);
                            break;
                    }
                }

                // Reached only when the whole loop finishes without an exception escaping to the
                // outer catch.
                this.SetVisible();
            }
            catch (Exception ex)
            {
                // After a failure the control is left partly loaded: fields set before the
                // exception keep their values.
                AlertHandler.SendAlert(5861, "A problem occurred loading the TemplateAssets", ex, (byte)2);
            }
        }

        public override string GetCurrentData(bool jobDone = false)
        {
            // The button holds no data of its own, so the base Value is returned as it is.
            return Value;
        }

        public override string ValidateControl()
        {
            Job currentLoadedJob = null;
            // Either the page or its form may be null. In that case there is no job to check and
            // validation passes.
            if (ParentPage != null && ParentPage.ParentForm != null) currentLoadedJob = ParentPage.ParentForm.LoadedJob;
            if (currentLoadedJob != null)
            {
                AssetList jobAssets = currentLoadedJob.AssetList;
                // A job with no asset list also passes validation.
                if (jobAssets != null)
                {
                    //validate the job.
                    if (!jobAssets.AreAllAssetsComplete())
                    {
                        // The message uses the current label. For example, a label of "Site
                        // Equipment" gives "You must complete all items in Site Equipment before
                        // you can complete the job."
                        return "You must complete all items in " + LabelText + " before you can complete the job.";
                    }
                }
            }

            // An empty string means there is no validation error.
            return "";
        }
    }
}
