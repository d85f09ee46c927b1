/*
 * Filter for the task survey list: all items, only assigned items, or only unassigned items.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;



namespace Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl.TaskSurveyRoomEdit
{
    public enum TaskSurveyShowMode
    {
        All,
        OnlyAssigned,
        OnlyUnassigned
    }
}
