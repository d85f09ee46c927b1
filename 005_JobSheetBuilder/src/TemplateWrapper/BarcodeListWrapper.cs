using System;
using System.Collections.Generic;

namespace JobSheetBuilder.TemplateWrapper
{
    /// <summary>
    /// Class BarcodeListViewWrapper.
    /// </summary>
    public class BarcodeListViewWrapper
    {
        /// <summary>
        /// Gets or sets the name of the control.
        /// </summary>
        /// <value>The name of the control.</value>
        public string ControlName { get; set; }
        /// <summary>
        /// the name that this list will display
        /// </summary>
        /// <value>The display text.</value>
        public string DisplayText { get; set; }
        /// <summary>
        /// the barcodes for this control.
        /// </summary>
        /// <value>The barcodes.</value>
        public List<BarcodeItem> Barcodes { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BarcodeListViewWrapper"/> class.
        /// </summary>
        public BarcodeListViewWrapper()
        {
            // Barcodes starts as an empty list, so an instance with no scans can still be
            // enumerated.
            Barcodes = new List<BarcodeItem>();
        }
    }
    /// <summary>
    /// Class BarcodeItem.
    /// </summary>
    public class BarcodeItem
    {
        /// <summary>
        /// Gets or sets the barcode.
        /// </summary>
        /// <value>The barcode.</value>
        public string Barcode { get; set; }
        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count { get; set; }
        /// <summary>
        /// Gets or sets the attachment.
        /// </summary>
        /// <value>The attachment.</value>
        public byte[] Attachment { get; set; }
        /// <summary>
        /// Gets or sets the note.
        /// </summary>
        /// <value>The note.</value>
        public string Note { get; set; }
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int ID { get; set; }
        /// <summary>
        /// Gets or sets the dt.
        /// </summary>
        /// <value>The dt.</value>
        public DateTime? DT { get; set; }
        /// <summary>
        /// Gets or sets the attachment path.
        /// </summary>
        /// <value>The attachment path.</value>
        public string AttachmentPath { get; set; }
    }
}
