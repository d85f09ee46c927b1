/*
 * Builds an attachments row for a template page and records which file types the template allows.
 * LoadXML always creates the horizontal layout. Only in display mode does it put a disabled "No
 * files" text box in the layout and add the layout to Controls. It then collects each filetype
 * entry under filetypes into m_supportedAttachments. The control has no validation or results of
 * its own, and GetCurrentData returns Value.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Android.Content;
using Android.Graphics;
using Android.Widget;

using Aldator.Common;

using Android.Views;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplateAttachmentsListView : TemplateControl
    {
        /// <summary>
        /// Replaced on each LoadXML call, so loading twice does not repeat entries.
        /// </summary>
        private List<string> m_supportedAttachments = new List<string>();
        private List<KeyValuePair<string, string>> m_data = new List<KeyValuePair<string, string>>();
        private LinearLayout m_llayout;
        private EditText m_editText;
        private ImageView m_imageView;

        public List<KeyValuePair<string, string>> Data {
			get => m_data;
            set => m_data = value;
        }

        public LinearLayout LLayout {
			get => m_llayout;
            set => m_llayout = value;
        }

        public EditText EditText {
			get => m_editText;
            set => m_editText = value;
        }

        public ImageView ImageView {
			get => m_imageView;
            set => m_imageView = value;
        }

        public TemplateAttachmentsListView(TemplatePage page) : base(page)
        {
			// The job sheet label and layout are fixed here, before any XML is read.
			LabelTextJobSheet = "Attachments";
			DisplayOnJobSheet = "fullwidth";
		}
			

        public override string ValidateControl() => "";

        public override List<TemplateResults> GetSelectedDataForControls()=> new List<TemplateResults>();

        public override string GetCurrentData(bool jobDone = false) => Value;

        /// <summary>
        /// In display mode the layout's first child is the text box. When isForDisplay was false
        /// the layout has no children, so this returns null.
        /// </summary>
        public override View GetInputView() => LLayout.GetChildAt(0);

        public void LoadXML(XmlElement templateElement, Context context, bool isForDisplay)
        {
            TemplateNode = templateElement;
            m_supportedAttachments = new List<string>();

            LLayout = new LinearLayout(context) {
                Orientation = Orientation.Horizontal,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            };

            if (isForDisplay)
            {
                EditText = new EditText(context)
                {
                    Gravity = GravityFlags.Left
                };
                EditText.SetTextColor(Color.Black);
                EditText.LayoutParameters = new ViewGroup.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.MatchParent
                );

                EditText.Enabled = false; //Disable text box. Has been suggested that you don't want people editing this thing.
                EditText.Text = "No files";

				ImageView = new ImageView (context) {
					LayoutParameters = new LinearLayout.LayoutParams (
					ViewGroup.LayoutParams.WrapContent,
					ViewGroup.LayoutParams.WrapContent)
				};

				// Index 0 puts the text box first, which is the child GetInputView returns.
				LLayout.AddView(EditText, 0);
                Controls.Add(LLayout);
            }

            // A null element still leaves the layout built; only the file types are skipped.
            if (templateElement != null)
            {
                foreach (XmlElement node in templateElement.SelectNodes("*"))
                {
                    // Top-level names are lowercased before matching, but the filetype children
                    // below are matched case-sensitively.
                    switch (node.Name.ToLower())
                    {
                        case "filetypes":
                            {
                                foreach (XmlElement fileTypeNode in node.SelectNodes("*"))
                                {
                                    switch (fileTypeNode.Name)
                                    {
                                        case "filetype":
                                            // Each file type's text is added as it is, duplicates
                                            // included.
                                            m_supportedAttachments.Add(fileTypeNode.InnerText);
                                            break;
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }
    }
}
