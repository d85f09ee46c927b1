// Stand-in for Android: Android.App.Application, the app's one process-wide object. The phone
// creates the app's class (the manifest's application name or the class marked [Application]).
using System;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        /// <summary>The application context is this object from its construction on, as on Android.</summary>
        public Application()
        {
            Android.Host.Phone.Attach(this);
        }

        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Android.Host.Phone.Attach(this);
        }

        /// <summary>The application context of the running app.</summary>
        public static Context Context
        {
            get { return Android.Host.Phone.Application; }
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnTerminate()
        {
        }

        internal void PerformCreate()
        {
            OnCreate();
        }
    }
}
