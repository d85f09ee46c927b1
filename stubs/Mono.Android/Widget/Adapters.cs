// Stand-in for Android: the adapters of Android.Widget. An adapter hands its list view the rows
// the list view asks for; NotifyDataSetChanged makes the views showing it ask again.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter : IJavaObject
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
        bool IsEnabled(int position);
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    /// <summary>The views showing an adapter, told when its data changes.</summary>
    internal interface IDataSetObserver
    {
        void OnChanged();
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        /// <summary>
        /// Views are held weakly here, and dead ones are dropped on the next notification.
        /// Android's DataSetObservable keeps strong references until they are unregistered, and it
        /// calls observers from the last registered to the first, whereas this loop goes from first
        /// to last.
        /// </summary>
        private readonly List<WeakReference> m_observers = new List<WeakReference>();

        protected BaseAdapter()
        {
        }

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return GetView(position, convertView, parent);
        }

        public virtual bool IsEnabled(int position)
        {
            return true;
        }

        public void NotifyDataSetChanged()
        {
            foreach (WeakReference reference in m_observers.ToArray())
            {
                var observer = reference.Target as IDataSetObserver;
                if (observer == null)
                {
                    m_observers.Remove(reference);
                }
                else
                {
                    observer.OnChanged();
                }
            }
        }

        internal void RegisterObserver(IDataSetObserver observer)
        {
            m_observers.Add(new WeakReference(observer));
        }

        internal void UnregisterObserver(IDataSetObserver observer)
        {
            m_observers.RemoveAll(r => r.Target == observer);
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position)
        {
            return JavaHolder.Wrap(this[position]);
        }
    }

    /// <summary>A .NET value handed to Java code, as Xamarin wraps it.</summary>
    internal sealed class JavaHolder : Java.Lang.Object
    {
        internal readonly object Instance;

        private JavaHolder(object instance)
        {
            Instance = instance;
        }

        internal static Java.Lang.Object Wrap(object value)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Java.Lang.Object)
            {
                return (Java.Lang.Object)value;
            }
            if (value is string)
            {
                return new Java.Lang.String((string)value);
            }
            return new JavaHolder(value);
        }

        public override string ToString()
        {
            return Instance.ToString();
        }
    }

    /// <summary>Rows of objects shown as text in a layout whose root (or @android:id/text1) is a TextView.</summary>
    public class ArrayAdapter : BaseAdapter
    {
        private readonly Context m_context;
        private readonly int m_resource;
        private int m_dropDownResource;
        private readonly IList m_objects;

        public ArrayAdapter(Context context, int textViewResourceId, IList objects)
        {
            m_context = context;
            m_resource = textViewResourceId;
            m_dropDownResource = textViewResourceId;
            m_objects = objects;
        }

        public Context Context
        {
            get { return m_context; }
        }

        public override int Count
        {
            get { return m_objects.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return JavaHolder.Wrap(m_objects[position]);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public void SetDropDownViewResource(int resource)
        {
            m_dropDownResource = resource;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return CreateView(position, convertView, parent, m_resource);
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return CreateView(position, convertView, parent, m_dropDownResource);
        }

        private View CreateView(int position, View convertView, ViewGroup parent, int resource)
        {
            View view = convertView ?? LayoutInflater.From(m_context).Inflate(resource, parent, false);
            // A root that is not a TextView falls back to its child with the id text1 here.
            // Android's ArrayAdapter, made with only a resource id, needs the root itself to be a
            // TextView.
            var text = view as TextView ?? view.FindViewById(Android.Host.ResourceTable.Find("AndroidId", "text1")) as TextView;
            if (text == null)
            {
                throw new Java.Lang.IllegalStateException("ArrayAdapter requires the resource ID to be a TextView");
            }
            object item = m_objects[position];
            // A null item shows the text null here. Android's ArrayAdapter calls toString on the
            // item and so fails.
            text.Text = item == null ? "null" : item.ToString();
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, (IList)objects)
        {
        }
    }

    public interface IExpandableListAdapter : IJavaObject
    {
        int GroupCount { get; }

        int GetChildrenCount(int groupPosition);

        Java.Lang.Object GetGroup(int groupPosition);

        Java.Lang.Object GetChild(int groupPosition, int childPosition);

        long GetGroupId(int groupPosition);

        long GetChildId(int groupPosition, int childPosition);

        bool HasStableIds { get; }

        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);

        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);

        bool IsChildSelectable(int groupPosition, int childPosition);
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        private readonly List<WeakReference> m_observers = new List<WeakReference>();

        public abstract int GroupCount { get; }

        public abstract int GetChildrenCount(int groupPosition);

        public abstract Java.Lang.Object GetGroup(int groupPosition);

        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);

        public abstract long GetGroupId(int groupPosition);

        public abstract long GetChildId(int groupPosition, int childPosition);

        public abstract bool HasStableIds { get; }

        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);

        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);

        public abstract bool IsChildSelectable(int groupPosition, int childPosition);

        public void NotifyDataSetChanged()
        {
            foreach (WeakReference reference in m_observers.ToArray())
            {
                var observer = reference.Target as IDataSetObserver;
                if (observer != null)
                {
                    observer.OnChanged();
                }
            }
        }

        internal void RegisterObserver(IDataSetObserver observer)
        {
            m_observers.Add(new WeakReference(observer));
        }
    }
}
