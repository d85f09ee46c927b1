namespace JobSheetBuilder
{
    /// <summary>
    /// Class NewStyleTableValue.
    /// </summary>
    public class NewStyleTableValue
    {
        /// <summary>
        /// The m_title
        /// </summary>
        private string m_title;
        /// <summary>
        /// The m_value
        /// </summary>
        private string m_value;
        /// <summary>
        /// The m_is image
        /// </summary>
        private bool m_isImage;

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="NewStyleTableValue"/> is image.
        /// </summary>
        /// <value><c>true</c> if image; otherwise, <c>false</c>.</value>
        public bool IsImage
        {
            get { return m_isImage; }
            set { m_isImage = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NewStyleTableValue" /> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="value">The value.</param>
        public NewStyleTableValue(string title, string value)
        {
            Title = title;
            Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NewStyleTableValue" /> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="value">The value.</param>
        /// <param name="isImage">if set to <c>true</c> [is image].</param>
        public NewStyleTableValue(string title, string value, bool isImage)
            : this(title, value)
        {
            IsImage = isImage;
        }
    }
}
