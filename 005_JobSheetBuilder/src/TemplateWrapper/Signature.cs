using System;
using System.Collections.Generic;

namespace JobSheetBuilder.TemplateWrapper
{
    /// <summary>
    /// Class Signature.
    /// </summary>
    public class Signature
    {
        /// <summary>
        /// The m_data
        /// </summary>
        private byte[] m_data;
        /// <summary>
        /// The m_signee name
        /// </summary>
        private string m_signeeName;
        /// <summary>
        /// The m_dt
        /// </summary>
        private DateTime m_dt;
        /// <summary>
        /// The m_no sig reason
        /// </summary>
        private string m_noSigReason;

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
        /// Gets or sets the name of the signee.
        /// </summary>
        /// <value>The name of the signee.</value>
        public string SigneeName
        {
            get { return m_signeeName; }
            set { m_signeeName = value; }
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
        /// Gets or sets the no sig reason.
        /// </summary>
        /// <value>The no sig reason.</value>
        public string NoSigReason
        {
            get { return m_noSigReason; }
            set { m_noSigReason = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Signature"/> class with a signature present.
        /// </summary>
        /// <param name="signeeName">Name of the signee.</param>
        /// <param name="dt">The dt.</param>
        /// <param name="data">The data.</param>
        public Signature(string signeeName, DateTime dt, byte[] data)
        {
            // Each constructor sets either Data or NoSigReason and leaves the other null, which is
            // how a captured signature is told apart from a recorded reason for not having one.
            InitMandatoryFields(signeeName, dt);
            Data = data;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Signature"/> class with no signature present
        /// </summary>
        /// <param name="signeeName">Name of the signee.</param>
        /// <param name="dt">The dt.</param>
        /// <param name="noSigReason">The no sig reason.</param>
        public Signature(string signeeName, DateTime dt, string noSigReason)
        {
            InitMandatoryFields(signeeName, dt);
            NoSigReason = noSigReason;
        }

        /// <summary>
        /// Initializes the mandatory fields.
        /// </summary>
        /// <param name="signeeName">Name of the signee.</param>
        /// <param name="dt">The dt.</param>
        private void InitMandatoryFields(string signeeName, DateTime dt)
        {
            // Both constructors share this setup, so the name and time are always set whichever
            // kind of signature is made.
            SigneeName = signeeName;
            DT = dt;
        }
    }

    /// <summary>
    /// Class SignatureList.
    /// </summary>
    public class SignatureList : List<Signature>
    {
    }
}
