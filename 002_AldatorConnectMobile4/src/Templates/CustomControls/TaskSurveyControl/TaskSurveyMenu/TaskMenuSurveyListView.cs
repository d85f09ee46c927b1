/*
 * Builds the menu row for one survey task group and a list of such rows. The constructor inflates
 * a layout into the LinearLayout itself. It fills in the group name and a task-count line, picks
 * an icon from the group's status, and appends a separator under the top section. Highlight and
 * de-highlight recolour only that top section. The list class creates one row per task group of a
 * SurveyTaskList, in the order the groups are enumerated.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

using Aldator.Common;
using Aldator.Connect.JobLibrary.TemplateProcessing.CustomControlDataStructures.TaskSurveyControl;




namespace Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl.TaskSurveyMenu {
	//========================================================================================
	public class TaskMenuSurveyListView: LinearLayout {
		//------------------------------------------------------------------------------------
		private SurveyTaskGroup	m_taskGroup;
		LinearLayout m_innerLLayout;
		/// <summary>
		/// Top section of the inflated layout, set in the constructor and later recoloured by
		/// HighlightItem and DeHighlightItem.
		/// </summary>
		LinearLayout m_topLayout;

		//------------------------------------------------------------------------------------
		public	SurveyTaskGroup	TaskGroup {
			get { return m_taskGroup; } 
			}	// TaskGroup

		//------------------------------------------------------------------------------------
		public TaskMenuSurveyListView (Context context, SurveyTaskGroup taskGroup): base (context) {
			m_taskGroup	= taskGroup;

			// With attachToRoot set to true the layout's children are added to this view, so the
			// lookups below search them. The context must be a ListActivity, because the cast
			// throws for any other context type.
			View	view		= ((ListActivity) context).LayoutInflater.Inflate(Resource.Layout.TaskMenu_Survey, this, true);

			var	txtTaskTitle	= view.FindViewById <TextView>(Resource.Id.txt_taskTitle);
			var	txtTaskCount	= view.FindViewById <TextView>(Resource.Id.txt_taskCount);
			var img_taskIcon	= view.FindViewById <ImageView>(Resource.Id.img_taskIcon);
			m_innerLLayout	= view.FindViewById <LinearLayout>(Resource.Id.taskMenu_survey_innerLLayout);
		
			txtTaskTitle.SetText (m_taskGroup.GroupName, TextView.BufferType.Normal);

			// Picks the wording from the count: 0 gives "No tasks added", 1 gives "1 task added",
			// and 3 gives "3 tasks added".
			int	count			= taskGroup.GetNoOfTasksAdded();
			string	taskCountStr;
			if (count == 0)
				taskCountStr	= "No tasks added";
			else if (count == 1)
				taskCountStr	= "1 task added";
			else
				taskCountStr	= count.ToString() + " tasks added";
			txtTaskCount.SetText(taskCountStr, TextView.BufferType.Normal);

			// Only the HasErrors status shows the red exclamation icon; every other status shows
			// the right arrow.
			if (taskGroup.GroupStatus == EGroupStatus.HasErrors)
				img_taskIcon.SetImageDrawable(ContextCompat.GetDrawable (context, Resource.Drawable.exclamationiconred));
			else
				img_taskIcon.SetImageDrawable(ContextCompat.GetDrawable (context, Resource.Drawable.ic_keyboard_arrow_right_black_18dp));

			//move actionbar line down
			m_topLayout = view.FindViewById <LinearLayout>(Resource.Id.taskMenu_topLayout);
			// The separator is added as the last child of the top section, so it sits below that
			// section's existing content.
			m_topLayout.AddView (Aldator.Common.VIEWFuncs.GetSeperator (context, Color.Black));

		}	// Constructor

        //------------------------------------------------------------------------------------
        public void HighlightItem () {
			// Yellow marks the selected row; DeHighlightItem restores white, and the rest of the
			// row keeps its own background.
			m_topLayout.SetBackgroundColor (Color.Yellow);
			}	//	HighlightItem


		//------------------------------------------------------------------------------------
		public void DeHighlightItem () {
			m_topLayout.SetBackgroundColor (Color.White);
			}	//	DeHighlightItem
		

       //------------------------------------------------------------------------------------
        private	TextView	GetTextView (string text, Context context, int textSize) {
			// Text size is in scaled pixels, while the padding values passed to SetPadding are raw
			// pixels.
			var tView	= new TextView (context) {Text	= text};
			tView.SetTextColor(Color.Black);
			tView.SetTextSize (Android.Util.ComplexUnitType.Sp, textSize);
			tView.SetPadding (5,10,5,10);

			return tView;
			}	// GetTextView

        }   // class TaskMenuSurveyListView
    } // namespace


//========================================================================================
//========================================================================================
//========================================================================================
namespace Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl.TaskSurveyMenu {
	using EGroupStatus	= Connect.JobLibrary.TemplateProcessing.CustomControlDataStructures.TaskSurveyControl.EGroupStatus;


	//========================================================================================
	public class TaskMenuSurveyListViewList: List<TaskMenuSurveyListView> {
		//------------------------------------------------------------------------------------

		public TaskMenuSurveyListViewList () : base() {

			}	//	Constructor


		// ---------------------------------------------------------------------------------
		public TaskMenuSurveyListViewList (Context context, SurveyTaskList locations) : this() {

			// A null task list gives an empty list rather than an exception.
			if (locations != null) {
				foreach (var location in locations.TaskGroups) {
					Add (new TaskMenuSurveyListView(context, location));
					}	// foreach (...)
				}	// locations != null
			}	//	Constructor
		}	//	class TaskMenuSurveyListViewList : List<TaskMenuSurveyListView>
	}	//	namespace Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl.TaskSurveyMenu
