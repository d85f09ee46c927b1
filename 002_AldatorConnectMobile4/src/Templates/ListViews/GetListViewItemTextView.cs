/*
 * Builds one TextView for a list-view row by joining the values an AndroidDisplayRow names into
 * one string and styling each piece with spans. AddTextView drives the flow. BuildString walks the
 * row and turns each entry into either a note link or a field value, looked up first in the item's
 * detail and then in its pop-up fields, and records each piece's character range in m_indices.
 * ApplyFormatting then uses those ranges to set size, colour and, for notes, an underline. Note
 * clicks are wired to the IPopUpClicker only when a note was built and extra fields exist.
 */
using System.Collections.Generic;
using System.Text;
using Android.Widget;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Connect.JobLibrary.JobData;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Text.Style;
using Android.Graphics;
using Android.Util;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    class GetListViewItemTextView
    {
        private IPopUpClicker m_lvItem;
        private LinearLayout m_rowLayout;
        private AndroidDisplayFieldList m_displayFieldList;
        private AndroidDisplayFieldList m_extraFieldList;
        private TemplateControlDataListItem m_dataItem;
        private Context m_context;
        private AndroidDisplayRow m_row;
        /// <summary>
        /// Set by AddNote during BuildString and read by IsNotePresent, so it is only meaningful
        /// after BuildString has run.
        /// </summary>
        private bool m_noteAdded;
        /// <summary>
        /// Holds one entry per row position, in row order: either a two-element [start, end] range
        /// into the built string, or null when that position produced no text. ApplyFormatting
        /// indexes it by row position, so BuildString must fill it first.
        /// </summary>
        private List<List<int>> m_indices = new List<List<int>>();

        public GetListViewItemTextView(IPopUpClicker lvItem, LinearLayout rowLayout, AndroidDisplayFieldList displayFieldList, TemplateControlDataListItem dataItem, Context context, AndroidDisplayRow row, AndroidDisplayFieldList extraFieldList)
        {
            m_lvItem = lvItem;
            m_rowLayout = rowLayout;
            m_displayFieldList = displayFieldList;
            m_extraFieldList = extraFieldList;
            m_dataItem = dataItem;
            m_context = context;
            m_row = row;
        }

        public bool AddTextView()
        {
            TextView tView = new TextView(m_context);
            tView.SetTextColor(Color.Black);
            // This is the base size for the whole view; each piece's RelativeSizeSpan from
            // GetFontSize scales it.
            tView.SetTextSize(ComplexUnitType.Sp, 100);

            StringBuilder sb = BuildString();

            // A row that yields no text adds no view, and the false result tells the caller
            // nothing was added.
            if (sb.ToString() == "")
                return false;

            SpannableString spannable = ApplyFormatting(sb);

            // This check must follow BuildString, because that is where m_noteAdded gets set.
            if (IsNotePresent())
            {
                tView.Click += m_lvItem.tView_Click;
                tView.LongClick += m_lvItem.tView_LongClick;
            }


            tView.SetText(spannable, TextView.BufferType.Normal);
            m_rowLayout.AddView(tView);
            return true;
        }

        private StringBuilder BuildString()
        {
            StringBuilder sb = new StringBuilder();
            int itemIndex = -1;

            foreach (AndroidDisplayField item in m_row)
            {
                itemIndex++;
                bool added = false;

                // A note link takes priority over any field of the same name: its link name is
                // shown instead of a field value.
                if (item.NoteLinkName != null && item.NoteLinkName != "")
                {
                    AddNote(item, itemIndex, sb);
                    added = true;
                }
                else
                {
                    Field field = m_dataItem.Detail.GetFieldWithGivenName(item.Name);

                    if (field != null)
                    {
                        AddField(field, item, sb, itemIndex);
                        added = true;
                    }
                    else
                    {
                        field = m_dataItem.GetPopUpFieldWithGivenName(item.Name);

                        if (field != null)
                        {
                            AddField(field, item, sb, itemIndex);
                            added = true;
                        }
                    }
                }

                if (!added)
                {
                    m_indices.Add(null);
                }
            }

            return sb;
        }

        /// <summary>
        /// Appends the optional prefix plus a space, then the field value, then the list's
        /// separator unless this is the row's last position. For example, prefix "Ref", value "123"
        /// and separator ", " at sb.Length 0 give "Ref 123, " and the range [0, 9], so the span
        /// also covers the separator.
        /// </summary>
        private void AddField(Field field, AndroidDisplayField item, StringBuilder sb, int itemIndex)
        {
            string addString = "";

            if (item.Prefix != null && item.Prefix != "")
            {
                addString += item.Prefix + " ";
            }

            addString += field.Value;

            if (itemIndex != m_row.Count - 1)
            {
                addString += m_displayFieldList.ItemSeperator;
            }

            m_indices.Add(new List<int> { sb.Length, sb.Length + addString.Length });
            sb.Append(addString);
        }

        /// <summary>
        /// Works like AddField, but the visible text is the note link name itself, with no prefix.
        /// </summary>
        private void AddNote(AndroidDisplayField item, int itemIndex, StringBuilder sb)
        {
            m_noteAdded = true;
            string addString = item.NoteLinkName;

            if (itemIndex != m_row.Count - 1)
            {
                addString += m_displayFieldList.ItemSeperator;
            }

            m_indices.Add(new List<int> { sb.Length, sb.Length + addString.Length });
            sb.Append(addString);
        }

        private SpannableString ApplyFormatting(StringBuilder sb)
        {
            SpannableString spannable = new SpannableString(sb.ToString());

            for (int itemIndex = 0; itemIndex < m_row.Count; itemIndex++)
            {
                if (m_indices[itemIndex] != null)
                {
                    // The underline marks a note as clickable only when AddTextView attached the
                    // click handlers; otherwise the note falls through to the plain size and
                    // colour below.
                    if (m_row[itemIndex].NoteLinkName != null && m_row[itemIndex].NoteLinkName != "" && IsNotePresent())
                    {
                        spannable.SetSpan(new UnderlineSpan(), m_indices[itemIndex][0], m_indices[itemIndex][1], SpanTypes.InclusiveInclusive);
                        spannable.SetSpan(new RelativeSizeSpan(m_row[itemIndex].GetFontSize()), m_indices[itemIndex][0], m_indices[itemIndex][1], SpanTypes.InclusiveInclusive);
                        // Color.ParseColor throws on a colour string it cannot parse.
                        spannable.SetSpan(new ForegroundColorSpan(Color.ParseColor(m_row[itemIndex].FontColour)), m_indices[itemIndex][0], m_indices[itemIndex][1], SpanTypes.InclusiveInclusive);
                    }
                    else
                    {
                        // Repeats BuildString's lookup order so the same field is found for this
                        // position.
                        Field field = m_dataItem.Detail.GetFieldWithGivenName(m_row[itemIndex].Name);

                        if (field == null)
                            field = m_dataItem.GetPopUpFieldWithGivenName(m_row[itemIndex].Name);

                        if (field != null || (m_row[itemIndex].NoteLinkName != null && m_row[itemIndex].NoteLinkName != ""))
                        {
                            spannable.SetSpan(new RelativeSizeSpan(m_row[itemIndex].GetFontSize()), m_indices[itemIndex][0], m_indices[itemIndex][1], SpanTypes.InclusiveInclusive);
                            spannable.SetSpan(new ForegroundColorSpan(Color.ParseColor(m_row[itemIndex].FontColour)), m_indices[itemIndex][0], m_indices[itemIndex][1], SpanTypes.InclusiveInclusive);
                        }
                    }
                }
            }

            return spannable;
        }

        private bool IsNotePresent()
        {
            // True only when a note was built, there is a click target, and the extra field list
            // has entries.
            return m_noteAdded && m_lvItem != null && m_extraFieldList != null && m_extraFieldList.Count > 0;
        }

        /// <summary>
        /// A span that shows a long toast with a fixed message when its text is tapped.
        /// </summary>
        public class ClickableWord : ClickableSpan
        {
            private Context m_context;

            public ClickableWord(Context context)
            {
                m_context = context;
            }

            public override void OnClick(View widget)
            {
                Toast.MakeText(m_context, "Hello", ToastLength.Long).Show();
            }
        }
    }
}
