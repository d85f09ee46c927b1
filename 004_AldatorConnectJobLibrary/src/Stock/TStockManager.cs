/*
 * Sends stock pick-up and stock return messages to the server, asks it to refresh stock orders,
 * and then updates or removes the local part records. The refresh and return operations first read
 * IsStockAvailable. That setting is read once and then cached in the app storage job cache, so its
 * value stays the same until the cache's checked flag is cleared.
 */
using System;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Admin;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.NotUsed;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.Order;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;

namespace Aldator.Connect.JobLibrary.Stock
{
	public static class TStockManager
	{
		#region Static Data

		#region Enumeration

		public enum StockPickUpReturnFormMode
		{
			Returns,
			PickUp
		}

		public enum EReplenType {  
			O, //Order
			A, //Adjustment
			M  //Manual
		} 

		#endregion

		#endregion

		#region Static properties


		/// <summary>
		/// On first use, reads the StockAvailable value of the IsStockAvailable setting, defaulting
		/// to true, and stores it in the job cache together with a checked flag; later reads return
		/// the cached value.
		/// </summary>
		public static bool IsStockAvailable {
			get {
				try {
					if (!(AppStorage.GetAppStorageInstance().JobCache.HasStockAvailableBeenChecked)) {
						AppStorage.GetAppStorageInstance().JobCache.IsStockAvailable = Settings.GetSettings("IsStockAvailable").GetSettingValueBoolean("StockAvailable", true);
						AppStorage.GetAppStorageInstance().JobCache.HasStockAvailableBeenChecked = true;
					}

					return AppStorage.GetAppStorageInstance().JobCache.IsStockAvailable;							
				} catch (Exception ex) {
					// The checked flag is not set on this path, so a later read tries the setting
					// again instead of caching false.
					Log.WriteLog("A problem occurred getting the IsStockAvailable setting. Returning false. Details: " + ex.Message, ELogType.Error);
					return false;
				}

			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Does nothing when the stock module is off; aSendMessageNOW is passed straight to
		/// SendMessage. A server that cannot be reached or a missing network is ignored without a
		/// message, and any other error raises an alert.
		/// </summary>
		public static void RefreshStockOrdersFromServer(bool aSendMessageNOW)
		{
			try {
				if (IsStockAvailable) {
					Synchronise sync = new Synchronise(false);
					sync.SendMessage("Refreshing stock order", aSendMessageNOW);//add this message into the list
				}
			} catch (Aldator.Common.Exceptions.UnableServerConnect) {
			} catch (Aldator.Connect.Common.TNoNetwork) {
			} catch (Exception ex) {
				AlertHandler.SendAlert(4373, "Error during refreshing stock order", ex);
			}
		}

		/// <summary>
		/// Returns true only when at least one selected part was sent.
		/// </summary>
		public static bool SendStockPickupRequest(PartInProgressList partList)
		{
			bool sent = false;

			//only select items which have a value for Qty to it's able to send
			partList.SelectPickedUpItemsToSendToServer();

			if (partList.Count > 0) {
				sent = true;
				
				Collected colection = new Collected(partList);
				colection.SendMessage("Stock Pick Up", false);
				
				PartInProgressList partsToDelete = new PartInProgressList();
				PartInProgressList partsToNotDelete = new PartInProgressList();

				// After sending, parts that can be picked up or that have a temporary cancelled
				// quantity go to one list and every other sent part goes to the other.
				for (int i = partList.Count - 1; i >= 0; i--) {
					if (partList[i].CanPartBePickedUp() || partList[i].Quantities.QtyCancelledTemp > 0) {
						partsToDelete.Add(partList[i]);
					} else {
						partsToNotDelete.Add(partList[i]);
					}
				}
					
				// These parts are saved with their temporary picked-up quantity added to
				// QtyPickedUp; the rest are removed from the database.
				foreach (var part in partsToDelete){
					part.Quantities.QtyPickedUp += part.Quantities.QtyPickedUpTemp;
				}

				partsToDelete.SaveToDB(false);
				partsToNotDelete.RemoveFromDatabase();
			}

			return sent;
		}


		/// <summary>
		/// Returns true only if the stock module is on and at least one selected returned item was
		/// sent; the sent items are then removed from the database. Any exception raises an alert
		/// and returns false.
		/// </summary>
		public static bool SendStockReturnRequest(PartNotUsedList returns, string grn)//this method is static because it's used by two different lists
		{
			bool sent = false;

			try {//just in case we don't have a stock module anymore
				if (IsStockAvailable) {
					returns.SelectReturnedItemsToSendToServer();

					if (returns.Count > 0) {

						sent = true;
						SetOutcome setOutcome = new SetOutcome(returns);
						setOutcome.SendMessage("Stock Returns", false);

						//After we managed to process everything, we delete the items
						returns.RemoveFromDatabase();
					}
					return sent;
				}
			} catch (Exception ex) {
				AlertHandler.SendAlert(4446, "Error sending stock pick up message", ex);
				return false;
			}

			// Reached only when the stock module is off, so sent is still false.
			return sent;
		}

		#endregion

	}
}
