/*
 * Holds one template page: its title text, its id, the controls parsed into ControlList, and the
 * Android context and parent form that controls use to obtain buttons and settings.
 * GetLinearLayout turns the controls into a vertical layout. It may add a title, sorts the
 * controls by position, and lets each visible control add its views with a separator after each.
 * It returns null when there is nothing to show. Header text size comes from a static settings
 * cache that all pages share and that is read once; the context must be set through LoadXml or the
 * Context setter before views can be built.
 */
using System;
using System.Linq;
using Android.Content;
using Aldator.Common;
using Aldator.Connect.Common;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.Stock;

    namespace Aldator.Connect.JobLibrary.TemplateProcessing
    {
        public partial class TemplatePage
        {
        /// <summary>
        /// Reads both header sizes from settings once, with 54 as the default; it is held in a
        /// static field, so later changes to these settings are not seen by any page.
        /// </summary>
        private class HeaderSizeCache
        {
            public float TemplateHeaderSizePortrait { get; set; }
            public float TemplateHeaderSizeLandscape { get; set; }

            public HeaderSizeCache()
            {
                TemplateHeaderSizePortrait = Settings.GetSettings().GetSettingValueInt("TemplateHeaderSizePortrait", 54);
                TemplateHeaderSizeLandscape = Settings.GetSettings().GetSettingValueInt("TemplateHeaderSizeLandscape", 54);
            }
        }

        /// <summary>
        /// Needed to create any view; GetLinearLayout returns null while it is null.
        /// </summary>
        private Context m_context;
        private TextView m_pageTitleTextView;
        private TemplateForm m_parentForm;
        private LinearLayout m_linearLayout;
        private static HeaderSizeCache m_headerSizeCache;

        public Context Context
            {
                set
                {
                    m_context = value;
                }
            }

        private TemplateControlList m_controlList = new TemplateControlList();

        public TextView PageTitleTextView
            {
                get { return m_pageTitleTextView; }
                private set { m_pageTitleTextView = value; }
            }

            public TemplateControlList ControlList
            {
                get { return  m_controlList;  }
                set   { m_controlList  = value; }
            }

            private string m_text = "";

            public string Text
            {
                get { return  m_text;  }
                set { m_text = value;  }
            }

            private string m_id = "";

            public string ID
            {
                get { return  m_id;  }
                set { m_id = value;  }
            }

            

            public TemplateForm ParentForm
            {
                get {  return m_parentForm;  }
                set   { m_parentForm = value;  }
            }
            public TemplatePage(TemplateForm parentForm)
            {
                ParentForm = parentForm;
            }

            /// <summary>
            /// Returns null when the page has no parent form; callers such as TemplateParts then
            /// create their own Button.
            /// </summary>
            public Button AllocateButton()
            {
                if (ParentForm == null)
                {
                    return null;
                }
                return ParentForm.AllocateButton(m_context);
            }

            public LinearLayout LinearLayout
            {
                get { return m_linearLayout; }
                private set { m_linearLayout = value; }
            }
            



        /// <summary>
        /// The new layout is stored in LinearLayout before any check, so it is replaced on every
        /// call even when null is returned. isMultiTab suppresses the page title.
        /// </summary>
        public LinearLayout GetLinearLayout(Boolean isMultiTab)
        {

            if ( m_context is null)
                return null;
      

            LinearLayout layout = new LinearLayout(m_context);

            LinearLayout = layout;
            try
            {
                string linkedListViewName = m_parentForm.GetTasksSurveyLinkedListView();
                // The match is by exact name and type; SingleOrDefault throws if two list views
                // share that name, and the catch below reports it.
                TemplateControl linkedListView = ControlList.SingleOrDefault(c => c.Name == linkedListViewName && c is TemplateListView);

                layout.Orientation = Orientation.Vertical;
                layout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.WrapContent);

                // Example: a page whose only control is the linked list view returns null; with
                // one more control of any kind the page is built.
                if ((linkedListView != null) &&
                    (ControlList.Where(c => c != linkedListView).ToList()).Count == 0)
                {
                    // if the linkedlistview is the only control do not show it
                    return null;
                }



                if (!isMultiTab)
                {
                    // The title is added only for single-tab pages, when IsOnlyAButtonPresent does
                    // not hold for this list, and when Text is not empty.
                    if (!ControlList.IsOnlyAButtonPresent(linkedListView))
                    {
                        if (Text != "")
                        {
                            PageTitleTextView = GetPageTitleTextView(Text);
                            layout.AddView(PageTitleTextView);
                        }
                    }
                }


                // Sort the controls into the correct Y order
                ControlList.Sort(delegate(TemplateControl x, TemplateControl y)
                {
                    // The sort is in place, so ControlList keeps this order for later callers.
                    // Example: controls at (top 10, left 50), (top 20, left 0) and (top 10, left
                    // 5) end up ordered (10,5), (10,50), (20,0).
                    if (x.Position.Top == y.Position.Top)
                        return x.Position.Left - y.Position.Left;
                    else
                        return x.Position.Top - y.Position.Top;
                });


                Int32 visibleControlCount = 0;


                for (var index = 0; index < ControlList.Count; index++)
                {
                    var control = ControlList[index];

                    // Customers without a display button are skipped entirely, without the
                    // LoadConnectContext call that hidden controls get.
                    if ((control is TemplateCustomer)
                        && (!((TemplateCustomer)control).DisplayButton))
                    {
                        continue;
                    }
                    if (!control.Visible)
                    {
                        // Hidden controls draw nothing but still get their LoadConnectContext
                        // call.
                        control.LoadConnectContext();
                        continue;
                    }
                    // Each control adds its own views to the layout and returns how many visible
                    // items it contributed; a separator follows every drawn control.
                    visibleControlCount += control.GetLinearLayout(ref layout);
                    layout.AddView(VIEWFuncs.GetSeperator(m_context, Color.White));

                }

                // Null when no control is visible, or when the visible controls contributed no
                // views.
                if (!DisplayPage() || visibleControlCount == 0)
                {
                    return null;
                }

            }
            catch (Exception ex)
            {
                // After an exception the alert is sent and the partly built layout is still
                // returned, not null.
                AlertHandler.SendAlert(EAlarms.OCTemplateProcessingError,"A problem occurred getting the linear layout for a template page", ex);
            }

            return layout;

        }

        

        /// <summary>
        /// Matches by runtime type name ignoring case, not by inheritance, so a subclass does not
        /// match its base type; returns the first match in the current ControlList order, or null.
        /// </summary>
        public TemplateControl FindTemplateControl(Type type)
        {
            foreach (TemplateControl cont in ControlList)
            {
                if (cont.GetType().Name.ToLower() == type.Name.ToLower())
                {
                    return cont;
                }
            }
            return null;
        }

        private Boolean DisplayPage()
            {
            foreach (var control in ControlList)
            {
                if (control.Visible)
                {
                    return true;
                }
            }
            return false;
        }



        public Boolean IsFirstPage { get; set; }

        


        /// <summary>
        /// The title shows the page's Text, centered in black, sized in sp from the header size for
        /// the current orientation.
        /// </summary>
        private TextView GetPageTitleTextView(string title)
            {
            float titleTextSize = GetHeaderTextSize();

                var title1 = new TextView(m_context)
                    {LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.WrapContent), Text = this.Text};
                title1.SetTextColor(Color.Black);
                title1.Gravity = GravityFlags.Center;
                title1.SetTextSize(Android.Util.ComplexUnitType.Sp, titleTextSize);
                return title1;

            }

        /// <summary>
        /// Builds the shared cache on first use; m_parentForm must be set to choose between the
        /// portrait and landscape sizes.
        /// </summary>
        private float GetHeaderTextSize()
        {
            if (m_headerSizeCache == null)
            {
                m_headerSizeCache = new HeaderSizeCache();
            }

            if (m_parentForm.IsPortrait)
            {
                return m_headerSizeCache.TemplateHeaderSizePortrait;
            }
            else
            {
                return m_headerSizeCache.TemplateHeaderSizeLandscape;
            }
        }
        }
    }
