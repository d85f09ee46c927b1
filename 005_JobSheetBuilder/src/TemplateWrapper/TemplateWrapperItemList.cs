/*
 * A list of template items with case-insensitive lookup by name and type, plus settable signature,
 * attachment, barcode and page-name data. PageNames starts as an empty list, while Signatures,
 * Attachments and BarcodeData stay null until set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JobSheetBuilder.TemplateWrapper
{
    public class TemplateWrapperItemList : List<ITemplateWrapperItem>
    {
        /// <summary>
        /// Matches name and type without regard to case; when nothing matches and the type is
        /// exactly "textbox", it retries with "hyperlink".
        /// </summary>
        public ITemplateWrapperItem FindItem(string name, string type)
        {
            string searchType = type;
            // SingleOrDefault throws InvalidOperationException if two items match, and a null Name
            // or Type on any item throws.
            ITemplateWrapperItem item = this.SingleOrDefault(i => (i.Name.ToLower() == name.ToLower()) && i.Type.ToLower() == searchType.ToLower());

            // This check is case-sensitive, so "TextBox" gets no hyperlink retry.
            if (item == null && searchType == "textbox")
            {
                searchType = "hyperlink";
                item = this.SingleOrDefault(i => (i.Name.ToLower() == name.ToLower()) && i.Type.ToLower() == searchType.ToLower());
            }
            return item;
        }

        public List<ITemplateWrapperItem> FindItems(string type)
        {
            // Returns a new list, possibly empty, so changing it leaves this collection untouched.
            return this.Where(i => i.Type.ToLower() == type.ToLower()).ToList();
        }


        /// <summary>
        /// Null until assigned.
        /// </summary>
        private SignatureList m_signatures;
        public SignatureList Signatures
        {
            get => m_signatures;
            set => m_signatures = value;
        }

        private AttachmentList m_attachments;
        public AttachmentList Attachments
        {
            get => m_attachments;
            set => m_attachments = value;
        }

        private List<BarcodeListViewWrapper> m_barcodeData;

        public List<BarcodeListViewWrapper> BarcodeData
        {
            get => m_barcodeData;
            set => m_barcodeData = value;
        }

        /// <summary>
        /// Starts as an empty list, unlike the other data properties here.
        /// </summary>
        private List<string> m_pageNames = new List<string>();

        public List<string> PageNames
        {
            get => m_pageNames;
            set => m_pageNames = value;
        }
    }
}
