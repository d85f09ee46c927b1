/*
 * Static helpers that support list-view rows inside job templates: opening add and edit screens,
 * replacing an edited item with a copy, deleting an item along with its attachments and signature
 * files, and building the views for a row. Add and Edit choose the activity to start from
 * launchTemplate. The data travels partly in the Intent bundle and partly in static fields
 * (DisplayFields, ListViewAddEditActivity.InputData, NonJobTemplateForm.InputData and
 * PersistData), so those fields must be set before the activity starts. Results come back through
 * StartActivityForResult with ADD_FROM_TEMPLATE or EDIT_FROM_TEMPLATE. SetRowContent picks one of
 * three rendering modes and hands the work to one of the two AddDataToRowLayout overloads;
 * DisplayNote reuses the display-field overload inside a popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Connect.JobLibrary.JobData;
using Android.Widget;
using Android.Content;
using Android.App;
using Android.Graphics;
using Android.Views;
using System.IO;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using Aldator.ConnectMobile4.Support;
using Android.OS;
using System.Xml;
using Aldator.Common.DataStorage;
using Aldator.ConnectMobile4.Templates.CustomControls.Manifest;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.Common;
using static Aldator.Connect.JobLibrary.TemplateProcessing.TemplateListView;
using Aldator.ConnectMobile4.Templates.ResultsProcessors;
using Aldator.Common;
using ComplexUnitType = Android.Util.ComplexUnitType;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    public class CommonListViewRoutines
    {
        /// <summary>
        /// Shared static state. Add and Edit assign it only when launchTemplate is the empty
        /// string, just before starting ListViewAddEditActivity. The other branches leave whatever
        /// value was set last.
        /// </summary>
        public static List<CColumnHeaderDisplayField> DisplayFields;

        // Swaps the fields of the new and old items after it has been updated in the Editor.
        public static void Swap(TemplateControlDataListItem item, TemplateControlDataList dataList,
            int jobID, bool isAdvancedLV)
        {
            // The replacement is marked Normal and AddedOnPDA. The old item is not removed from
            // dataList: it stays in the list and is flagged Delete instead.
            TemplateControlDataListItem newItem = new TemplateControlDataListItem();
            newItem.AndroidStatus = DisplayOptionType.Normal;
            newItem.AddedOnPDA = true;

            item.AndroidStatus = DisplayOptionType.Delete;

            Field newField;

            // Stays -1 for a plain list view. Only advanced list views give the copy a new id.
            int lvID = -1;

            if (isAdvancedLV)
            {
                // The id is computed once, before the copy is appended. Every field in the copy
                // that is named exactly "id" (the match is case-sensitive) receives the same new
                // value.
                lvID = ProcessChildTemplateResultAdvancedListView.GetNextID(dataList);
            }

            foreach (Field f in item.Detail)
            {
                // Each detail field is copied into a new Field object, so newItem never shares
                // Field instances with the old item.
                newField = new Field();
                f.Copy(newField);
                if (isAdvancedLV)
                {
                    if (newField.Name == "id")
                    {
                        newField.Value = lvID.ToString();
                    }
                }
                newItem.Detail.Add(newField);
            }

            // Popup items are copied field by field in the same way, but their ids are not
            // renumbered.
            foreach (TemplateControlDataListPopupItem popup in item.PopupItems)
            {
                TemplateControlDataListPopupItem newPopup = new TemplateControlDataListPopupItem();
                newItem.PopupItems.Add(newPopup);
                foreach (Field f in popup.Detail)
                {
                    newField = new Field();
                    f.Copy(newField);
                    newPopup.Detail.Add(newField);
                }
            }

            // The job is looked up by jobID. Its XML is written only after dataList.Add, so the
            // saved XML includes newItem whenever dataList is part of this job.
            Job jobToSave = JobTemplateForm.DataList.GetDataForGivenJob(jobID, true).LoadedJob;

            dataList.Add(newItem);

            JobList.SaveXMLToDatabase(jobToSave.JobID, jobToSave.WriteToXML());
        }

        /// <summary>
        /// Starts the edit screen for an existing item. The request code EDIT_FROM_TEMPLATE tells
        /// the caller's result handler that the result is an edit and not an add.
        /// </summary>
        public static void Edit(Activity activity, string launchTemplate, List<CColumnHeaderDisplayField> displayFields,
            TemplateControlDataListItem item, int jobID, string title, List<CColumnHeaderDisplayField> persistFields,
            bool allowPartialSave)
        {
            Intent newIntent = new Intent();
            Bundle bundle = new Bundle();
            bundle.PutBoolean("isasset", false);

            // Only an exact empty string selects the basic form. A null launchTemplate takes the
            // template branch instead.
            if (launchTemplate == "") // The is the basic list view. Add / edit / updates
            {
                DisplayFields = displayFields;
                newIntent.SetClass(activity, typeof(ListViewAddEditActivity));
                ListViewAddEditActivity.InputData = item;
            }
            else
            {
                // If a custom control is registered under the template name, the item is placed in
                // ObjectStorer and only its key travels in the bundle, as "lvguid".
                ICustomControl control = CustomControlManifest.GetCustomControl(launchTemplate);
                if (control != null)
                {
                    newIntent.SetClass(activity, control.PlugInType);

                    string guid = ObjectStorer.AddData(item);

                    bundle.PutString("lvguid", guid);
                }
                else
                {
                    // When no custom control matches, the generic template form is opened. The
                    // item is handed over through the static NonJobTemplateForm.InputData.
                    newIntent.SetClass(activity, typeof(NonJobTabForm));
                    bundle.PutString("template", launchTemplate);
                    bundle.PutBoolean("showdelete", false);
                    bundle.PutInt("jobid", jobID);
                    bundle.PutBoolean("allowpartialsave", allowPartialSave);
                    NonJobTemplateForm.InputData = item;
                    // PersistData is replaced only when persistFields is non-null. Otherwise the
                    // value left by an earlier call remains.
                    if (persistFields != null)
                    {
                        NonJobTemplateForm.PersistData = AddPersistData(persistFields, item);
                    }
                }
                
            }
            // Title and mode are added in all three branches. The mode is "edit" here and "add" in
            // Add.
            bundle.PutString("title", title);

            bundle.PutString("mode", "edit");
            newIntent.PutExtras(bundle);
            activity.StartActivityForResult(newIntent, IntConstants.EDIT_FROM_TEMPLATE);
        }

        /// <summary>
        /// Builds one PersistDataItem for each persist field, in the same order as persistFields.
        /// Each entry is named with the field's CName and takes the matching detail value. A null
        /// list produces an empty container.
        /// </summary>
        public static PersistDataContainer AddPersistData(List<CColumnHeaderDisplayField> persistFields,
            TemplateControlDataListItem item)
        {
            PersistDataContainer persistData = new PersistDataContainer();
            if (persistFields != null)
            {
                string nameToFind;
                string value;
                Field field;
                foreach (CColumnHeaderDisplayField item2 in persistFields)
                {
                    nameToFind = item2.CName;
                    // Names are compared case-insensitively. SingleOrDefault throws if two detail
                    // fields have the same name once case is ignored.
                    field = item.Detail.SingleOrDefault(i => i.Name.ToLower() == nameToFind.ToLower());
                    if (field != null)
                    {
                        value = field.Value;
                    }
                    else
                    {
                        // When no detail field matches, an empty value is stored, so the entry is
                        // still present. Example: persistFields [Site, Ref] with detail
                        // "site"="A1" gives (Site,"A1") and (Ref,"").
                        value = "";
                    }

                    persistData.Add(new PersistDataItem() { ItemName = nameToFind, ItemValue = value });
                }
            }
            return persistData;
        }

        // Adds a new item to the data list.
        public static void Add(Activity activity, string launchTemplate, List<CColumnHeaderDisplayField> displayFields,
            int jobID, string title, PersistDataContainer persistData, bool allowPartialSave)
        {
            // Works like Edit, but it never consults CustomControlManifest, so plug-in controls
            // are only opened for editing. It also hands no item to the form.
            Intent newIntent = new Intent();
            Bundle bundle = new Bundle();
            bundle.PutBoolean("isasset", false);
            if (launchTemplate == "") // Basic List View form
            {
                DisplayFields = displayFields;
                newIntent.SetClass(activity, typeof(ListViewAddEditActivity));
            }
            else
            {
                newIntent.SetClass(activity, typeof(NonJobTabForm));
                bundle.PutBoolean("showdelete", false);
                bundle.PutInt("jobid", jobID);
                bundle.PutString("template", launchTemplate);
                bundle.PutBoolean("allowpartialsave", allowPartialSave);
                // When persistData is null, NonJobTemplateForm.PersistData keeps its previous
                // value.
                if (persistData != null)
                {
                    NonJobTemplateForm.PersistData = persistData;
                }
            }
            bundle.PutString("title", title);
            bundle.PutString("mode", "add");
            newIntent.PutExtras(bundle);
            // ADD_FROM_TEMPLATE lets the caller tell add results apart from edit results.
            activity.StartActivityForResult(newIntent, IntConstants.ADD_FROM_TEMPLATE);
        }

        public static void Delete(TemplateControlDataList dataList, TemplateControlDataListItem item, int jobID, string launchTemplate)
        {
            // IndexOf returns -1 when the item is not in the list. In that case RemoveAt throws
            // ArgumentOutOfRangeException before any attachment work starts.
            int indexOfItemToRemove = dataList.IndexOf(item); ;

            dataList.RemoveAt(indexOfItemToRemove);

            // The job is loaded by jobID so that the item's attachments can be removed from it.
            // Signature files are cleaned up afterwards, from the template definition.
            Job LoadJob = JobTemplateForm.DataList.GetDataForGivenJob(jobID, true).LoadedJob;

            // Create a list of all attachments in this list view item.
            List<string> attachmentsList = item.GetAttachments();
            // Set the job to remove the attachments listed.
            LoadJob.RemoveAttachments(attachmentsList);

            DeleteRedundantSignatures(launchTemplate, item);
        }

        /// <summary>
        /// Finds the item's signature fields by loading the template XML into a temporary
        /// TemplateForm and listing every TemplateSignature control. Each attachment named in those
        /// fields is then deleted from the database and from the attachments folder.
        /// </summary>
        private static void DeleteRedundantSignatures(string template, TemplateControlDataListItem item)
        {
            try
            {
                TemplateForm templateForm = new TemplateForm(null, true, null);

                XmlDocument xmlDoc = TemplateList.GetTemplateXMLFromDatabase(template);

                templateForm.LoadXml(xmlDoc, AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, true, true);
                var signatureControlList = templateForm.FindTemplateControls(typeof(TemplateSignature));

                string nameToFind;
                Field field;
                string attachmentName;
                foreach (TemplateControl control in signatureControlList)
                {
                    nameToFind = control.Name;
                    // A signature control's name is matched to the detail field with the same
                    // name. Empty or null values are skipped.
                    field = item.GetDetailWithName(nameToFind);
                    if (field != null && field.Value != null && field.Value != "")
                    {
                        // The value is a comma-separated list of attachment names. For example,
                        // "s1.png,s2.png" leads to two database deletes and up to two file
                        // deletes.
                        string[] attachmentArray = field.Value.Split(',');

                        foreach (string attachment in attachmentArray)
                        {
                            // The database record is deleted first. The file is deleted only if it
                            // exists in the attachments folder.
                            AttachmentsDBManager.DeleteAttachment(attachment);
                            attachmentName = TSetupBase.Dirs.AttachmentsFolder_ + attachment;
                            if (System.IO.File.Exists(attachmentName))
                            {
                                File.Delete(attachmentName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported as alert 6456 and swallowed, so Delete never fails
                // because of this cleanup. Any attachments after the one that failed are left in
                // place.
                AlertHandler.SendAlert(6456, "A problem occurred deleting redundant signatures.", ex, AlertLevel.Error);
            }
        }
        // Adds the information to the row parent layout.
        public static void SetRowContent(Context context, LinearLayout parent, IPopUpClicker popUpClicker,
                                            StatusDisplayOptions statusOptions, AndroidDisplayFieldList displayFieldList,
                                            TemplateControlDataListItem dataItem, List<CPopupField> popUpFields,
                                            List<CColumnHeaderDisplayField> displayFields,
                                            AndroidDisplayFieldList extraFieldList, int leftMargin = 0)
        {
            // The parent is made vertical, and one inner layout is added to it. A left margin is
            // applied only when leftMargin is non-zero, and only then are layout parameters set.
            parent.Orientation = Orientation.Vertical;
            LinearLayout rowLayoutWithLeftMargin = new LinearLayout(parent.Context);
            rowLayoutWithLeftMargin.Orientation = Orientation.Horizontal;
            if (leftMargin != 0)
            {
                LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(
                    LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                layoutParams.LeftMargin = leftMargin;
                rowLayoutWithLeftMargin.LayoutParameters = layoutParams;
            }
            parent.AddView(rowLayoutWithLeftMargin);

            List<string> namesToAdd = null;
            bool DataAdded = false;
            TemplateMode mode;
            // The mode is chosen in order. A non-empty displayFieldList together with non-null
            // statusOptions selects display fields. Otherwise non-empty popUpFields select popup
            // fields. Otherwise the visible displayFields are used, and then displayFields must
            // not be null.
            if (displayFieldList != null && displayFieldList.Count > 0 && statusOptions != null)
            {
                rowLayoutWithLeftMargin.Orientation = Orientation.Vertical;
                mode = TemplateMode.AndroidDisplayField;
                // The status option for the item's AndroidStatus supplies an optional background
                // colour and banner text.
                DataAdded = AddDataToRowLayout(popUpClicker, ref rowLayoutWithLeftMargin, displayFieldList,
                                                        dataItem, context, statusOptions.GetOption(dataItem.AndroidStatus),
                                                        extraFieldList);
            }
            else if (popUpFields != null && popUpFields.Count() > 0)
            {
                mode = TemplateMode.PopupFields;
                namesToAdd = GetNamesToAddFromPopUpFields(popUpFields);
            }
            else
            {
                mode = TemplateMode.None;
                namesToAdd = GetNamesToAddFromDisplayFields(displayFields);
            }

            if (mode != TemplateMode.AndroidDisplayField)
            {
                // This overload adds each field row to parent, not to the inner layout. Through
                // ref, rowLayoutWithLeftMargin then points at the last row created, and only when
                // at least one field was found.
                DataAdded = AddDataToRowLayout(parent, ref rowLayoutWithLeftMargin, namesToAdd, dataItem,
                                        context);
            }

            // "No Data" is shown only in display-field or popup mode. In popup mode
            // displayFieldList may be null or empty, so the 18sp size of the field lines is used.
            if (!DataAdded && mode != TemplateMode.None)
            {
                // The size is the largest value returned by GetFontSize, times 100, in sp. For
                // example, values 0.14 and 0.2 give 20sp, and the fallback 0.18 gives 18sp.
                float fontSize = (displayFieldList != null && displayFieldList.Count > 0)
                    ? displayFieldList.Select(s => s.GetFontSize()).Max() : 0.18f;
                TextView textView = new TextView(context);
                textView.SetTextColor(Color.Black);
                textView.SetTextSize(ComplexUnitType.Sp, (float)(fontSize*100));
                textView.SetText("No Data", TextView.BufferType.Normal);
                rowLayoutWithLeftMargin.AddView(textView);
            }

            parent.SetBackgroundColor(Color.White);
        }

        private enum TemplateMode { AndroidDisplayField, PopupFields, None };

        /// <summary>
        /// Returns every popup field's CName in list order, without filtering.
        /// </summary>
        private static List<string> GetNamesToAddFromPopUpFields(List<CPopupField> popUpFields)
        {
            List<string> namesToAdd = new List<string>();

            foreach (CPopupField field in popUpFields)
            {
                namesToAdd.Add(field.CName);
            }

            return namesToAdd;
        }

        /// <summary>
        /// Only fields that report IsVisibleOnList are included, and they keep the list order.
        /// </summary>
        private static List<string> GetNamesToAddFromDisplayFields(List<CColumnHeaderDisplayField> displayFields)
        {
            List<string> namesToAdd = new List<string>();

            foreach (CColumnHeaderDisplayField field in displayFields)
            {
                if (field.IsVisibleOnList())
                {
                    namesToAdd.Add(field.CName);
                }
            }

            return namesToAdd;
        }

        /// <summary>
        /// Colours the row and adds the display rows to it. The background comes from the first
        /// available of these: the status option's colour, then BackGroundColour for a valid item,
        /// then InvalidBackGroundColour. Returns true if the banner or any row produced text.
        /// </summary>
        public static bool AddDataToRowLayout(IPopUpClicker parent, ref LinearLayout rowLayout, AndroidDisplayFieldList displayFieldList,
            TemplateControlDataListItem dataItem, Context context, StatusDisplayOptionItem item,
            AndroidDisplayFieldList extraFieldList)
        {
            bool DataAdded = false;
            AndroidDisplayContainer rows = new AndroidDisplayContainer(displayFieldList);

            if (item != null && item.BackGroundColour != null && item.BackGroundColour != "")
            {
                rowLayout.SetBackgroundColor(Color.ParseColor(item.BackGroundColour));
            }
            else if (dataItem.Valid)
            {
                rowLayout.SetBackgroundColor(Color.ParseColor(displayFieldList.BackGroundColour));
            }
            else
            {
                rowLayout.SetBackgroundColor(Color.ParseColor(displayFieldList.InvalidBackGroundColour));
            }
            rowLayout.Orientation = Orientation.Vertical;


            // The status banner is shown above the rows, at the largest field font size, and it
            // counts as data. DisplayNote passes a null status, so this branch is only reached
            // from SetRowContent, where displayFieldList is non-empty, as Max requires.
            if (item != null && item.DisplayText != null && item.DisplayText != "")
            {
                float fontSize = displayFieldList.Select(s => s.GetFontSize()).Max();
                TextView textView = new TextView(context);
                textView.SetTextColor(Color.Black);
                textView.SetTextSize(ComplexUnitType.Sp, (float)(fontSize * 100));
                textView.SetText(item.DisplayText, TextView.BufferType.Normal);
                rowLayout.AddView(textView);
                DataAdded = true;
            }

            // Each AndroidDisplayRow built from displayFieldList is rendered by
            // GetListViewItemTextView into rowLayout. The reference to rowLayout itself is not
            // changed here.
            foreach (AndroidDisplayRow row in rows)
            {
                GetListViewItemTextView control = new GetListViewItemTextView(parent, rowLayout, displayFieldList,
                    dataItem, context, row,
                    extraFieldList);

                if (control.AddTextView())
                {
                    DataAdded = true;
                }
            }

            return DataAdded;
        }

        /// <summary>
        /// For each name that has a matching detail field, a new horizontal layout holding one 18sp
        /// black text view is appended to parent. Names with no match are skipped. The ref
        /// parameter is left pointing at the last layout added.
        /// </summary>
        public static bool AddDataToRowLayout(LinearLayout parent, ref LinearLayout rowLayout, List<string> namesToAdd,
            TemplateControlDataListItem dataItem, Context context)
        {
            TextView textView;
            bool DataAdded = false;
            Field field;
            foreach (string name in namesToAdd)
            {
                field = dataItem.Detail.GetFieldWithGivenName(name);
                if (field != null)
                {
                    DataAdded = true;
                    rowLayout = new LinearLayout(context);
                    rowLayout.Orientation = Orientation.Horizontal;
                    parent.AddView(rowLayout);

                    textView = new TextView(context);
                    textView.Text = field.Value;
                    textView.SetTextColor(Color.Black);
                    textView.SetTextSize(ComplexUnitType.Sp, 18);
                    rowLayout.AddView(textView);
                }
            }

            return DataAdded;
        }

        
        /// <summary>
        /// Shows the item's display fields in a popup. It returns null without doing anything when
        /// popUpUser reports that a popup is already shown, so at most one is open through that
        /// user. The flag is set to true only after the popup has been displayed.
        /// </summary>
        public static PopupWindow DisplayNote(Activity context, IPopUpUser popUpUser, IPopUpClicker responder, LinearLayout parent,
                                                Action<object, EventArgs> popUpClick, AndroidDisplayFieldList displayFieldList,
                                                TemplateControlDataListItem item)
        {
            PopupWindow popUp = null;
            try
            {
                if (popUpUser.IsPopUpDisplayed)
                {
                    return null;
                }

                var popUpLayout = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
                View layout = popUpLayout.Inflate(Resource.Layout.note_display, null);

                LinearLayout layoutWithinScrollView = layout.FindViewById<LinearLayout>(Resource.Id.dispnotewid);
                RelativeLayout outerLayout = layout.FindViewById<RelativeLayout>(Resource.Id.noteborderid);

                // A null status option means no status colour or banner. displayFieldList also
                // serves as the extra field list.
                AddDataToRowLayout(responder, ref layoutWithinScrollView, displayFieldList, item, context, null, displayFieldList);

                Button popUpButton = layout.FindViewById<Button>(Resource.Id.note_click_button);
                popUpButton.Click += new EventHandler(popUpClick);

                ViewSupport.AddBorderToView(outerLayout, context);
                outerLayout.SetPadding(5, 5, 5, 5);


                int[] location = new int[2];
                parent.GetLocationOnScreen(location);

                // The popup's left edge sits at the parent's horizontal centre on screen. Its
                // height is half the screen, starting a quarter of the way down. Example: a parent
                // at x 40 with width 600 on a 1920-pixel-high screen gives x 340, y 480 and height
                // 960.
                int x = location[0] + (parent.Width / 2);
                SizePixels screenSize = ViewSupport.GetScreenSizePixels(context);
                int popUpHeight = screenSize.Height / 2;

                int y = screenSize.Height / 4;

                popUp = new PopupWindow(layout, ViewGroup.LayoutParams.WrapContent, popUpHeight);
                // With OutsideTouchable off, touches outside the popup do not dismiss it. The
                // button's click handler is the wired-up way to respond.
                popUp.OutsideTouchable = false;
                popUp.ContentView = layout;
                popUp.ShowAtLocation(parent, GravityFlags.NoGravity, x, y);
                popUpUser.IsPopUpDisplayed = true;
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown. popUp is returned as it stood, which is
                // null if the failure happened before the PopupWindow was built.
                Log.WriteLog("A problem occurred setting up the pop up", ELogType.ERROR);
                Log.WriteErrorLog(ex);
            }
            return popUp;
        }

        
    }
}
