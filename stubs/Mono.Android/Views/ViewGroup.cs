// Stand-in for Android: Android.Views.ViewGroup, a view holding child views, and its layout
// parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> m_children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int ChildCount
        {
            get { return m_children.Count; }
        }

        internal IEnumerable<View> Children
        {
            get { return m_children.ToList(); }
        }

        public View GetChildAt(int index)
        {
            return index >= 0 && index < m_children.Count ? m_children[index] : null;
        }

        public int IndexOfChild(View child)
        {
            return m_children.IndexOf(child);
        }

        /// <summary>A child (or a view inside it) asks for its context menu: the group's own, else its parents'.</summary>
        internal virtual bool ShowContextMenuForChild(View child)
        {
            return ShowContextMenu();
        }

        public virtual void AddView(View child)
        {
            AddView(child, -1, child.LayoutParameters ?? GenerateDefaultLayoutParams());
        }

        public virtual void AddView(View child, int index)
        {
            AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            AddView(child, -1, @params);
        }

        public virtual void AddView(View child, int width, int height)
        {
            // Android builds these params with GenerateDefaultLayoutParams and then sets width and
            // height, so a subclass gets its own params type; this stub always makes a plain
            // ViewGroup.LayoutParams.
            AddView(child, -1, new LayoutParams(width, height));
        }

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.ParentGroup != null)
            {
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            // Android first checks the params with checkLayoutParams and converts failing ones
            // through generateLayoutParams; this stub stores them as given.
            child.LayoutParameters = @params;
            child.ParentGroup = this;
            // Android throws IndexOutOfBoundsException for an index above the child count; this
            // stub appends instead.
            if (index < 0 || index > m_children.Count)
            {
                m_children.Add(child);
            }
            else
            {
                m_children.Insert(index, child);
            }
        }

        public virtual void RemoveView(View view)
        {
            if (m_children.Remove(view))
            {
                view.ParentGroup = null;
            }
        }

        public virtual void RemoveViewAt(int index)
        {
            RemoveView(m_children[index]);
        }

        public virtual void RemoveAllViews()
        {
            foreach (View child in m_children)
            {
                child.ParentGroup = null;
            }
            m_children.Clear();
        }

        /// <summary>Whether this group takes a touch meant for a child; the phone asks each parent first.</summary>
        public virtual bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        protected virtual LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        public override View FindViewById(int id)
        {
            if (id == Id)
            {
                return this;
            }
            foreach (View child in m_children)
            {
                View found = child.FindViewById(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // A plain layout: children sit at the padding corner, one above the other (FrameLayout).
        internal virtual int ChildTop(View child)
        {
            return PaddingTop + Margin(child, false);
        }

        internal virtual int ChildLeft(View child)
        {
            return PaddingLeft + Margin(child, true);
        }

        internal static int Margin(View child, bool left)
        {
            var margins = child.LayoutParameters as MarginLayoutParams;
            return margins == null ? 0 : left ? margins.LeftMargin : margins.TopMargin;
        }

        internal static int Margins(View child, bool width)
        {
            var margins = child.LayoutParameters as MarginLayoutParams;
            return margins == null ? 0 : width ? margins.LeftMargin + margins.RightMargin : margins.TopMargin + margins.BottomMargin;
        }

        internal override int ContentWidth()
        {
            return m_children.Select(c => c.MeasureForParent(true) + Margins(c, true)).DefaultIfEmpty(0).Max();
        }

        internal override int ContentHeight()
        {
            return m_children.Select(c => c.MeasureForParent(false) + Margins(c, false)).DefaultIfEmpty(0).Max();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            /// <summary>
            /// Android has a separate MarginLayoutParams(MarginLayoutParams) constructor that
            /// copies the margins; this stub has only this one, so margins of a MarginLayoutParams
            /// source are left at zero.
            /// </summary>
            public MarginLayoutParams(LayoutParams source) : base(source)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }
}
