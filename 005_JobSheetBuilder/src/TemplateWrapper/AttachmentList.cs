using System;
using System.Collections.Generic;

namespace JobSheetBuilder.TemplateWrapper
{
    /// <summary>
    /// Class Attachment.
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// The m_data
        /// </summary>
        private byte[] m_data;
        /// <summary>
        /// The m_type
        /// </summary>
        private string m_type;
        /// <summary>
        /// The m_name
        /// </summary>
        private string m_name;
        /// <summary>
        /// The m_entered by
        /// </summary>
        private string m_enteredBy;
        /// <summary>
        /// The m_note
        /// </summary>
        private string m_note;
        /// <summary>
        /// The m_dt
        /// </summary>
        private DateTime m_dt;

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public byte[] Data
        {
            get { return m_data; }
            set { m_data = value; }
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public string Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Gets or sets the entered by.
        /// </summary>
        /// <value>The entered by.</value>
        public string EnteredBy
        {
            get { return m_enteredBy; }
            set { m_enteredBy = value; }
        }

        /// <summary>
        /// Gets or sets the note.
        /// </summary>
        /// <value>The note.</value>
        public string Note
        {
            get { return m_note; }
            set { m_note = value; }
        }

        /// <summary>
        /// Gets or sets the dt.
        /// </summary>
        /// <value>The dt.</value>
        public DateTime DT
        {
            get { return m_dt; }
            set { m_dt = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Attachment"/> class.
        /// </summary>
        /// <param name="enteredBy">The person that added the attachment.</param>
        /// <param name="dt">The dt.</param>
        /// <param name="data">The data.</param>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        public Attachment(string enteredBy, DateTime dt, byte[] data, string name = "", string type = "")
        {
            // Note is not set by the constructor and stays null until assigned.
            EnteredBy = enteredBy;
            DT = dt;
            Data = data;
            // Name and Type default to empty strings, never null, when they are omitted.
            Type = type;
            Name = name;
        }
    }

    /// <summary>
    /// Class AttachmentList.
    /// </summary>
    public class AttachmentList : List<Attachment>
    {
    }
}
