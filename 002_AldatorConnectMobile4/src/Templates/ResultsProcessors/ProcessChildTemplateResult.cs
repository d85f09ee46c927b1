/*
 * Applies the result returned by a child template or list view edit screen to the list view data
 * of the current job. Go reads the mode and validity flag from the intent. GetData then picks up
 * the entered values from static properties of the screen that produced them. The WasItemAdded and
 * ItemDeleted flags, set beforehand, choose between adding, deleting or editing a list item. Comma
 * separated "attachments" values are kept in step with the list view's Attachments collection, and
 * deleting an item also removes its files from disk. Unless the job was created on the handheld,
 * the whole job is then saved back to the database as XML.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using System.IO;
using System.Linq;
using Aldator.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using Aldator.ConnectMobile4.Templates.ListViews;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.Templates.ResultsProcessors
{
    /// <summary>
    /// Holds the context that a result is applied to. Job and ListViewTemplate must be set before
    /// Go runs its add, edit or delete path.
    /// </summary>
    public abstract class ProcessChildTemplateResultBase
    {
        protected Job m_job;
        protected TemplateListView m_listViewTemplate;
        protected bool m_wasItemAdded;
        protected bool m_itemDeleted;
        protected ProcessingFlowLinkItem m_processingFlowItem;  

        public Job Job { get { return m_job; } set { m_job = value; } }
        public TemplateListView ListViewTemplate { get { return m_listViewTemplate; } set { m_listViewTemplate = value; } }
        public bool WasItemAdded { get { return m_wasItemAdded; } set { m_wasItemAdded = value; } }
        public bool ItemDeleted { get { return m_itemDeleted; } set { m_itemDeleted = value; } }
        public ProcessingFlowLinkItem ProcessingFlowItem { get { return m_processingFlowItem; } set { m_processingFlowItem = value; } }

        public abstract bool Go(Intent data);

        /// <summary>
        /// Returns the item's numeric id field, or -1 when the field is absent or not an integer; a
        /// second id field would make SingleOrDefault throw. Each result value overwrites the field
        /// found under its lowercased control name, or is added as a new field that keeps the
        /// original name.
        /// </summary>
        public int EditItem(TemplateControlDataListItem item, List<TemplateResults> selectedData, bool isValid)
        {
            int itemNo = -1;
            
            Field field;
            Field fieldID = item.Detail.SingleOrDefault(i => i.Name.ToLower() == "id");
            item.Valid = isValid;

            int outItemNo;
            if (fieldID != null && int.TryParse(fieldID.Value, out outItemNo))
                itemNo = outItemNo;

			bool wasItemChanged = false;
            foreach (TemplateResults tr in selectedData)
            {
                field = item.GetDetailWithName(tr.ControlName.ToLower());
                if (field != null)
                {
					if (field.Value != tr.ControlValue)
						wasItemChanged = true;
					
					field.Value = tr.ControlValue;
				}
                else
                {
					wasItemChanged = true;
					field = new Field();
                    field.Name = tr.ControlName;
                    field.Value = tr.ControlValue;
                    item.Detail.Add(field);
                }

                if (tr.ControlName.ToLower() == "attachments")
                    AddAttachmentsToListViewTemplate(tr.ControlValue);

                // Once any value differs or a field is added, wasItemChanged stays true, so after
                // the loop DataChanged shows whether anything changed. If there are no results,
                // DataChanged is left as it was.
                item.DataChanged = wasItemChanged;
            }

            return itemNo;
        }

        protected void DeleteItem(TemplateControlDataList dataList, TemplateControlDataListItem item, List<TemplateResults> selectedData)
        {
            // If the item is not found in the list, nothing is removed from it, but the
            // attachments in selectedData are still deleted.
            int index = dataList.IndexOf(item);
            if (index != -1)
                dataList.RemoveAt(index);
            DeleteAttachments(selectedData);
        }

        protected bool GetData(string mode, out List<TemplateResults> selectedData, out TemplateControlDataListItem item)
        {
            selectedData = null;
            item = null;

            bool returnValue = false;

            // The mode selects which screen's static SelectedData and InputData to read. "shallow"
            // brings no item data: it only saves the job and returns true so Go stops there. Any
            // other mode leaves selectedData null.
            if (mode == "templated")
            {
                selectedData = NonJobTemplateForm.SelectedData;
                item = NonJobTemplateForm.InputData;
            }
            else if (mode == "nontemplated")
            {
                selectedData = ListViewAddEditActivity.SelectedData;
                item = ListViewAddEditActivity.InputData;
            }
            else if (mode == "shallow")
            {
                if (!Job.IsHandHeldCreated)
                    JobList.SaveXMLToDatabase(Job.JobID, Job.WriteToXML());

                returnValue = true;
            }

            return returnValue;
        }

        protected void AddAttachmentsToListViewTemplate(string csvList)
        {
            // Empty pieces, as in "a.jpg,,b.jpg" or a blank value, are skipped, and so are names
            // already in the list, so repeating a value adds nothing.
            string[] parts = csvList.Split(new char[] { ',' });
            foreach (string p in parts)
            {
                if (p != "" && !IsFileAlreadyInAttachmentsList(p))
                {
                    Log.WriteLog("Adding attachment [" + p + "] to list view attachments [" + ListViewTemplate.Name + "]", ELogType.DEBUG);
                    ListViewTemplate.Attachments.Add(new Aldator.Connect.JobLibrary.JobData.Attachment(p));
                }
            }
        }

        private bool IsFileAlreadyInAttachmentsList(string filename)
        {
            foreach (Aldator.Connect.JobLibrary.JobData.Attachment a in ListViewTemplate.Attachments)
            {
                if (a.FileName == filename)
                    return true;
            }

            return false;
        }

        private void DeleteAttachments(List<TemplateResults> selectedData)
        {
            foreach (TemplateResults r in selectedData)
            {
                if (r.ControlName.ToLower() == "attachments")
                    DeleteAttachments(r.ControlValue);
            }
        }

        private void DeleteAttachments(string csvList)
        {
            // Each listed file is removed from the Attachments collection and deleted from the
            // attachments folder if it exists. An exception raises alert 6005 and skips the rest
            // of the list.
            try
            {
                string[] attachments = csvList.Split(new char[] { ',' });

                foreach (string attachment in attachments)
                {
                    Attachment a = GetAttachment(attachment);
                    if (a != null)
                    {
                        Log.WriteLog("Deleting attachment [" + a.FileName + "] from attachments.", ELogType.DEBUG);
                        ListViewTemplate.Attachments.Remove(a);
                        string path = TSetupBase.Dirs.AttachmentsFolder_ + a.FileName;
                        if (File.Exists(path))
                            File.Delete(path);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6005, "A problem occurred deleting an attachment", ex);
            }
        }

        private Attachment GetAttachment(string filename)
        {
            foreach (Aldator.Connect.JobLibrary.JobData.Attachment a in ListViewTemplate.Attachments)
            {
                if (a.FileName == filename)
                    return a;
            }

            return null;
        }
    }

    public class ProcessChildTemplateResult : ProcessChildTemplateResultBase 
    {
        public const string PROCESSING_EVENT_NAME_ID = "ProcessingFlowEventName";
        public const string PROCESSING_EVENT_DT_ID = "ProcessingFlowEventDT";
        public const string PROCESSING_EVENT_IGNORE = "ProcessingFlowEventIgnore";

        /// <summary>
        /// Returns false only for an unrecognised mode that yields no data. Otherwise it returns
        /// true, even after an exception has been alerted.
        /// </summary>
        public override bool Go(Intent data)
        {
            try
            {
                string mode = data.GetStringExtra("mode");
                bool isValid = data.GetBooleanExtra("isvalid", true);

                List<TemplateResults> selectedData;
                TemplateControlDataListItem item;
                if (GetData(mode, out selectedData, out item))
                    return true;

                if (selectedData == null)
                    return false;

                TemplateControlDataList dataList = ListViewTemplate.DataListCollection;

                // Added takes priority over deleted. When neither flag is set, the existing item
                // is edited in place.
                if (!WasItemAdded)
                {
                    if (ItemDeleted)
                        DeleteItem(dataList, item, selectedData);
                    else
                        EditItem(item, selectedData, isValid);
                }
                else
                    AddItem(dataList, selectedData, isValid, false);

                if (!Job.IsHandHeldCreated)
                    JobList.SaveXMLToDatabase(Job.JobID, Job.WriteToXML());               
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6006, "A problem occurred processing a child template result", ex);
            }

            return true;
        }

        /// <summary>
        /// Fields are appended in result order without merging duplicate names, unlike EditItem.
        /// insertAtBeginning puts the new item at index 0 instead of at the end.
        /// </summary>
        public TemplateControlDataListItem AddItem(TemplateControlDataList dataList, List<TemplateResults> selectedData, bool isValid, bool insertAtBeginning)
        {
            TemplateControlDataListItem item = new TemplateControlDataListItem();
            item.AndroidStatus = DisplayOptionType.ShowNonMandatory;
            item.AddedOnPDA = true;
            item.Valid = isValid;
            if (insertAtBeginning)
                dataList.Insert(0, item);
            else
                dataList.Add(item);

            foreach (TemplateResults tr in selectedData)
            {
                string controlName = tr.ControlName;
                string controlValue = tr.ControlValue;
                Log.WriteLog("Adding item [" + controlName + "] to list view data + [" + controlValue + "]", ELogType.DEBUG);
                AddField(controlName, controlValue, item);

                if (controlName.ToLower() == "attachments")
                    AddAttachmentsToListViewTemplate(controlValue);
            }

            // When a processing flow is set, the new item also records the flow type name and the
            // current date and time under the constant field names above.
            if (ProcessingFlowItem != null)
            {
                AddField(PROCESSING_EVENT_NAME_ID, ProcessingFlowItem.FlowType.ToString(), item);
                AddField(PROCESSING_EVENT_DT_ID, TConverting.GetCurrentDT().ToString(), item);
            }

            return item;
        }

        private void AddField(string controlName, string controlValue, TemplateControlDataListItem item)
        {
            Field field = new Field();
            field.Name = controlName;
            field.Value = controlValue;
            item.Detail.Add(field);
        }
    }
}
