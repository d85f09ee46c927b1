/*
 * Shows a pop-up form where the user sets a quantity, a misuse answer and a used-for-resource text
 * for one stock item, then hands them back through IStockUsedDetailsPopUpCallBack. One constructor
 * takes an existing PendingChange for editing; the other takes a StockOrderRequest with optional
 * prefills for adding. A null m_item marks add mode throughout. Display builds the window and
 * wires the buttons. The plus and minus buttons step the quantity by one, and confirming validates
 * the input before calling EditReturned or AddReturned and closing the window.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Common;
using Aldator.ConnectMobile4.Support;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.OneOfficeStock;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;

namespace Aldator.ConnectMobile4.OneOfficeStock.Used
{
	public class StockUsedDetailsPopup
	{
		#region Declarations

		Activity m_activity;
		PopupWindow m_popUp;
		View m_parentView;
		PendingChange m_item;
		StockOrderRequest m_product;
		/// <summary>
		/// Upper limit for the quantity, used by the check on confirm and by the plus button.
		/// </summary>
		float m_availableQty;

		LinearLayout m_qtyLinearLayout;
		Button m_qtyPlusButton;
		Button m_qtyMinusButton;
        EditText m_qtyEditText;
		TextView m_maxQtyTView;
		Spinner m_misuseAbuseSpinner;
		EditText m_usedForResourceEditText;
		IStockUsedDetailsPopUpCallBack m_callBack;
		/// <summary>
		/// Prefills used only in add mode. A null misuse value leaves the spinner on its prompt,
		/// and null resource text shows as empty.
		/// </summary>
		bool? m_existingMisuseAndAbuse = null;
		string m_existingUseForResource = null;
		#endregion

		public StockUsedDetailsPopup(Activity parent, View parentView, PendingChange item, float availableQty, IStockUsedDetailsPopUpCallBack callBack)
		{
			m_activity = parent;
			m_parentView = parentView;
			m_item = item;
			m_availableQty = availableQty;
			m_callBack = callBack;
		}

		public StockUsedDetailsPopup(Activity parent, View parentView, StockOrderRequest product, float availableQty, IStockUsedDetailsPopUpCallBack callBack, bool? misuseAndAbuse, string usedForResource)
		{
			m_activity = parent;
			m_parentView = parentView;
			m_product = product;
			m_availableQty = availableQty;
			m_callBack = callBack;
			m_existingMisuseAndAbuse = misuseAndAbuse;
			m_existingUseForResource = usedForResource;
		}

		public void Display()
		{
			try
			{
				SizePixels p = ViewSupport.GetScreenSizePixels(m_activity);
				int top = 500;
				int left = 50;

				int popUpWidth = 500;
				int popUpHeight = 100;

				// Position and size follow the screen; for example, 1080 by 1920 gives top 480,
				// width 972 and height 1344. Only left keeps its starting value of 50.
				top = (int)(p.Height * 0.25);
				popUpWidth = (int)(p.Width * 0.9);
				popUpHeight = (int)(p.Height * 0.7);

				LayoutInflater layoutInflater = (LayoutInflater)m_activity.GetSystemService(Context.LayoutInflaterService);

				View popupView = layoutInflater.Inflate(Resource.Layout.OneOfficeStockUsedPopUp, null);

				m_popUp = new PopupWindow(popupView, popUpWidth, popUpHeight);

				ViewSupport.AddBorderToView(popupView, Color.Red, m_activity);

				m_popUp.OutsideTouchable = false;
				m_popUp.ContentView = popupView;

				m_qtyLinearLayout = popupView.FindViewById<LinearLayout>(Resource.Id.QtyLL);
				m_qtyPlusButton = popupView.FindViewById<Button>(Resource.Id.QtyPlusButton);
				m_qtyMinusButton = popupView.FindViewById<Button>(Resource.Id.QtyMinusButton);
				m_qtyEditText = popupView.FindViewById<EditText>(Resource.Id.QtyEditText);
				m_maxQtyTView = popupView.FindViewById<TextView>(Resource.Id.MaxQtyLabelTView);
				m_misuseAbuseSpinner = popupView.FindViewById<Spinner>(Resource.Id.MisuseAbuseSpinner);
				m_usedForResourceEditText = popupView.FindViewById<EditText>(Resource.Id.UsedForResourceEditText);

				Button misuseNButton = popupView.FindViewById<Button>(Resource.Id.MisuseAbuseN);
				Button misuseYButton = popupView.FindViewById<Button>(Resource.Id.MisuseAbuseY);

				misuseNButton.Click += MisuseNButton_Click;
				misuseYButton.Click += MisuseYButton_Click;

				Button confirmQtyButton = popupView.FindViewById<Button>(Resource.Id.confirmQty);
				confirmQtyButton.Click += confirmQtyButtonClick;
				m_qtyPlusButton.Click += qtyPlusButton_Click;
				m_qtyMinusButton.Click += qtyMinusButton_Click;
                ViewSupport.AddBorderToView(m_qtyEditText, m_activity);
                ViewSupport.AddBorderToView(m_misuseAbuseSpinner, m_activity);
                ViewSupport.AddBorderToView(m_usedForResourceEditText, m_activity);

				// Add mode starts at 0.0, which confirm rejects, so the user must raise it first.
				m_qtyEditText.Text = m_item != null ? m_item.Qty.ToString("0.0") : "0.0";
				m_maxQtyTView.Text = "Quantity available: " + m_availableQty.ToString("0.0");
				// Spinner positions matter: 0 is the prompt, 1 is Yes and 2 is No. The Y and N
				// buttons and the prefill code select by these indexes.
				List<string> misuseAbuse = new List<string>()
				{
					"<Please Select>",
					"Yes",
					"No"
				};
				ConnectArrayAdapter adapter = new ConnectArrayAdapter(m_activity, m_misuseAbuseSpinner, misuseAbuse);
				m_misuseAbuseSpinner.Adapter = adapter;
				if (m_item != null)
				{
					// An existing change always has a stored answer, so edit mode never shows the
					// prompt.
					if (m_item.UseAndMisuse)
					{
						m_misuseAbuseSpinner.SetSelection(1);
					}
					else
					{
						m_misuseAbuseSpinner.SetSelection(2);
					}

					m_qtyEditText.Text = m_item.Qty.ToString("0.0");
					m_usedForResourceEditText.Text = m_item.UsedForResource == null ? "" : m_item.UsedForResource;
				}
				else
				{
					if (m_existingMisuseAndAbuse.HasValue)
					{
						if (m_existingMisuseAndAbuse.Value)
						{
							m_misuseAbuseSpinner.SetSelection(1);
						}
						else
						{
							m_misuseAbuseSpinner.SetSelection(2);
						}
					}

					m_usedForResourceEditText.Text = m_existingUseForResource == null ? "" : m_existingUseForResource;
				}

				TextView desciptionTView = popupView.FindViewById<TextView>(Resource.Id.PopUpDescription);

				if (m_item == null)
				{
					desciptionTView.Text = "Add " + m_product.Description;
                }
				else
				{
					desciptionTView.Text = "Edit " + m_item.Product.Description;
				}

				m_popUp.SetBackgroundDrawable(new BitmapDrawable());
				// Made focusable so the popup's text fields can take keyboard input.
				m_popUp.Focusable = true;
				m_popUp.Update();
				m_popUp.ShowAtLocation(m_parentView, GravityFlags.NoGravity, left, top);
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6972, "A problem occurred in StockUsedDetailsPopup.Display", ex);
			}
		}

		void MisuseYButton_Click(object sender, EventArgs e)
		{
			try
			{
				m_misuseAbuseSpinner.SetSelection(1);
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(ex);
			}
		}

		void MisuseNButton_Click(object sender, EventArgs e)
		{
			try
			{
				m_misuseAbuseSpinner.SetSelection(2);
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(ex);
			}
		}

		void confirmQtyButtonClick(object sender, EventArgs e)
		{
			try
			{
				float qty = 0.0f;
				// Empty text counts as zero.
				if (m_qtyEditText.Text != "")
				{
					qty = TConverting.ToFloat(m_qtyEditText.Text);
				}

				// The selected text goes to the callback as it is, and the callback treats only
				// "Yes" as misuse.
				string misuseAbuse = m_misuseAbuseSpinner.SelectedItem.ToString();

				// Zero and typed negative values are rejected here.
				if (qty <= 0.0f)
				{
					Toast.MakeText(m_activity, "The quantity must be over 0", ToastLength.Short).Show();
					return;
				}
				else if (qty > m_availableQty)
				{
					Toast.MakeText(m_activity, "The quantity must be less than or equal to " + m_availableQty.ToString("0.0"), ToastLength.Short).Show();
					return;
				}

				// Checked after the quantity, so a bad quantity is reported first.
				if (misuseAbuse == "<Please Select>")
				{
					Toast.MakeText(m_activity, "You must select whether the item has been misused or abused", ToastLength.Short).Show();
					return;
				}

				string usedForResource = m_usedForResourceEditText.Text;

				if (m_item != null)
				{
					m_callBack.EditReturned(m_item, qty, misuseAbuse, usedForResource);
				}
				else
				{
					m_callBack.AddReturned(m_product, qty, misuseAbuse, usedForResource);
				}

				// Closes only after the callback has run; a failed check returns earlier and
				// leaves the popup open for correction.
				m_popUp.Dismiss();
				m_popUp = null;
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6973, "A problem occurred in StockUsedDetailsPopUp.confirmQtyButtonClick", ex);
			}
		}


		void qtyMinusButton_Click(object sender, EventArgs e)
		{
			try
			{
				float qty = 0.0f;
				if (m_qtyEditText.Text != "")
				{
					qty = TConverting.ToFloat(m_qtyEditText.Text);
				}

				// Steps down by one and stops at zero, so 0.5 becomes 0.0 rather than -0.5. Only
				// the lower end is clamped here.
				qty--;

				if (qty < 0.0f)
				{
					qty = 0.0f;
				}

				m_qtyEditText.Text = qty.ToString("0.0");
			}
			catch (Exception ex)
			{
                AlertHandler.SendAlert(6974, "A problem occurred in StockUsedDetailsPopupStockUsed.qtyMinusButton_Click", ex);
			}
		}

		void qtyPlusButton_Click(object sender, EventArgs e)
		{
			try
			{
				float qty = 0.0f;
                if (m_qtyEditText.Text != "")
				{
                    qty = TConverting.ToFloat(m_qtyEditText.Text);
				}

				// Steps up by one but never past the available amount; for example, 2.5 with 3.0
				// available becomes 3.0.
				qty++;

				if (qty > m_availableQty)
				{
					qty = m_availableQty;
				}

                m_qtyEditText.Text = qty.ToString("0.0");
			}
			catch (Exception ex)
			{
                AlertHandler.SendAlert(6975, "A problem occurred in StockUsedDetailsPopupStockUsed.qtyPlusButton_Click", ex);
			}
		}
	}
}
