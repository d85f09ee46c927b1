using Android.Content;
using Android.Views;

namespace Aldator.ConnectMobile4.Support
{
    /// <summary>
    /// NotSet is 0, so an unclassified click can be told apart from Single.
    /// </summary>
    public enum ListViewClickType { NotSet, Single, Double };

    /** How to use:
     * 
     *      - implement the interface on a given activity
     *      - the activity passes itself as a handler to the ListViewClickListener object in its onCreate.
     * 
     * **/
    public interface IListViewClickProcessor
    {
        void RespondToSingleClick(View v);
        void RespondToDoubleClick(View v);
    }
}
