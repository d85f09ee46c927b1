/*
 * Builds a table-style test screen in a GridLayout from a fixed template and one job's list rows.
 * OnCreate loads the template form and the job, writes a header row, then either one blank row or
 * one row per list item, and finally disables every cell except the Select buttons. Each data row
 * is a Select button followed by the input views of a freshly loaded copy of the form, so each
 * cell's position comes only from the order of the AddView calls. Pressing a row's Select button
 * greys out the whole grid again and re-enables only that row, found by index arithmetic over the
 * grid's children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;

namespace Aldator.ConnectMobile4.Support
{
    [Activity(Label = "TestGridLayout")]
    public class TestGridLayout : Activity
    {
        private TemplateForm m_tForm;
        private List<TemplateControl> m_allCtrls;
        private List<TemplateControl> m_visibleCtrls;
        private TemplateListView m_tempListView;
        private GridLayout m_gridLayout;
        /// <summary>
        /// Maps each row's Select button to its zero-based data row index, read back when the
        /// button is clicked.
        /// </summary>
        private Dictionary<Button, int> m_rowReference = new Dictionary<Button, int>();
        Job m_job;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            AppStorage.GetAppStorageInstance().SpinnerID = Resource.Layout.support_spinner_item;
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.test_grid_layout);
            this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            m_gridLayout = FindViewById<GridLayout>(Resource.Id.gridLayout1);

            // Order matters: SetHeaderRow reads controls from the form loaded here, and AddData
            // later replaces m_tForm once per row, so the header must be built first.
            GetTemplateFormAndJob();

            SetHeaderRow();
            

            // If the job has no matching list control, or its list is empty, a single blank row is
            // shown instead of data.
            if (m_tempListView == null || m_tempListView.DataListCollection.Count == 0)
            {
                AddBlankRow();
            }
            else
            {
                AddData();
            }

            // Runs after all rows are added, so every cell starts disabled and grey apart from the
            // Select buttons.
            DisableAllControls();
        }

        private void DisableAllControls()
        {
            for(int i = 0; i < m_gridLayout.ChildCount; i++)
            {
                var control = m_gridLayout.GetChildAt(i);
                // Select buttons are recognised by their text, so they stay usable while every
                // other cell, header cells included, is disabled.
                if(!(control is Button) || ((Button)control).Text != "Select")
                {
                    control.Enabled = false;
                    control.SetBackgroundColor(Android.Graphics.Color.Gray);
                }
                
            }
        }

        private void SetHeaderRow()
        {
            m_allCtrls = m_tForm.GetAllTemplateControls();

            // Only visible controls that are not plain text views become columns; this same
            // filtered list fixes the cell order of every data row.
            m_visibleCtrls = m_allCtrls.Where(c => c.Visible && !(c is TemplateTextView)).ToList();


            // One extra column holds the Select buttons. GridLayout places children row by row and
            // wraps after ColumnCount cells, so with 3 visible controls each row is 4 children:
            // child 0 is the blank corner, children 1 to 3 are the headers, and the first data row
            // starts at child 4.
            m_gridLayout.ColumnCount = m_visibleCtrls.Count + 1;    
            m_gridLayout.RowCount = 2;
            m_gridLayout.UseDefaultMargins = false;
            m_gridLayout.AlignmentMode = GridAlign.Bounds;
            m_gridLayout.RowOrderPreserved = false;

            // Blank corner cell above the Select button column, keeping the header labels aligned
            // with their data columns.
            AddBlankControl();

            foreach (TemplateControl ctrl in m_visibleCtrls)
            {
                TextView textView = new TextView(this);
                textView.Text = ctrl.LabelTextJobSheet;
                textView.SetTextColor(Android.Graphics.Color.Black);
                textView.SetBackgroundColor(Android.Graphics.Color.White);
                textView.SetTextSize(ComplexUnitType.Sp, 18);
                textView.Typeface = Android.Graphics.Typeface.DefaultBold;

                var param = new GridLayout.LayoutParams();
                param.SetMargins(1, 1, 1, 1);
                param.SetGravity(GravityFlags.Fill);
                textView.LayoutParameters = param;

                

                m_gridLayout.AddView(textView);
            }



        }

        private void AddBlankRow()
        {
            // Adds one blank cell for each control in the whole form.
            foreach (TemplateControl ctrl in m_allCtrls)
            {
                AddBlankControl();
            }
        }

        private void AddBlankControl()
        {
            TextView textView = new TextView(this);
            textView.SetTextColor(Android.Graphics.Color.Black);
            textView.SetBackgroundColor(Android.Graphics.Color.White);
            textView.SetTextSize(ComplexUnitType.Sp, 18);
            textView.Typeface = Android.Graphics.Typeface.DefaultBold;

            var param = new GridLayout.LayoutParams();
            param.SetMargins(1, 1, 1, 1);
            param.SetGravity(GravityFlags.Fill);
            textView.LayoutParameters = param;



            m_gridLayout.AddView(textView);
        }

        private void GetTemplateFormAndJob()
        {
            GetTemplateForm();

            m_job = new Job();
            // Loads the job with this fixed id from the database; the rows come from the list
            // control looked up next.
            m_job.LoadDataFromDataBase(83331);

            TemplateControl temp = m_job.TemplateForm.FindTemplateControl("itemlist", "eicrtests");
            if (temp != null)
            {
                // If the control is not found this field stays null, and OnCreate then shows
                // a blank row.
                m_tempListView = (TemplateListView)temp;
            }
        }

        private void GetTemplateForm()
        {
            string templateName = "EICRTest";

            var doc = TemplateList.GetTemplateXMLFromDatabase(templateName);
            bool hasNotes = TemplateList.GetTemplate(templateName).HasNotes;

            // A new form with no job is built on every call, so each call yields a fresh set of
            // controls and views.
            m_tForm = new TemplateForm((Job)null, true, (TemplateForm)null);
            m_tForm.LoadXml(doc, this, true, true);
        }


        private void AddData()
        {
            int rowIndex = -1;
            foreach (TemplateControlDataListItem tlData in m_tempListView.DataListCollection)
            {
                rowIndex++;
                // Reloading the form per row gives each row its own view instances, since a view
                // already placed in the grid cannot be added to it a second time.
                GetTemplateForm();

                
                foreach (Field field in tlData.Detail)
                {
                    // Each field of the list item sets the same-named control on this row's form.
                    m_tForm.SetControlValueFromText(field.Name, field.Value, false, m_job.JobID);
                }

                m_tForm.GetLinearLayout();      //This organises the textEdits with the allotted control types

                List<View> row = new List<View>();

                List<TemplateControl> allFormCtrls = m_tForm.GetAllTemplateControls();

                foreach(TemplateControl visibleCtrl in m_visibleCtrls)
                {
                    // Single finds this row's control with the header column's name; it throws if
                    // there is no match or more than one, which relies on every row's form coming
                    // from the same template as the header.
                    var tempCtrl = allFormCtrls.Single(c => c.Name == visibleCtrl.Name);
                    var view = tempCtrl.GetInputView();
                    row.Add(view);
                }

                AddSelectButton(rowIndex);      //The button must be added before the row's controls so the grid layout stays aligned

                foreach (var control in row)
                {
                    // A control without an input view still gets a blank cell, so later cells in
                    // the row don't shift into the wrong column.
                    if (control == null)
                    {
                        AddBlankControl();
                    }
                    else
                    {
                        //Add the fields here
                        var param = new GridLayout.LayoutParams();
                        param.SetMargins(1, 1, 1, 1);
                        param.SetGravity(GravityFlags.Fill);
                        control.LayoutParameters = param;

                        control.SetBackgroundColor(Android.Graphics.Color.White);

                        // The checkbox's own text is cleared so only the box itself shows in its
                        // cell.
                        if(control is CheckBox)
                        {
                            ((CheckBox)control).Text = "";
                        }
                        if(control.Parent != null && control.Parent is LinearLayout)
                        {   //This stops the "The specified child already has a parent. You must call removeView() on the child's parent first" exception
                            ((LinearLayout)control.Parent).RemoveView(control);
                        }

                        

                        m_gridLayout.AddView(control);
                    }
                }
            }
        }

        private void AddSelectButton(int rowIndex)
        {
            var myView = (LayoutInflater)this.GetSystemService(Context.LayoutInflaterService);
            Button selectButton = myView.Inflate(Resource.Layout.button_talk_mobile, null).FindViewById<Button>(Resource.Id.TalkMobileButton);
            
            selectButton.Text = "Select";
            var param = new GridLayout.LayoutParams();
            param.SetMargins(1, 1, 1, 1);
            param.SetGravity(GravityFlags.Fill);
            selectButton.LayoutParameters = param;

            m_gridLayout.AddView(selectButton);
            // The button instance is the dictionary key, so the click handler finds its row
            // without searching the grid.
            m_rowReference.Add(selectButton, rowIndex);
            selectButton.Click += buttonSelectRowClicked;
        }

        private void buttonSelectRowClicked(Object sender, EventArgs e)
        {
            int rowIndex = m_rowReference[(Button)sender];
            // Disabling everything first means only one data row is ever enabled at a time.
            DisableAllControls();
            EnableRow(rowIndex);

        }

        private void EnableRow(int rowIndex)
        {
            int controlsPerRow = m_visibleCtrls.Count + 1;

            // Grid row 0 is the header, so data row r starts at grid row r + 1. With 3 visible
            // controls, data row 1 covers children 8 to 11.
            rowIndex = rowIndex + 1;        //So I ignore header row

            int i = controlsPerRow * rowIndex;

            int end = i + controlsPerRow;
            for (; i < end; i++)
            {
                var control = m_gridLayout.GetChildAt(i);
                // The row's Select button is skipped, since it was never disabled.
                if(!(control is Button) || ((Button)control).Text != "Select")
                {
                    control.Enabled = true;
                    control.SetBackgroundColor(Android.Graphics.Color.White);
                }
            }
        }


        #region Generic Tests
        private List<string> GetHeaderNames()
        {
            return new List<string>() { "ID", "Name", "Account in credit?", "Age" };
        }
        #endregion
    }
}
