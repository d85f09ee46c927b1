/*
 * Holds the state of a signature step in four parts: the time taken, the captured signature image,
 * the reason given when there is no signature, and the signee's typed name. Each part carries its
 * own required and complete flags plus the tab that shows it, and SignatureProcess creates all
 * four together. The time part can also turn its text result of hours and minutes into a total
 * minute count, raising an alert and returning -1 when that fails.
 */
using Android.Runtime;
using Android.Widget;
using System;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;

namespace Aldator.ConnectMobile4.Signature
{
    /// <summary>
    /// The constructor creates every part, so each property is non-null right after construction;
    /// only the time part's IsRequired comes from the argument, and every other flag starts false.
    /// </summary>
    public class SignatureProcess
    {
        #region Public members

        public TimeTakenData TimeTakenData { get; set; }
        public SignatureData SignatureData { get; set; }
        public NoSignatureData NoSignatureData { get; set; }
        public SigneeData SigneeData { get; set; }

        #endregion Public members        

        #region The Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public SignatureProcess(bool isTimeRequired)
        {
            TimeTakenData = new TimeTakenData();
            TimeTakenData.IsRequired = isTimeRequired;

            SignatureData = new SignatureData();
            NoSignatureData = new NoSignatureData();
            SigneeData = new SigneeData();
        }

        #endregion The Constructor        
    }

    public class TimeTakenData
    {
        #region Properies

        public bool IsRequired { get; set; }
        public bool IsComplete { get; set; }
        public TabHost.TabSpec Tab { get; set; }
        public string Result { get; set; }

        #endregion Properties

        #region Public Functions

        /// <summary>
        /// Splits Result on ':' and adds hours times 60 to the minutes; for example "2:15" gives 2
        /// * 60 + 15 = 135 when each part converts to its plain number.
        /// </summary>
        public int ConvertResultToMinutes()
        {
            // Stays -1 whenever the split or a conversion throws, and that -1 is what gets
            // returned.
            int minutes = -1;

            try
            {
                // A null Result throws here, and a value with no ':' throws on parts[1]; both land
                // in the catch. Any text after a second ':' is ignored.
                string[] parts = this.Result.Split(':');
                int hours = TConverting.ToInt(parts[0]);
                int timeMins = TConverting.ToInt(parts[1]);

                minutes = (hours * 60) + timeMins;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6218, "A problem occurred converting the signature time taken to minutes.", ex, 2);
            }

            return minutes;
        }

        #endregion Public Functions        
    }    // class
    public class SignatureData
    {
        #region Properies

        public bool IsRequired { get; set; }
        public bool IsComplete { get; set; }
        public bool WasSignaturePresent { get; set; }
        public TabHost.TabSpec Tab { get; set; }

        #endregion Properties

        #region Private Members

        private Android.Graphics.Bitmap m_Bitmap;
        private Byte[] m_BitmapAsBuffer;

        #endregion Private Members

        #region Public Members

        /// <summary>
        /// Bitmap and BitmapAsBuffer are separate fields, so setting one leaves the other
        /// unchanged.
        /// </summary>
        public Android.Graphics.Bitmap Bitmap
        {
            get { return m_Bitmap; }
            set { m_Bitmap = value; }
        }

        public Byte[] BitmapAsBuffer
        {
            get { return m_BitmapAsBuffer; }
            set { m_BitmapAsBuffer = value; }
        }

        #endregion Public Members
    }    // class
    public class NoSignatureData
    {
        #region Properies

        private Aldator.Connect.JobLibrary.Reason m_noSignatureReason;
        public bool IsRequired { get; set; }
        public bool IsComplete { get; set; }
        public TabHost.TabSpec Tab { get; set; }


        #endregion Properties

        #region Public Members

        public Aldator.Connect.JobLibrary.Reason NoSignatureReason
        {
            get { return m_noSignatureReason; }
            set { m_noSignatureReason = value; }
        }

        #endregion Public Members
    }    // class
    public class SigneeData
    {
        #region Properies

        private string m_enteredName;
        public bool IsRequired { get; set; }
        public bool IsComplete { get; set; }
        public TabHost.TabSpec Tab { get; set; }

        #endregion Properties

        #region Public Members

        public string EnteredName
        {
            get { return m_enteredName; }
            set { m_enteredName = value; }
        }

        #endregion Public Members        
    }
}
