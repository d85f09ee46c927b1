/*
 * Caps how often each alert code is reported. TAlertBoundary holds one code and a running count of
 * its occurrences. AlertOccurency raises that count on each call and returns whether the alert may
 * go out, along with a note to append to its message. The counts live in the one dictionary
 * AlertHandler.AlertsBoundaries, whichever TAlertBoundaries instance the method is called on, so
 * all callers of the same code share one count.
 */
using System.Collections.Generic;

namespace Aldator.Connect.Common
{
    public class TAlertBoundary
    {
        public int AlertCode { get { return m_AlertCode; } }
        public int AlertsSent { get { return m_AlersSent; } }

        int m_AlertCode;

        int m_AlersSent;

        public void IncrementSent()
        {
            m_AlersSent++;
        }

        public TAlertBoundary(int aAlertCode)
        {
            m_AlertCode = aAlertCode;
            m_AlersSent = 0;
        }
    }


    public class TAlertBoundaries : Dictionary<int,TAlertBoundary> 
    {
        /// <summary>
        /// Returns true when the alert should be sent. With aMaxAmount 2 and aOverflowAmount 5,
        /// calls 1 and 2 send with "[occurred n of 2 times]". Calls 3 and 4 are dropped. Call 5
        /// sends once more, marked OVERFLOW, and call 6 onwards is dropped. An overflow amount not
        /// above the cap never fires.
        /// </summary>
        public bool AlertOccurency(int aAlertCode, int aMaxAmount, int aOverflowAmount, out string aDescription)
        {
            // A cap of zero or below means no limit: the alert is sent with no note and its count
            // is left untouched.
            if (aMaxAmount > 0)
            {
                TAlertBoundary alertBoundary = null;
                if (AlertHandler.AlertsBoundaries.ContainsKey(aAlertCode))
                {
                    alertBoundary = AlertHandler.AlertsBoundaries[aAlertCode];
                }

                if (alertBoundary == null)
                {
                    alertBoundary = new TAlertBoundary(aAlertCode);
                    AlertHandler.AlertsBoundaries.Add(aAlertCode, alertBoundary);
                }

                alertBoundary.IncrementSent();

                if (alertBoundary.AlertsSent <= aMaxAmount)
                {
                    aDescription = "[occurred " + alertBoundary.AlertsSent.ToString() + " of " + aMaxAmount.ToString() + " times]";
                    return true;
                }

                if (aOverflowAmount > aMaxAmount )
                {
                    if (alertBoundary.AlertsSent == aOverflowAmount)
                    {
                        aDescription = "[OCCURRED " + alertBoundary.AlertsSent.ToString() + " TIMES - OVERFLOW]";
                        return true;
                    }
                }

                aDescription = "";
                return false;
            
           
            }
            
            aDescription = "";
            return true;
        }
    }
}
