// Stand-in for Android: Android.Views.LayoutInflater. It builds views from the app's layout files
// (Resources/layout/<name>.xml beside the app): the tag names the view class (an Android widget by
// its simple name, the app's own views by full class name); android:id ("@+id/x" is the app's
// Resource.Id.x, "@android:id/x" Android's), android:text and android:visibility are applied.
using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using Android.Content;
using Android.Host;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// The file's layout_width and layout_height are never read. The inflated view gets
    /// match_parent width, plus match_parent height when a root is given and wrap_content height
    /// when none is. Android takes both sizes from the layout attributes.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        internal const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

        private readonly Context m_context;

        internal LayoutInflater(Context context)
        {
            m_context = context;
        }

        public Context Context
        {
            get { return m_context; }
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            string file = ResourceTable.FileOf(resource, "layout");
            if (file == null)
            {
                throw new InflateException("no layout file for resource " + (ResourceTable.NameOf(resource) ?? "0x" + resource.ToString("x")));
            }
            var doc = new XmlDocument();
            doc.Load(file);
            View view = Create(doc.DocumentElement);
            var @params = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                root != null ? ViewGroup.LayoutParams.MatchParent : ViewGroup.LayoutParams.WrapContent);
            if (root != null && attachToRoot)
            {
                root.AddView(view, @params);
                return root;
            }
            // Without a root, Android leaves the view's layout parameters unset; here they are
            // always set.
            view.LayoutParameters = @params;
            return view;
        }

        private View Create(XmlElement element)
        {
            Type type = ViewType(element.Name);
            var attrs = new XmlAttributeSet(element);
            ConstructorInfo withAttrs = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            View view;
            try
            {
                view = withAttrs != null
                    ? (View)withAttrs.Invoke(new object[] { m_context, attrs })
                    : (View)Activator.CreateInstance(type, m_context);
            }
            catch (TargetInvocationException e)
            {
                throw new InflateException("Error inflating class " + element.Name + ": " + e.InnerException.Message, e.InnerException);
            }
            string id = element.GetAttribute("id", AndroidNamespace);
            if (id != "")
            {
                view.Id = ResourceTable.ParseIdReference(id);
            }
            string text = element.GetAttribute("text", AndroidNamespace);
            if (text != "" && view is TextView)
            {
                ((TextView)view).Text = text;
            }
            switch (element.GetAttribute("visibility", AndroidNamespace))
            {
                case "gone":
                    view.Visibility = ViewStates.Gone;
                    break;
                case "invisible":
                    view.Visibility = ViewStates.Invisible;
                    break;
            }
            var group = view as ViewGroup;
            foreach (XmlNode node in element.ChildNodes)
            {
                var child = node as XmlElement;
                if (child == null)
                {
                    continue;
                }
                if (group == null)
                {
                    throw new InflateException(element.Name + " cannot hold child views");
                }
                group.AddView(Create(child));
            }
            // Only a tab host hears that inflation has finished; Android calls OnFinishInflate on
            // every inflated view.
            if (view is TabHost)
            {
                ((TabHost)view).FinishInflate();
            }
            return view;
        }

        private static Type ViewType(string tag)
        {
            if (!tag.Contains("."))
            {
                foreach (string ns in new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." })
                {
                    Type type = typeof(View).Assembly.GetType(ns + tag);
                    if (type != null)
                    {
                        return type;
                    }
                }
                throw new InflateException("Binary XML: Error inflating class " + tag);
            }
            Type own = Phone.AppTypes().FirstOrDefault(t => t.FullName == tag)
                ?? Phone.AppTypes().FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && string.Equals(t.FullName, tag, StringComparison.OrdinalIgnoreCase));
            if (own == null)
            {
                throw new InflateException("Binary XML: Error inflating class " + tag);
            }
            return own;
        }

        private sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
        {
            private readonly XmlElement m_element;

            public XmlAttributeSet(XmlElement element)
            {
                m_element = element;
            }
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message)
        {
        }

        /// <summary>
        /// The inner exception is dropped here, unlike Android, which keeps it as the cause.
        /// </summary>
        public InflateException(string message, Exception inner) : base(message)
        {
        }
    }
}
