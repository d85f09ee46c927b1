/*
 * Builds a page's controls from its template XML. LoadXml walks the page element's direct children
 * in document order and matches their lowercased names. text and id set the page's own fields.
 * Most control elements create a control with this page as parent, let it parse its own element,
 * and append it to ControlList. Queries are registered on the parent form, and custom elements go
 * through LoadCustomControl's controltype switch. Once every child is handled, a map control is
 * appended if mapfiles, mapregion and maparea controls are all present.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Widget;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.OneOfficeStock;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    partial class TemplatePage
    {
        /// <summary>
        /// isForDisplay is passed on only to text boxes, combo boxes, outcome combo boxes and date
        /// pickers; other controls receive just the element and the context.
        /// </summary>
        public void LoadXml(XmlNode pageNode, Android.Content.Context context, Boolean isForDisplay)
        {
           
            // Must be set before any control loads, because controls call back into the page, for
            // example AllocateButton, which hands m_context to the form to build a button.
            m_context = context;
            
            // Only direct children are examined; non-element children such as XML comments carry
            // names like #comment and fall through to the default branch.
            foreach (XmlNode node in pageNode.ChildNodes)
            {
                switch (node.Name.ToLower())
                {
                    // These elements need no runtime handling and are skipped silently, unlike
                    // unknown names.
                    case "sketch": // done no run time code need
                    case "document":
                    case "documents":
                    case "focusaction":
                    case "jobfiles":
                    case "geolocation":
                        break;
                    case "text":
                        // Used as the page title; an empty text means GetLinearLayout adds no
                        // title row.
                        Text = node.InnerText;

                        break;
                    case "id":
                        ID = node.InnerText;
                        break;
                    case "textbox":
                        
                        var editText = new TemplateEditText(this);

                        editText.LoadTemplateXML(node, context, isForDisplay);

                        ControlList.Add(editText);
                        break;
                    case "combobox":
                        
                        var comboBox = new TemplateComboBox(this);
                        comboBox.LoadTemplateXML(node, context, isForDisplay);
                        ControlList.Add(comboBox);
                        break;
                    case "outcomecombobox":
                        

                        var outcomeComboBox = new TemplateOutcomeComboBox(this);
                        // Outcome combo boxes also receive the form's global outcome list, so
                        // ParentForm must already be set when the page loads.
                        outcomeComboBox.LoadTemplateXML(node, context, ParentForm.GlobalXMLCollectionData.EOutcomes, isForDisplay);
                        ControlList.Add(outcomeComboBox);
                        break;
                    case "assetlist":
                    case "assetslistview":
                        var assets = new TemplateAssets(this);
                        assets.LoadTemplateXML(node, context);
                        ControlList.Add(assets);
                        break;
                    case "signatures":
                    case "signature":
                        var signatures = new TemplateSignature(this);
                        signatures.LoadTemplateXML(node, context);
                        ControlList.Add(signatures);
                        break;
                    case "tasklist":
                        var tasks = new TemplateTasks(this);
                        tasks.LoadTemplateXML(node, context);
                        ControlList.Add(tasks);
                        break;
                    case "listview":
                    case "itemlist":
                    case "datalist":
                        var listView = new TemplateListView(this);
                        listView.LoadTemplateXML(node, context);
                        ControlList.Add(listView);
                        break;
                    case "advlistview":
                        var listView2 = new TemplateAdvancedListView(this);
                        listView2.LoadTemplateXML(node, context);
                        ControlList.Add(listView2);
                        break;
                    case "barcodelist":
                        var listViewBarcode = new TemplateBarcodeListView(this);
                        listViewBarcode.LoadTemplateXML(node, context);
                        // Barcode lists are also registered in a shared collection keyed by the
                        // control's Name and the form's template name; Name is read only after
                        // LoadTemplateXML has run on the element.
                        TemplateBarcodeListViewCollection.Add(listViewBarcode.Name,
                            m_parentForm.CTemplateName, listViewBarcode);

                        ControlList.Add(listViewBarcode);
                       
                        break;
                    case "query":
                        // Queries go to the parent form's Queries rather than ControlList, so they
                        // draw nothing; a survey custom control resolves its sourcequery against
                        // that list when it loads, so the query must be loaded before it.
                        LoadQuery(node as XmlElement);
                        break;
                    case "datepicker":
                        TemplateDatePicker datePicker = new TemplateDatePicker(this);
                        datePicker.LoadTemplateXML(node, context, isForDisplay);
                        ControlList.Add(datePicker);
                        break;
                    case "timepicker":
                        var timePicker = new TemplateTimePicker(this);
                        timePicker.LoadTemplateXML(node, context);
                        ControlList.Add(timePicker);
                        break;
                    case "customer":
                        var tempCustomer = new TemplateCustomer(this);
                        tempCustomer.LoadTemplateXML(node, context);
                        ControlList.Add(tempCustomer);
                        break;
                    case "parts":
                        // When stock is not available the parts element is dropped without any log
                        // entry.
                        if (Stock.TStockManager.IsStockAvailable)
                        {
                            var parts = new TemplateParts(this);
                            parts.LoadTemplateXML(node, context);
                            ControlList.Add(parts);
                        }
                        break;
                    case "label":
                        var textView = new TemplateTextView(this);
                        textView.LoadTemplateXML(node, context);
                        ControlList.Add(textView);
                        break;
                    case "checkbox":
                        var checkBox = new TemplateCheckBox(this);
                        checkBox.LoadTemplateXML(node, context);
                        ControlList.Add(checkBox);
                        break;
                    case "button":
                        var button = new TemplateButton(this);
                        button.LoadTemplateXML(node, context);
                        ControlList.Add(button);
                        break;
                    case "custom":
                        LoadCustomControl(node, context);
                        break;
                    default:
                        // Unknown elements are always logged as faults, the alert is sent only on
                        // beta builds, and loading continues with the next child.
                        string fault = "Unknown XMLNode [" + node.Name + "] in TemplatePage";
                        Log.WriteLog(fault, ELogType.eFault);
                        if (TSetupBase.GeneralInfo.IsBetaVersion)
                        {
                            AlertHandler.SendAlert(Common.EAlarms.OCTemplateProcessingError, fault);
                        }
                        
                        break;
                }
            }

            // Runs after the loop because the three map controls may appear anywhere in the page
            // and must all be in ControlList before the check.
            DoWeNeedToLoadGISControl(context);


        }

        private void DoWeNeedToLoadGISControl(Context context)
        {
            // Names are compared lowercased, so MapFiles matches; SingleOrDefault throws if two
            // controls share one of these names, and a control with a null Name throws on ToLower.
            var mapFilesControl = ControlList.SingleOrDefault(c => c.Name.ToLower() == "mapfiles");
            var mapRegionControl = ControlList.SingleOrDefault(c => c.Name.ToLower() == "mapregion");
            var mapAreaControl = ControlList.SingleOrDefault(c => c.Name.ToLower() == "maparea");

            // If any one of the three is missing, no map control is added.
            if (mapFilesControl != null && mapRegionControl != null && mapAreaControl != null)
            {
                // The cast requires the mapfiles control to be a TemplateEditText, i.e. a textbox
                // element; its label becomes the map button's text.
                string buttonText = ((TemplateEditText)mapFilesControl).LabelText;
                LoadGISControl(buttonText, context);
            }
        }

        private void LoadCustomControl(XmlNode customNode, Context context)
        {
            try
            {
                // controltype is looked up only among the custom element's direct children.
                var controlTypeNode = XMLFuncs.FindNodeNonRecursive("controltype", customNode);
                if (controlTypeNode != null)
                {
                    string type = controlTypeNode.InnerText;
                    // A missing or empty controltype adds nothing and logs nothing. The emptiness
                    // check runs before Trim, so a value of only spaces reaches the switch as an
                    // empty string and is reported as unknown.
                    if (type != "")
                    {
                        // Example: a controltype of " SurveyControl " trims and lowercases to
                        // surveycontrol.
                        switch (type.Trim().ToLower())
                        {
                            // attachmentlistview is accepted but creates no control.
                            case "attachmentlistview":
                                break;
                            case "surveycontrol":
                                LoadSurveyControl(customNode, context);
                                break;
                            case "recharge":
                                LoadRechargeControl(customNode, context);
                                break;
                            case "clearalerts":
                                LoadClearAlertsControl(customNode, context);
                                break;
                            case "runninglatecontrol":
                                LoadRunningLateControl(customNode, context);
                                break;
                            case "dynamicdata":
                                LoadDynamicDataControl(customNode, context);
                                break;
                            case "ooparts":
                                LoadOOPartsControl(customNode, context);
                                break;
                            default:
                                {
                                    // Unlike unknown page elements this is logged as a warning;
                                    // the alert is sent only on beta builds.
                                    string alertMessage = "Unknown custom control of controltype [" + type + "] detected";
                                    if (TSetupBase.GeneralInfo.IsBetaVersion)
                                    {
                                        AlertHandler.SendAlert(Common.EAlarms.UnknownCustomControl, alertMessage);
                                    }
                                    Log.WriteLog(alertMessage, ELogType.eWarning);

                                }
                                break;
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                // Any exception while building a custom control is reported here instead of
                // propagating, so the rest of the page still loads; a control whose loading throws
                // before it is added is left out of ControlList.
                AlertHandler.SendAlert(Common.EAlarms.UnknownCustomControl, "A problem occurred loading a custom control", ex);
            }
            
        }

        private void LoadGISControl(string buttonText,Context context)
        {
            
                // The map control is built from the button text alone rather than from XML and is
                // appended after all parsed controls.
                var templateMapTaskFile = new TemplateGIS(this);
            templateMapTaskFile.LoadTemplateXML(buttonText, context);

            ControlList.Add(templateMapTaskFile);
            
        }

        private void LoadDynamicDataControl(XmlNode customNode, Context context )
        {
            var templateDynamicData = new TemplateDynamicData(this);
            templateDynamicData.LoadTemplateXML(customNode, context);
            ControlList.Add(templateDynamicData);
        }

        private void LoadRunningLateControl(XmlNode customNode, Context context)
        {
            var templateRunningLate = new TemplateRunningLate(this);
            templateRunningLate.LoadTemplateXML(customNode, context);
            ControlList.Add(templateRunningLate);
        }

        private void LoadOOPartsControl(XmlNode customNode, Context context)
        {
            // When OO stock is off the element is logged as a fault and no control is added.
            if (OOStockHelpers.IsOOStockEnabled())
            {
                var ooParts = new TemplateOOParts(this);
                ooParts.LoadTemplateXML(customNode, context);
                ControlList.Add(ooParts);
            }
            else
            {
                Log.WriteLog("Not loading oo parts control as the oo stock is not enabled", ELogType.eFault);
            }
        }


        private void LoadClearAlertsControl(XmlNode customNode, Context context)
        {
            var templateClearAlerts = new TemplateClearAlerts(this);
            templateClearAlerts.LoadTemplateXML(customNode, context);
            ControlList.Add(templateClearAlerts);
        }

        private void LoadRechargeControl(XmlNode surveyControlNode, Context context)
        {
            // The recharge control is added without reading its element; its constructor makes it
            // invisible and fixes its job-sheet label and layout.
            var templateRecharge = new TemplateRecharge(this);
            ControlList.Add(templateRecharge);
        }


        private void LoadSurveyControl(XmlNode surveyControlNode, Context context)
        {
            
                var templateTaskSurvey = new TemplateTaskSurvey(this);
            templateTaskSurvey.LoadTemplateXML(surveyControlNode, context);

            ControlList.Add(templateTaskSurvey);
           
        }



        private void LoadQuery(XmlElement eQuery)
        {
            var templateQuery = new TemplateQuery();

            // The query is added to the form before its XML is parsed.
            ParentForm.Queries.Add(templateQuery);

           templateQuery.LoadFromXML(eQuery);
        }

        public void LoadAttachmentTemplateXML(XmlNode attachmentsXml)
        {
 
        }
    }
}
