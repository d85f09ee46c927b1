/*
 * Tracks the processing-flow links of a template form's list views and works out which flow item
 * is due next. Populate copies each list view's link data into Items, and GetNextUnprocessedItem
 * flattens those links, filters them by flow type and sorts them by Order before returning the
 * first item that IsItemDone does not report as done. IsItemDone counts an item as done when its
 * list view holds a row whose ProcessingFlowEventName equals the item's flow type name and that
 * has no ProcessingFlowEventIgnore field. CheckTimedItems and ResetLVProcessingFlowItems add that
 * ignore field to rows, so calling them first changes what later counts as done. GetNextDailyItem
 * works directly on every-day list views and does not use Items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Common;

namespace Aldator.ConnectMobile4.Templates.TemplateForms
{
    public class ProcessingFlowLinkCache
    {
        #region Properties
        /// <summary>
        /// Populate appends without clearing, so calling it twice adds the same link data again.
        /// </summary>
        public List<ProcessingFlowLink> Items { get; set; }
        #endregion

        public ProcessingFlowLinkCache()
        {
            Items = new List<ProcessingFlowLink>();
        }

        public void Populate(TemplateForm templateForm)
        {
            // The foreach below casts each control it finds to TemplateListView.
            var tempList = templateForm.FindTemplateControls(typeof(TemplateListView));

            foreach (TemplateListView tempListView in tempList)
            {
                // If this listview has some process flow items to be managed, we add them to the cache
                if (tempListView.ProcessingFlowLinkData != null && tempListView.ProcessingFlowLinkData.Items.Count > 0)
                    Items.Add(tempListView.ProcessingFlowLinkData);
            }
        }

        /// <summary>
        /// For every-day list views, marks as ignored each row whose event date is not today, so
        /// those rows stop counting as done. For example, a row dated yesterday gets the ignore
        /// field and a row dated today is left alone. Rows without a ProcessingFlowEventDT field
        /// are skipped.
        /// </summary>
        public void CheckTimedItems(TemplateForm tForm)
        {
            var listViewList = GetRunEveryDayListViews(tForm);
            Field processingFlowEventDateField;
            DateTime processingFlowEventDateTime;

            // Check those flow items that are just for every day
            foreach (var listView in listViewList)
            {
                foreach (TemplateControlDataListItem dataListRow in listView.DataListCollection)
                {
                    // SingleOrDefault throws if a row holds two fields with this name.
                    processingFlowEventDateField = dataListRow.Detail.SingleOrDefault(d => d.Name == "ProcessingFlowEventDT");

                    if (processingFlowEventDateField != null)
                    {
                        processingFlowEventDateTime = processingFlowEventDateField.Value.ToDateTime();

                        // Only the date parts are compared, so the time of day never matters.
                        if (processingFlowEventDateTime.Date != TConverting.GetCurrentDT().Date)
                        {
                            AddIgnoreField(dataListRow);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The marker is added at most once per row. IsItemDone only checks that the field exists,
        /// not its "Ignore" value.
        /// </summary>
        private void AddIgnoreField(TemplateControlDataListItem row)
        {
            var ignoreField = row.Detail.SingleOrDefault(d => d.Name == "ProcessingFlowEventIgnore");

            if (ignoreField == null)
            {
                ignoreField = new Field() { Name = "ProcessingFlowEventIgnore", Value = "Ignore" };
                row.Detail.Add(ignoreField);
            }
        }

        /// <summary>
        /// Marks every row that carries a ProcessingFlowEventName, in every list view, as ignored.
        /// IsItemDone then stops matching those rows, except in list views that allow only one
        /// item.
        /// </summary>
        public void ResetLVProcessingFlowItems(TemplateForm tForm)
        {
            foreach (TemplateControl tempCtrl in tForm.GetAllTemplateControls())
            {
                if (tempCtrl is TemplateListView)
                {
                    foreach (TemplateControlDataListItem dataListRow in ((TemplateListView)tempCtrl).DataListCollection)
                    {
                        var field = dataListRow.Detail.SingleOrDefault(d => d.Name == "ProcessingFlowEventName");

                        if (field != null)
                        {
                            AddIgnoreField(dataListRow);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the order of GetAllTemplateControls, which decides which list view
        /// GetNextDailyItem checks first.
        /// </summary>
        private List<TemplateListView> GetRunEveryDayListViews(TemplateForm tForm)
        {
            var tempCtrlList = tForm.GetAllTemplateControls();
            TemplateListView templateListView;
            List<TemplateListView> returnList = new List<TemplateListView>();

            foreach (TemplateControl tempCtrl in tempCtrlList)
            {
                if (tempCtrl is TemplateListView)
                {
                    templateListView = (TemplateListView)tempCtrl;
                    if (templateListView.MustBeRunEveryDay)
                    {
                        returnList.Add(templateListView);
                    }
                }
            }

            return returnList;
        }

        public ProcessingFlowLinkItem GetNextDailyItem(TemplateForm tForm)
        {
            var listViewList = GetRunEveryDayListViews(tForm);
            Field processingFlowEventDateField;
            DateTime today = TConverting.GetCurrentDT().Date;
            DateTime processingFlowEventDateTime;
            bool found;

            // Check those flow items that are just for every day
            foreach (var listView in listViewList)
            {
                // found is reset for each list view, and the break stops at the first row dated
                // today.
                found = false;

                foreach (TemplateControlDataListItem dataListRow in listView.DataListCollection)
                {
                    processingFlowEventDateField = dataListRow.Detail.SingleOrDefault(d => d.Name == "ProcessingFlowEventDT");

                    if (processingFlowEventDateField != null)
                    {
                        processingFlowEventDateTime = processingFlowEventDateField.Value.ToDateTime();

                        if (processingFlowEventDateTime.Date == today)
                        {
                            found = true;
                            break;
                        }
                    }
                }

                if (!found)
                {
                    // Returns the Daily item of the first daily list view, in control order, with
                    // no row for today. Single throws unless there is exactly one Daily item.
                    return listView.ProcessingFlowLinkData.Items.Single(p => p.FlowType == ProcessingFlowLinkType.Daily);
                }
            }

            return null;
        }

        public ProcessingFlowLinkItem GetNextUnprocessedItem(ProcessingFlowLinkType processingFlowLinkType, TemplateForm tForm)
        {
            // The sort keeps cache order for equal Order values. For example, if the items have
            // Orders 2 and 1 and neither is done, the item with Order 1 is returned. The result is
            // null when no item matches or all are done.
            var allLinkFlowItems = Items.SelectMany(s => s.Items).ToList().Where(i => i.FlowType == processingFlowLinkType).OrderBy(i => i.Order).ToList();
            ProcessingFlowLinkItem nextUnprocessedItem = null;

            foreach (ProcessingFlowLinkItem item in allLinkFlowItems)
            {
                if (!IsItemDone(item, tForm))
                {
                    nextUnprocessedItem = item;
                    break;
                }
            }
            
            return nextUnprocessedItem;
        }

        private bool IsItemDone(ProcessingFlowLinkItem item, TemplateForm tForm)
        {
            // First we verify if this processing link item is inside a list view
            var templateCtrl = tForm.FindTemplateControlOfGivenName(((TemplateControl)item.Parent.Parent).Name);

            // When the control is missing or is not a list view, the item is treated as still
            // pending.
            if (templateCtrl == null || !(templateCtrl is TemplateListView))
                return false;

            TemplateListView templateListView = (TemplateListView)templateCtrl;
            TemplateControlDataList lvDataList = templateListView.DataListCollection;

            // In a single-item list view, any row counts as done, even a row marked as ignored.
            if (templateListView.OnlyAllowOneItem && lvDataList.Count > 0)
            {
                return true;
            }

            Field processingFlowEventField;
            Field ignoreField;
            string activeProcessingFlowEventName;
            // Rows are matched by the enum name, so a Daily item matches a row whose value is
            // "Daily".
            string itemFlowType = item.FlowType.ToString();

            foreach (TemplateControlDataListItem dataListRow in lvDataList)
            {
                processingFlowEventField = dataListRow.Detail.SingleOrDefault(d => d.Name == "ProcessingFlowEventName");

                if (processingFlowEventField != null)
                {
                    ignoreField = dataListRow.Detail.SingleOrDefault(d => d.Name == "ProcessingFlowEventIgnore");
                    activeProcessingFlowEventName = processingFlowEventField.Value;
                    // Ignored rows never count, so an item whose only matching rows are ignored
                    // stays unprocessed.
                    if (activeProcessingFlowEventName == itemFlowType && ignoreField == null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
