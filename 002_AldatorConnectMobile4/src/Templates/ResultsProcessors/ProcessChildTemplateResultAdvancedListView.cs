/*
 * Applies a result returned from a child template to the list view's data list by adding, deleting
 * or editing a row. Go reads the mode from the intent, gets the selected results and target row
 * from GetData, then branches on WasItemAdded and ItemDeleted. New rows get rectype, id and
 * parentid fields, and their id is one above the highest existing id. Id is set on each path, and
 * for jobs not created on the handheld the job XML is saved afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Android.Content;

namespace Aldator.ConnectMobile4.Templates.ResultsProcessors
{
    public class ProcessChildTemplateResultAdvancedListView : ProcessChildTemplateResultBase
    {
        private bool m_isChildMode;
        /// <summary>
        /// Stays -1 until set; child rows copy it into their parentid field.
        /// </summary>
        private int m_parentID = -1;
        private int m_id = -1;
        
        public bool IsChildMode
        {
            get { return m_isChildMode; }
            set { m_isChildMode = value; }
        }

        public int ParentID
        {
            get { return m_parentID; }
            set { m_parentID = value; }
        }

        public override bool Go(Intent data)
        {
            try
            {
                string mode = data.GetStringExtra("mode");

                List<Aldator.Connect.JobLibrary.TemplateProcessing.TemplateResults> selectedData;
                TemplateControlDataListItem targetListItem;

                // A true result from GetData ends processing with no change to the list and no
                // save.
                if(GetData(mode, out selectedData, out targetListItem))
                    return true;

                // This is the only path where Go returns false.
                if (selectedData == null)
                    return false;

                TemplateControlDataList dataList = this.ListViewTemplate.DataListCollection;

                if (WasItemAdded)
                {
                    if (IsChildMode)
                        AddChildItem(dataList, selectedData);
                    else
                        AddParentItem(dataList, selectedData);
                }
                else if (ItemDeleted)
                {
                    // Name matching ignores case here. SingleOrDefault throws if a row has two
                    // parentid fields, and the catch below reports that.
                    var deletedItem = targetListItem.Detail.SingleOrDefault(n => n.Name.ToLower() == "parentid");
                    int deletedItemParentID;
                    // If the field is missing or not an integer, Id keeps its previous value.
                    if (deletedItem != null && int.TryParse(deletedItem.Value, out deletedItemParentID))
                        this.Id = deletedItemParentID;

                    DeleteItem(dataList, targetListItem, selectedData);
                }
                else
                    this.Id = EditItem(targetListItem, selectedData, true);

                if (!Job.IsHandHeldCreated)
                {
                    // Save data to database after edit hand held result
                    JobList.SaveXMLToDatabase(Job.JobID, Job.WriteToXML());
                }
            }
            catch (Exception exc)
            {
                // Failures are only alerted, and Go still returns true.
                AlertHandler.SendAlert(6346, "A problem occurred processing a child template result for the advanced list view", exc, 2);
            }
            return true;
        }

        private void AddParentItem(TemplateControlDataList dataList, List<TemplateResults> selectedData)
        {
            AddItemGeneric(dataList, selectedData, false);
        }
            
        private void AddChildItem(TemplateControlDataList dataList, List<TemplateResults> selectedData)
        {
            AddItemGeneric(dataList, selectedData, true);
        }

        /// <summary>
        /// Parent rows get rectype "P" and parentid -1. Child rows get "C" and the current
        /// ParentID.
        /// </summary>
        private void AddItemGeneric(TemplateControlDataList dataList, List<TemplateResults> selectedData, bool isChild)
        {
            int parentId;
            string recType;
            if (isChild)
            {
                recType = "C";
                parentId = this.ParentID;
            }
            else
            {
                recType = "P";
                parentId = -1;
            }

            // Add new row
            TemplateControlDataListItem item = new TemplateControlDataListItem();
            item.AndroidStatus = Aldator.Connect.JobLibrary.TemplateProcessing.DisplayOptionType.Reqd;
            item.AddedOnPDA = true;
            // The row joins the list before its fields exist, so GetNextID below also scans it. It
            // counts only if a result control is itself named "id".
            dataList.Add(item);

            foreach (var data in selectedData)
            {
                string controlName = data.ControlName;
                string controlValue = data.ControlValue;

                Aldator.Common.Log.WriteLog("Adding item [" + controlName + "] to list view data + [" + controlValue + "]", Aldator.Common.ELogType.Debug);

                // Value
                Field field = new Field();
                field.Name = controlName;
                field.Value = controlValue;
                item.Detail.Add(field);

                // Only this comparison ignores case, so "Attachments" also triggers the attachment
                // handling.
                if (controlName.ToLower() == "attachments")
                    AddAttachmentsToListViewTemplate(controlValue);
            }

            int nextId = GetNextID(dataList);

            this.Id = nextId;

            //add or update the id parent id and rec type fields
            this.AddMandatoryFields(item, recType, nextId, parentId);
        }


        public int Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        private void AddMandatoryFields(TemplateControlDataListItem item, string recType, int id, int parentID)
        {
            AddorUpdateField(item, "rectype", recType);
            AddorUpdateField(item, "id", id.ToString());
            AddorUpdateField(item, "parentid", parentID.ToString());
        }
        private void AddorUpdateField(TemplateControlDataListItem item, string name, string value)
        {
            // Matching is case-sensitive. A control named "ID" would not be replaced, and a second
            // field would be added beside it.
            var recTypeField = item.Detail.SingleOrDefault<Field>(i => i.Name == name);
            if (recTypeField != null)
            {
                recTypeField.Value = value;
                return;
            }

            recTypeField = new Field();
            recTypeField.Name = name;
            recTypeField.Value = value;

            item.Detail.Add(recTypeField);
        }

        /// <summary>
        /// Collects every field named exactly "id" across all rows. For ids 0, 3 and 5 it returns
        /// 6, and for an empty list it returns 0.
        /// </summary>
        public static int GetNextID(TemplateControlDataList dataList)
        {
            var IDList = dataList.ToList<TemplateControlDataListItem>().SelectMany(d => d.Detail)
                            .Where<Field>(f => f.Name == "id").Select(s => Common.TConverting.ToInt(s.Value))
                            .ToList<int>();

            if (IDList.Count == 0)
                return 0;
            else
                return IDList.Max() + 1;
        }
    }
}
