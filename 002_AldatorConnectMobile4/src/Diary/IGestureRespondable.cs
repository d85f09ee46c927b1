using Android.Graphics;
using Android.Views;

namespace Aldator.ConnectMobile4.Diary
{
    public delegate void CallBack();

    //***************************************************************
    /** How to use:
     *  - instantiate a class that implements IGestureRespondable
     *  - create a GestureListener object, passing it the previous created class, and an integer 'ID' for the child control the listener is listening in on.
     *  - in the parent activity, register the child using RegisterChild and pass it the GestureListener that represents that child.
     *  - add an onTouchEvent method to the parent activity, that calls the GestureListener's onTouchEvent, eg:
     *  
     *          //allow user to create drawings:
     *          this.GestureHandler.onTouchEvent(e);
     *          return base.OnTouchEvent(e);
     *
     **/
    public interface IGestureRespondable
    {
        /// <summary>
        /// Directional callbacks carry no view or position, so the implementer must already know
        /// which child it serves.
        /// </summary>
        void RespondLeft();
        void RespondRight();
        /// <summary>
        /// Click handlers receive the touched view plus the x and y of the touch.
        /// </summary>
        void RespondToClick(View v, float x, float y);
        void RespondToLongClick(View v, float x, float y);
    }
}
