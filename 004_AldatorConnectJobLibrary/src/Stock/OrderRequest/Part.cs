/*
 * Plain data holders for one part line of a stock order request: identity, owning job, catalogue
 * item, quantities, and flags for approval and sending. PartQuantities is the only class that
 * computes anything, working out how much is still to pick up from its own counters.
 * PartMiscellaneous also converts between the ApprovalStatus enum and the one-letter codes stored
 * for it in the database. The classes hold no references to each other and share no state, so each
 * can be filled and read on its own.
 */
using System;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.Stock.OrderRequest
{
	public class PartIdentityData
	{
		string m_orderNo = "";
		string m_lineID = "";
		/// <summary>
		/// The integer identifiers start at -1 rather than 0, while the strings start empty, so no
		/// field here is null after construction.
		/// </summary>
		int m_lineNo = -1;
		int m_P_IdStockTable = -1;

		public string OrderNo
		{
			get { return m_orderNo; }
			set { m_orderNo = value; }
		}

		public string LineID
		{
			get { return m_lineID; }
			set { m_lineID = value; }
		}

		public int LineNo
		{
			get { return m_lineNo; }
			set { m_lineNo = value; }
		}

		public int P_IdStockTable
		{
			get { return m_P_IdStockTable; }
			set { m_P_IdStockTable = value; }
		}
	}

	public class PartJobData
	{
		/// <summary>
		/// No initialisers here, so a new instance has JobID 0 and ScheduledDate set to DateTime's
		/// default value. This differs from PartMiscellaneous, whose dates start at
		/// TConverting.GetInvalidDateTime().
		/// </summary>
		int m_jobID;
		DateTime m_scheduledDate;
		string m_jobNo = "";
		string m_jobTitle = "";

		public int JobID
		{
			get { return m_jobID; }
			set { m_jobID = value; }
		}

		public string JobNo
		{
			get { return m_jobNo; }
			set { m_jobNo = value; }
		}

		public DateTime ScheduledDate
		{
			get { return m_scheduledDate; }
			set { m_scheduledDate = value; }
		}

		public string JobTitle
		{
			get { return m_jobTitle; }
			set { m_jobTitle = value; }
		}
	}


	public class PartItemData
	{
		/// <summary>
		/// Without initialisers the strings start as null and both costs start at 0 until a caller
		/// sets them.
		/// </summary>
		string m_code;
		string m_description;
		string m_unitCode;
		string m_supplier;
		string m_supplierRef;
		float m_unitCost;
		float m_lineCost;

		public string Code
		{
			get { return m_code; }
			set { m_code = value; }
		}

		public string Description
		{
			get { return m_description; }
			set { m_description = value; }
		}

		public string UnitCode
		{
			get { return m_unitCode; }
			set { m_unitCode = value; }
		}

		public string Supplier
		{
			get { return m_supplier; }
			set { m_supplier = value; }
		}

		public string SupplierRef
		{
			get { return m_supplierRef; }
			set { m_supplierRef = value; }
		}

		public float UnitCost
		{
			get { return m_unitCost; }
			set { m_unitCost = value; }
		}

		public float LineCost
		{
			get { return m_lineCost; }
			set { m_lineCost = value; }
		}
	}

	public class PartQuantities
	{
		/// <summary>
		/// Quantities are floats, so fractional amounts can be held.
		/// </summary>
		float m_qtyToOrder;
		float m_qtyOrdered;
		float m_qtyPickedUp;
		float m_qtyPickedUpTemp;
		float m_qtyUsed;
		float m_qtyCancelled;
		float m_qtyCancelledTemp;

		public float QtyToOrder
		{
			get { return m_qtyToOrder; }
			set { m_qtyToOrder = value; }
		}

		public float QtyOrdered
		{
			get { return m_qtyOrdered; }
			set { m_qtyOrdered = value; }
		}

		public float QtyPickedUp
		{
			get { return m_qtyPickedUp; }
			set { m_qtyPickedUp = value; }
		}

		public float QtyPickedUpTemp
		{
			get { return m_qtyPickedUpTemp; }
			set { m_qtyPickedUpTemp = value; }
		}

		public float QtyUsed
		{
			get { return m_qtyUsed; }
			set { m_qtyUsed = value; }
		}

		public float QtyCancelled
		{
			get { return m_qtyCancelled; }
			set { m_qtyCancelled = value; }
		}

		public float QtyCancelledTemp
		{
			get { return m_qtyCancelledTemp; }
			set { m_qtyCancelledTemp = value; }
		}

		/// <summary>
		/// Subtracts the confirmed and temporary cancellations and what has already been picked up
		/// from the ordered amount. For example, ordered 10, picked up 4, cancelled 1 and cancelled
		/// temp 2 gives 3. QtyPickedUpTemp and QtyUsed are not part of this sum.
		/// </summary>
		public float GetQuantityToPickUp()
		{
			// Exact float comparison: only an ordered amount of exactly zero returns 0 early,
			// whatever the other counters hold.
			if(QtyOrdered == 0)
				return 0;
			else
				return QtyOrdered - QtyPickedUp - QtyCancelled - QtyCancelledTemp;
		}

		public override string ToString()
		{
			// Each float is formatted with the current culture, so the decimal separator in this
			// text can vary from machine to machine.
			return "Cancelled:" + QtyCancelled.ToString() + ", CancelledTemp:" + QtyCancelledTemp.ToString() + ", Ordered:" + QtyOrdered.ToString() +
				", PickedUp:" + QtyPickedUp.ToString() + ", PickedUpTemp:" + QtyPickedUpTemp.ToString() + ", ToOrder:" + QtyToOrder.ToString() + ", Used:" + QtyUsed.ToString();
		}
	}

	public class PartMiscellaneous
	{
		/// <summary>
		/// Both dates start at the value TConverting treats as invalid. A new part also starts
		/// flagged as a special order with Approved status.
		/// </summary>
		DateTime m_completedDT = TConverting.GetInvalidDateTime();
		DateTime m_updatedDT = TConverting.GetInvalidDateTime();
		string m_collectionRef = "";
		bool m_hasNewOrderMsgBeenGenerated = false;
		bool m_isSpecialOrder = true;
		ApprovalStatus m_approvalStatus = ApprovalStatus.Approved;
		bool m_hasAwaitingApprovalBeenUpdatedFromServer = false;
		bool m_sendToServerPickUp = false;
		bool m_confirmed = false;

		public DateTime CompletedDT
		{
			get { return m_completedDT; }
			set { m_completedDT = value; }
		}

		public DateTime UpdatedDT
		{
			get { return m_updatedDT; }
			set { m_updatedDT = value; }
		}

		public string CollectionRef
		{
			get { return m_collectionRef; }
			set { m_collectionRef = value; }
		}

		public bool HasNewOrderMsgBeenGenerated
		{
			get { return m_hasNewOrderMsgBeenGenerated; }
			set { m_hasNewOrderMsgBeenGenerated = value; }
		}

		public bool IsSpecialOrder
		{
			get { return m_isSpecialOrder; }
			set { m_isSpecialOrder = value; }
		}

		public ApprovalStatus ApprovalStatus
		{
			get { return m_approvalStatus; }
			set { m_approvalStatus = value; }
		}

		public bool HasAwaitingApprovalBeenUpdatedFromServer
		{
			get { return m_hasAwaitingApprovalBeenUpdatedFromServer; }
			set { m_hasAwaitingApprovalBeenUpdatedFromServer = value; }
		}

		public bool SendToServerPickUp
		{
			get { return m_sendToServerPickUp; }
			set { m_sendToServerPickUp = value; }
		}

		public bool Confirmed
		{
			get { return m_confirmed; }
			set { m_confirmed = value; }
		}

		/// <summary>
		/// Any enum value not listed in the switch keeps the initial "A", so it is written to the
		/// database as approved.
		/// </summary>
		public static string ConvertApprovalStatusToDBChar(ApprovalStatus approvalStatus)
		{
			string dbChar = "A"; // approved
			switch(approvalStatus)
			{
				case ApprovalStatus.Approved:
					dbChar = "A";
					break;
				case ApprovalStatus.AwaitingApproval:
					dbChar = "W";
					break;
				case ApprovalStatus.NotYetSent:
					dbChar = "S";
					break;
				case ApprovalStatus.SentButNotAcknowledged:
					dbChar = "K";
					break;
				case ApprovalStatus.AwaitingSendingToSupplier:
					dbChar = "P";
					break;
			}
	
			return dbChar;
		}

		/// <summary>
		/// A null dbChar or any unmatched code, including lower-case letters, gives Approved
		/// because the switch is case-sensitive.
		/// </summary>
		public static ApprovalStatus ConvertDBCharToApprovalStatus(string dbChar)
		{
			ApprovalStatus aprovalStatus = ApprovalStatus.Approved;
			if(dbChar != null)
			{
				switch(dbChar)
				{
                    case "A":
                        aprovalStatus = ApprovalStatus.Approved;
                        break;
                    case "W":
                        aprovalStatus = ApprovalStatus.AwaitingApproval;
                        break;
                    case "S":
                        aprovalStatus = ApprovalStatus.NotYetSent;
                        break;
                    case "K":
                        aprovalStatus = ApprovalStatus.SentButNotAcknowledged;
                        break;
                    case "P":
                        aprovalStatus = ApprovalStatus.AwaitingSendingToSupplier;
                        break;
                    // "N" and "Y" are accepted when reading but are never written by
                    // ConvertApprovalStatusToDBChar. After one round trip through both methods
                    // they are stored as "A" and "W".
                    case "N":
                        aprovalStatus = ApprovalStatus.Approved;
                        break;
                    case "Y":
                        aprovalStatus = ApprovalStatus.AwaitingApproval;
                        break;
                }
			}

			return aprovalStatus;
		}
	}
}
