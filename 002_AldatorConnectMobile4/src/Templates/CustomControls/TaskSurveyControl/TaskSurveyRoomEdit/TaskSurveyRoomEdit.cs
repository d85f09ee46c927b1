/*
 * An Android list screen for editing the task quantities of one group in a survey task list.
 * OnCreate fetches the job and the survey list from ObjectStorer by GUIDs passed in the intent.
 * The first OnResume builds a master list of row views for the group and then a filtered list for
 * display, which becomes the ListAdapter. The selected row index in that filtered list drives the
 * quantity box and the plus and minus buttons. Adding, cloning, deleting and annotating items
 * update both the group's TaskItems and the master list, then rebuild the display through
 * PopulateData; OnPause saves the whole survey list through TaskSurveyMenu.SaveData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing.CustomControlDataStructures.TaskSurveyControl;
using Aldator.ConnectMobile4.JobActivities.Tasks;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl.TaskSurveyMenu;
using static Android.Views.View;

namespace Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl.TaskSurveyRoomEdit
{
	[Activity(Label = "Tasks")]
	public class TaskSurveyRoomEdit : BaseListActivity, IRespondToChildClick
	{
		Job m_job;
		SurveyTaskList m_SurveyTaskList;
		/// <summary>
		/// Index of the edited group in m_SurveyTaskList.TaskGroups, taken from the intent's
		/// "selectedIndex" extra and used directly as a list index.
		/// </summary>
		int m_selectedGroupIndexInSurveyTaskList;
		String m_surveyDataGuid = "";
		String m_surveyTaskGuid = "";
		/// <summary>
		/// Rows for every item in the group, built once in InitialLoad; each rebuild of the display
		/// list is derived from this list.
		/// </summary>
		TaskSurveyRoomEditListViewList m_entireList;
		/// <summary>
		/// The mode- and filter-limited rows bound to the adapter; m_selectedIndex and ListView
		/// positions index into this list, not into m_entireList.
		/// </summary>
		TaskSurveyRoomEditListViewList m_taskSurveyRoomListView;
		EditText m_qtyEditText;
		EditText m_filterEditText;
		/// <summary>
		/// Index of the selected row in m_taskSurveyRoomListView, or -1 when nothing is selected;
		/// the quantity controls do nothing while it is -1.
		/// </summary>
		int m_selectedIndex = -1;
		/// <summary>
		/// Position waiting for DoSmoothScroll, or -1 when no scroll is pending.
		/// </summary>
		int m_scrollPosition = -1;
		TaskSurveyShowMode m_currentMode;
		SurveyTaskGroup m_surveyTaskGroup;
		Boolean m_rechargeEnabled;
		String m_linkedListViewName;
		/// <summary>
		/// Set only after the first deferred load, so OnResume loads once and filter typing is
		/// ignored until the lists exist.
		/// </summary>
		Boolean m_initialDataLoaded;
		/// <summary>
		/// Cleared while code writes to the quantity box, so AfterTextChanged does not write that
		/// text back to the item.
		/// </summary>
		Boolean m_textChangedByUser;
		/// <summary>
		/// Set when state is restored, so the next PopulateData keeps the existing filter text once
		/// instead of clearing it.
		/// </summary>
		Boolean m_includeFilter;

		public TaskSurveyRoomEdit()
			: base()
		{
			// With this flag set, OnCreate closes the screen when the app storage reports that job
			// data has been reset.
			IsJobDataLoaded = true;
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.TaskSurveyRoomEdit);

			if (IsJobDataLoaded)
			{
				if (AppStorage.GetAppStorageInstance().JobDataReset)
				{
					Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.info);
					Finish();
					return;
				}
			}

			m_selectedGroupIndexInSurveyTaskList = Intent.GetIntExtra("selectedIndex", -1);
			String jobGuid = Intent.GetStringExtra("jobguid");
			m_job = ObjectStorer.GetData<Job>(jobGuid);
			if (m_job == null)
			{
				Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
				Log.WriteLog("There was a problem with the [" + this.ComponentName + "] data in the method [" + System.Reflection.MethodBase.GetCurrentMethod().Name + "]", ELogType.error);
				Finish();
				return;
			}

			m_rechargeEnabled = Intent.GetBooleanExtra("rechargeEnabled", false);
			m_surveyDataGuid = Intent.GetStringExtra("surveyDataGuid");
			m_linkedListViewName = Intent.GetStringExtra("linkedlistviewname");

			m_SurveyTaskList = ObjectStorer.GetData<SurveyTaskList>(m_surveyDataGuid);
			if (m_SurveyTaskList == null)
			{
				Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
				ObjectStorer.RemoveData(m_surveyDataGuid);
				Finish();
				return;
			}

			// m_surveyTaskGroup is the same object as
			// TaskGroups[m_selectedGroupIndexInSurveyTaskList], which later code also reads
			// directly.
			m_surveyTaskGroup = m_SurveyTaskList.TaskGroups[m_selectedGroupIndexInSurveyTaskList];

			m_filterEditText = FindViewById<EditText>(Resource.Id.textFilter);
			ViewSupport.AddBorderToView(m_filterEditText, this);
			m_filterEditText.TextChanged += m_filterEditText_TextChanged;
			// Keeps the soft keyboard hidden when the screen opens, even though the filter box is
			// the first text field.
			Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

			Title = m_SurveyTaskList.TaskGroups[m_selectedGroupIndexInSurveyTaskList].GroupName;

			m_qtyEditText = FindViewById<EditText>(Resource.Id.qty);
			// A phone-class raw input type gives a numeric-style keypad for the quantity box.
			m_qtyEditText.SetRawInputType(Android.Text.InputTypes.ClassPhone);
			m_qtyEditText.AfterTextChanged += m_qtyEditText_AfterTextChanged;

			Button plusButton = FindViewById<Button>(Resource.Id.plusQty);
			plusButton.Click += plusButton_Click;

			Button minusButton = FindViewById<Button>(Resource.Id.minusQty);
			minusButton.Click += minusButton_Click;
			ViewSupport.AddBorderToView(m_qtyEditText, this);

			RegisterForContextMenu(ListView);
		}

		protected override void OnRestoreInstanceState(Bundle savedInstanceState)
		{
			base.OnRestoreInstanceState(savedInstanceState);

			// The show mode comes from the default shared preferences and falls back to All when
			// it is missing or does not parse.
			String mode = PreferenceManager.GetDefaultSharedPreferences(this).GetString("Task.Survey.Current.Mode", TaskSurveyShowMode.All.ToString());
			m_currentMode = (TaskSurveyShowMode)TConverting.EnumParse(mode, TaskSurveyShowMode.All, 6363);
			m_includeFilter = true;
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			String mode = m_currentMode.ToString();
			// The mode is written to shared preferences rather than to outState, so it persists
			// beyond this activity instance.
			ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
			editor.PutString("Task.Survey.Current.Mode", mode);
			editor.Commit();
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Only the first resume loads data; returning from a child activity keeps the existing
			// lists and selection.
			if (!m_initialDataLoaded)
			{
				Processing.Setup(Processing.ECancelType.CancelButton);
				Processing.Update("Loading..");
				// PopulateData runs through a 500 ms Pause set up after the Loading indicator, so
				// the indicator is in place before the list is built.
				Pause pause = new Pause(500, new Pause.CallBack(OnCreateSecondary), this);
				pause.PauseOnAnotherThread();
			}
		}

		private void OnCreateSecondary()
		{
			PopulateData();
			Processing.Complete();
			// Set after PopulateData, so filter TextChanged events raised while the first
			// population sets the box are ignored.
			m_initialDataLoaded = true;
		}

		private void m_filterEditText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
		{
			if (m_initialDataLoaded)
			{
				// Typed filters are lowercased and trimmed here, while PopulateData passes the box
				// text unchanged.
				String filter = m_filterEditText.Text.ToLower().Trim();
				FilterData(filter, null);
			}
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			try
			{
				MenuInflater menuInflater = new MenuInflater(this);
				menuInflater.Inflate(Resource.Menu.taskSurveyRoomEditMenu, menu);
				// The Done item is removed when there is no group or the group is already
				// complete, so completion can only be chosen once.
				if ((m_surveyTaskGroup == null)
					|| (m_surveyTaskGroup.GroupStatus == EGroupStatus.Complete))
				{
					menu.RemoveItem(Resource.Id.done);
				}

				return base.OnCreateOptionsMenu(menu);
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6596, "A problem occurred in TaskSurveyRoomEdit.OnCreateOptionsMenu", ex);
				return false;
			}
		}

		private void m_qtyEditText_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
		{
			// Only user edits to a selected row are applied; code that calls SetText clears
			// m_textChangedByUser first.
			if ((m_textChangedByUser)
				&& (m_selectedIndex != -1))
			{
				try
				{
					// Any exception from parsing or updating is swallowed, so text that cannot be
					// read leaves the item's quantity as it was.
					Double qty = TConverting.ToDouble(m_qtyEditText.Text);
					if (qty < 0)
					{
						qty = 0;
					}

					m_taskSurveyRoomListView[m_selectedIndex].TaskItem.Quantity = qty;
					m_taskSurveyRoomListView[m_selectedIndex].ChangeQuantity(qty);
				}
				catch (Exception)
				{
				}
			}
		}

		private void minusButton_Click(object sender, EventArgs e)
		{
			if (m_selectedIndex != -1)
			{
				Double qty = m_taskSurveyRoomListView[m_selectedIndex].TaskItem.Quantity;
				// Steps down by one and floors at zero: a quantity of 0.5 becomes -0.5, then 0.
				qty--;
				if (qty < 0)
				{
					qty = 0;
				}

				m_taskSurveyRoomListView[m_selectedIndex].TaskItem.Quantity = qty;
				// The flag brackets SetText so AfterTextChanged skips this write; the box shows
				// two decimals, so 3 is shown as "3.00".
				m_textChangedByUser = false;
				m_qtyEditText.SetText(qty.ToString("0.00"), TextView.BufferType.Normal);
				m_textChangedByUser = true;
				m_taskSurveyRoomListView[m_selectedIndex].ChangeQuantity(qty);
			}
		}

		private void plusButton_Click(object sender, EventArgs e)
		{
			if (m_selectedIndex != -1)
			{
				Double qty = m_taskSurveyRoomListView[m_selectedIndex].TaskItem.Quantity;
				// Steps up by one from the item's stored quantity, not from the text in the box.
				qty++;
				if (qty < 0)
				{
					qty = 0;
				}

				m_taskSurveyRoomListView[m_selectedIndex].TaskItem.Quantity = qty;
				m_textChangedByUser = false;
				m_qtyEditText.SetText(qty.ToString("0.00"), TextView.BufferType.Normal);
				m_textChangedByUser = true;
				m_taskSurveyRoomListView[m_selectedIndex].ChangeQuantity(qty);
			}
		}

		private void ItemSelected(int position)
		{
			ItemSelected(m_taskSurveyRoomListView[position]);
		}

		private void ItemSelected(TaskSurveyRoomEditListView item)
		{
			// The index is found by IndexOf in the current filtered list, so a row that is not
			// displayed yields -1.
			m_selectedIndex = m_taskSurveyRoomListView.IndexOf(item);
			DeHighlightAllItems();
			item.Highlight();
			// The selected item's quantity is copied into the box without triggering
			// AfterTextChanged.
			m_textChangedByUser = false;
			m_qtyEditText.SetText(item.TaskItem.Quantity.ToString("0.00"), TextView.BufferType.Normal);
			m_textChangedByUser = true;
		}

		private void DeHighlightAllItems()
		{
			foreach (TaskSurveyRoomEditListView item in m_taskSurveyRoomListView)
			{
				item.DeHighlight();
			}
		}

		private void InitialLoad()
		{
			SurveyTaskGroup selectedGroup = m_SurveyTaskList.TaskGroups[m_selectedGroupIndexInSurveyTaskList];
			// Loads the group's tasks from the database; the initial mode is OnlyAssigned when any
			// item has a quantity above zero, otherwise All.
			selectedGroup.LoadTasksFromDB(selectedGroup, false);
			if (selectedGroup.TaskItems.Count(i => i.Quantity > 0.0) > 0)
			{
				m_currentMode = TaskSurveyShowMode.OnlyAssigned;
			}
			else
			{
				m_currentMode = TaskSurveyShowMode.All;
			}

			// The master list is created once, and later additions and removals edit it in place.
			m_entireList = new TaskSurveyRoomEditListViewList(this, selectedGroup.TaskItems, m_rechargeEnabled, this, m_job.JobID);
		}

		private void PopulateData()
		{
			PopulateData(null);
		}

		private void PopulateData(TaskSurveyRoomEditListView itemToScrollTo)
		{
			// The master list is built on first use, so only the first PopulateData call reads the
			// database.
			if (m_entireList == null)
			{
				InitialLoad();
			}

			String filter;
			// Mode changes and edits clear the filter; clearing the box raises TextChanged, which
			// after the first load runs FilterData with an empty filter before the call below.
			if (!m_includeFilter)
			{
				filter = "";
				m_filterEditText.Text = "";
			}
			else
			{
				filter = m_filterEditText.Text;
				// After a restore, the current filter text is used once, and later rebuilds clear
				// it again.
				m_includeFilter = false;
			}

			FilterData(filter, itemToScrollTo);
		}

		private void FilterData(String filter, TaskSurveyRoomEditListView itemToScrollTo)
		{
			// Keeps the selection across the rebuild by holding the row object and finding it
			// again: if the selected row was at 4 and the filter leaves it at 1, the index becomes
			// 1; if it is filtered out, it becomes -1.
			TaskSurveyRoomEditListView selectedItem = (m_selectedIndex != -1) ? m_taskSurveyRoomListView[m_selectedIndex] : null;
			m_taskSurveyRoomListView = new TaskSurveyRoomEditListViewList(m_currentMode, m_entireList);

			m_taskSurveyRoomListView.FilterList(filter);
			m_selectedIndex = (selectedItem != null) ? m_taskSurveyRoomListView.IndexOf(selectedItem) : -1;
			// A new adapter is set on every rebuild, so positions from earlier adapters no longer
			// apply.
			ListAdapter = new TaskSurveyRoomEditListAdapter(this, m_taskSurveyRoomListView);

			if (itemToScrollTo != null)
			{
				ScrollToItem(itemToScrollTo);
			}
		}

		private void ScrollToItem(TaskSurveyRoomEditListView itemToScrollTo)
		{
			if ((ListAdapter != null)
				&& (ListAdapter is TaskSurveyRoomEditListAdapter))
			{
				// The position is looked up in the adapter's own Items, which match the list rows
				// on screen.
				Int32 position = ((TaskSurveyRoomEditListAdapter)ListAdapter).Items.IndexOf(itemToScrollTo);
				if (position != -1)
				{
					m_scrollPosition = position;
					// The scroll waits 100 ms through a Pause after the new adapter has been set.
					Pause pause = new Pause(100, new Pause.CallBack(DoSmoothScroll), this);
					pause.PauseOnAnotherThread();
				}
			}
		}

		private void DoSmoothScroll()
		{
			try
			{
				if (m_scrollPosition != -1)
				{
					ListView.SmoothScrollToPosition(m_scrollPosition);
					// After scrolling, the row at that position is selected so the quantity box
					// shows it; resetting to -1 makes a repeated callback do nothing.
					ItemSelected(m_scrollPosition);
					m_scrollPosition = -1;
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6406, "A problem occurred scrolling to a task survey room item.", ex);
			}
		}
		protected override void OnPause()
		{
			base.OnPause();
			// calling the save data method just to make sure that the data doesn't get lost. 
			TaskSurveyMenu.TaskSurveyMenu.SaveData(m_job, m_SurveyTaskList, m_linkedListViewName);
		}

		public override void OnBackPressed()
		{
			base.OnBackPressed();
			// Removes the survey list from ObjectStorer before returning a Canceled result.
			Dispose();
			Intent data = new Intent();
			SetResult(Result.Canceled, data);
			Finish();
		}

		private void Dispose()
		{
			// An empty GUID means nothing was stored under this screen's key.
			if (m_surveyDataGuid != "")
			{
				ObjectStorer.RemoveData(m_surveyDataGuid);
			}
		}

		public override bool OnMenuItemSelected(int featureId, IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.done:
					{
						Complete();
						break;
					}

				case Resource.Id.addNewItem:
					{
						AddNewItem();
						break;
					}

				// Ids 1, 2 and 3 are not resource ids; 1 and 3 match the items that
				// OnCreateContextMenu adds.
				case 1:
					{
						AddNote();
						break;
					}

				case 2:
					{
						DeleteSelectedItem();
						break;
					}

				case 3:
					{
						CloneSelectedItem();
						break;
					}

				case Resource.Id.showmode_all:
					{
						// Changing the mode rebuilds the list with the filter cleared; the
						// selection survives only if the row is still shown.
						m_currentMode = TaskSurveyShowMode.All;
						PopulateData();
						break;
					}

				case Resource.Id.showmode_onlyUnassigned:
					{
						m_currentMode = TaskSurveyShowMode.OnlyUnassigned;
						PopulateData();
						break;
					}

				case Resource.Id.showmode_onlyAssigned:
					{
						m_currentMode = TaskSurveyShowMode.OnlyAssigned;
						PopulateData();
						break;
					}

				case Resource.Id.addComment:
					{
						AddComment();
						break;
					}
			}

			return base.OnMenuItemSelected(featureId, item);
		}

		public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
		{
			base.OnCreateContextMenu(menu, v, menuInfo);
			AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)menuInfo;
			// The pressed row is selected first, so the menu actions that follow work on
			// m_selectedIndex; note and clone are offered only for quantities above zero.
			ItemSelected(info.Position);
			if (m_taskSurveyRoomListView[m_selectedIndex].TaskItem.Quantity > 0)
			{
				menu.Add(0, 1, 0, "Add Note");
				menu.Add(0, 3, 0, "Clone");
			}
		}

		private void DeleteSelectedItem()
		{
			SurveyTaskItemList items = m_SurveyTaskList.TaskGroups[m_selectedGroupIndexInSurveyTaskList].TaskItems;
			// Deletion happens only in UserChoseToDeleteItem, which reads m_selectedIndex when the
			// dialog is answered.
			AndroidDialogBox.ShowDialogBox(this, "Delete Item?", "Do you wish to delete " + m_taskSurveyRoomListView[m_selectedIndex].TaskItem.TaskDesc, "Yes", "No", UserChoseToDeleteItem);
		}

		private void CloneSelectedItem()
		{
			TaskSurveyRoomEditListView selectedItem = m_taskSurveyRoomListView[m_selectedIndex];
			SurveyTaskItem originalItem = selectedItem.TaskItem;
			SurveyTaskItemList itemsOriginal = m_SurveyTaskList.TaskGroups[m_selectedGroupIndexInSurveyTaskList].TaskItems;
			// The clone's sequence is one above the group's highest: with sequences 1, 2 and 5 it
			// gets 6.
			Int32 sequenceForTheClonedItem = itemsOriginal.Max(s => s.Sequence) + 1;
			// The clone copies the code, description and unit, and starts with quantity 1, no
			// notes and no recharge.
			SurveyTaskItem itemToClone = new SurveyTaskItem(originalItem.Group)
			{
				Notes = "",
				Quantity = 1.0,
				Recharge = false,
				TaskCode = originalItem.TaskCode,
				TaskDesc = originalItem.TaskDesc,
				UOM = originalItem.UOM,
				Sequence = sequenceForTheClonedItem
			};

			itemsOriginal.Add(itemToClone);

			TaskSurveyRoomEditListView clone = new TaskSurveyRoomEditListView(this, itemToClone, m_rechargeEnabled, this, m_job.JobID);

			Int32 index = m_entireList.IndexOf(selectedItem);

			// Inserting just after the source row in the master list places the clone directly
			// below it in every mode that shows both rows.
			m_entireList.Insert(index + 1, clone);

			TaskSurveyMenu.TaskSurveyMenu.SaveData(m_job, m_SurveyTaskList, m_linkedListViewName);

			// Passing the clone makes the rebuild scroll to it and select it.
			PopulateData(clone);
		}

		private void UserChoseToDeleteItem(object sender, DialogClickEventArgs e)
		{
			SurveyTaskItem itemToDelete = m_taskSurveyRoomListView[m_selectedIndex].TaskItem;
			SurveyTaskItemList items = m_SurveyTaskList.TaskGroups[m_selectedGroupIndexInSurveyTaskList].TaskItems;
			// The item leaves both the group's TaskItems and the master list, which must stay in
			// step for saving and display.
			items.Remove(itemToDelete);
			m_entireList.Remove(m_taskSurveyRoomListView[m_selectedIndex]);
			PopulateData();
		}

		private void Complete()
		{
			String message = "Do you wish to complete surveying the tasks for the " + m_SurveyTaskList.TaskGroups[m_selectedGroupIndexInSurveyTaskList].GroupName;
			AndroidDialogBox.ShowDialogBox(this, "Complete?", message, "Yes", "No", UserChoseToComplete);
		}

		private void UserChoseToComplete(Object sender, DialogClickEventArgs e)
		{
			Intent data = new Intent();
			// The result is Canceled on completion too; completion is recorded only as the group's
			// GroupStatus.
			SetResult(Result.Canceled, data);
			m_SurveyTaskList.TaskGroups[m_selectedGroupIndexInSurveyTaskList].GroupStatus = EGroupStatus.Complete;
			Dispose();
			Finish();
		}

		private void AddNote()
		{
			SurveyTaskItem currentItem = m_taskSurveyRoomListView[m_selectedIndex].TaskItem;
			Intent intent = new Intent();
			Bundle bundle = new Bundle();
			bundle.PutString("notes", currentItem.Notes);
			bundle.PutString("description", currentItem.TaskDesc);
			bundle.PutString("qty", currentItem.Quantity.ToString());

			// The group is placed in ObjectStorer for TaskNoteActivity, and the GUID is kept so
			// OnActivityResult removes it when the child returns.
			m_surveyTaskGuid = ObjectStorer.AddData(m_surveyTaskGroup);
			bundle.PutString("surveyTaskGuid", m_surveyTaskGuid);

			intent.PutExtras(bundle);
			intent.SetClass(this, typeof(TaskNoteActivity));
			// Request codes: 100 adds a task from TaskLookup, 200 edits the selected item's note,
			// and 300 adds a comment item.
			StartActivityForResult(intent, 200);
		}

		private void AddComment()
		{
			Intent intent = new Intent();
			Bundle bundle = new Bundle();
			bundle.PutString("notes", "");
			bundle.PutString("description", "");
			bundle.PutString("qty", "1");

			m_surveyTaskGuid = ObjectStorer.AddData(m_surveyTaskGroup);
			bundle.PutString("surveyTaskGuid", m_surveyTaskGuid);

			intent.PutExtras(bundle);
			intent.SetClass(this, typeof(TaskNoteActivity));
			StartActivityForResult(intent, 300);
		}

		private void AddNewItem()
		{
			Intent intent = new Intent();
			Bundle bundle = new Bundle();

			bundle.PutString("taskmode", "new");
			bundle.PutBoolean("ischangemode", false);
			bundle.PutString("contract", m_job.Contract);
			bundle.PutBoolean("hidedoneqty", true);
			bundle.PutBoolean("issurveycontroltask", true);
			bundle.PutBoolean("rechargeavailable", m_rechargeEnabled);

			intent.PutExtras(bundle);
			intent.SetClass(this, typeof(TaskLookup));
			StartActivityForResult(intent, 100);
		}

		protected override void OnActivityResult(Int32 requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// The temporary group entry is removed before the result code is checked, so a
			// cancelled note or comment also releases it.
			if (m_surveyTaskGuid != "")
			{
				ObjectStorer.RemoveData(m_surveyTaskGuid);
				m_surveyTaskGuid = "";
			}

			if (resultCode == Result.Ok)
			{
				if (requestCode == 100)
				{
					String tclistitemguid = data.GetStringExtra("guid");
					TemplateControlTaskListItem item = ObjectStorer.GetData<TemplateControlTaskListItem>(tclistitemguid);
					// The looked-up item is removed from ObjectStorer at once, whether or not it
					// could be read.
					ObjectStorer.RemoveData(tclistitemguid);
					if (item == null)
					{
						Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
						Log.WriteLog("There was a problem with the [" + this.ComponentName + "] data in the method [" + System.Reflection.MethodBase.GetCurrentMethod().Name + "]", ELogType.error);
						return;
					}

					SurveyTaskItem surveyItem = new SurveyTaskItem(m_surveyTaskGroup);
					surveyItem.Group = m_SurveyTaskList.TaskGroups[m_selectedGroupIndexInSurveyTaskList];
					surveyItem.Notes = item.Notes;
					surveyItem.Quantity = (double)item.RequiredQty;
					surveyItem.TaskCode = item.Code;
					surveyItem.TaskDesc = item.Description;
					surveyItem.UOM = item.UOM;
					// The new sequence is one above the highest; DefaultIfEmpty gives 1 for an
					// empty group instead of throwing.
					surveyItem.Sequence = m_surveyTaskGroup.TaskItems.Select(s => s.Sequence).DefaultIfEmpty(0).Max() + 1;
					surveyItem.Recharge = item.Recharged;

					m_SurveyTaskList.TaskGroups[m_selectedGroupIndexInSurveyTaskList].TaskItems.Add(surveyItem);
					TaskSurveyRoomEditListView roomItem = new TaskSurveyRoomEditListView(this, surveyItem, m_rechargeEnabled, this, m_job.JobID);
					m_entireList.Add(roomItem);

					// The new row is scrolled to and selected after the rebuild.
					PopulateData(roomItem);
				} 
				else if (requestCode == 200)
				{
					String note = data.GetStringExtra("note");
					// m_selectedIndex still points at the row chosen when the note screen opened,
					// because returning from it does not rebuild the list before this runs.
					m_taskSurveyRoomListView[m_selectedIndex].TaskItem.Notes = note;
					m_taskSurveyRoomListView[m_selectedIndex].UpdateNote();
					PopulateData();
				}
				else if (requestCode == 300)
				{
					SurveyTaskItem utilityItem = new SurveyTaskItem(m_surveyTaskGroup);
					utilityItem.Group = m_SurveyTaskList.TaskGroups[m_selectedGroupIndexInSurveyTaskList];
					utilityItem.Notes = data.GetStringExtra("note");
					utilityItem.Quantity = 1;
					// A comment item takes its task code from the "SurveyTaskItemCode" setting and
					// uses the note text as both description and notes.
					utilityItem.TaskCode = Settings.GetSettings("OnActivityResult").GetSettingValue("SurveyTaskItemCode");
					utilityItem.TaskDesc = data.GetStringExtra("note");
					utilityItem.Notes = data.GetStringExtra("note");
					utilityItem.Sequence = m_surveyTaskGroup.TaskItems.Select(s => s.Sequence).DefaultIfEmpty(0).Max() + 1;

					m_SurveyTaskList.TaskGroups[m_selectedGroupIndexInSurveyTaskList].TaskItems.Add(utilityItem);
					TaskSurveyRoomEditListView commentItem = new TaskSurveyRoomEditListView(this, utilityItem, m_rechargeEnabled, this, m_job.JobID);
					m_entireList.Add(commentItem);
					PopulateData();
				}
			}
		}

		/// <summary>
		/// Row click callback from IRespondToChildClick: clicking only selects the row and loads
		/// its quantity.
		/// </summary>
		public void RespondToClick(TaskSurveyRoomEditListView item)
		{
			ItemSelected(item);
		}

		/// <summary>
		/// A long click shows the row's context menu, and OnCreateContextMenu then selects the row
		/// and adds the menu items.
		/// </summary>
		public void RespondToLongClick(TaskSurveyRoomEditListView item)
		{
			item.ShowContextMenu();
		}
	}
}
