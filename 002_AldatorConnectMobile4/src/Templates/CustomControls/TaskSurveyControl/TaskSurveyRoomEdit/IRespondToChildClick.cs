/*
 * Click and long-click callbacks for TaskSurveyRoomEditListView items, each passing the clicked
 * item itself.
 */
using Android.Content;
using Android.Graphics;

using Android.Widget;
using Android.Views;

using Aldator.Connect.JobLibrary;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl.TaskSurveyRoomEdit;

using Android.App;
using Android.Support.V4.Content;

namespace Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl.TaskSurveyRoomEdit
{
    public interface IRespondToChildClick
    {
        /// <summary>
        /// The handler gets the item object rather than a position, so it needs no lookup by index.
        /// </summary>
        void RespondToClick(TaskSurveyRoomEditListView item);
        void RespondToLongClick(TaskSurveyRoomEditListView item);
    }
}
