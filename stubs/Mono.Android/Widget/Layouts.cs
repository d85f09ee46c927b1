// Stand-in for Android: the layouts of Android.Widget (LinearLayout, FrameLayout, RelativeLayout,
// ScrollView, HorizontalScrollView, GridLayout) with their layout parameters. A linear layout
// places its children one after the other; the others place them at their corner.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Orientation Orientation { get; set; }

        internal GravityFlags Gravity { get; private set; }

        public void SetGravity(GravityFlags gravity)
        {
            Gravity = gravity;
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return Orientation == Orientation.Vertical
                ? new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                : new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        }

        internal override int ChildTop(View child)
        {
            if (Orientation == Orientation.Horizontal)
            {
                return base.ChildTop(child);
            }
            return PaddingTop + Children.TakeWhile(c => c != child).Sum(c => c.Height + Margins(c, false)) + Margin(child, false);
        }

        internal override int ChildLeft(View child)
        {
            if (Orientation == Orientation.Vertical)
            {
                return base.ChildLeft(child);
            }
            return PaddingLeft + Children.TakeWhile(c => c != child).Sum(c => c.Width + Margins(c, true)) + Margin(child, true);
        }

        internal override int ContentWidth()
        {
            return Orientation == Orientation.Horizontal
                ? Children.Sum(c => c.MeasureForParent(true) + Margins(c, true))
                : base.ContentWidth();
        }

        internal override int ContentHeight()
        {
            return Orientation == Orientation.Vertical
                ? Children.Sum(c => c.MeasureForParent(false) + Margins(c, false))
                : base.ContentHeight();
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            /// <summary>
            /// Weight is stored, but ChildTop, ChildLeft and the content sizes here never read it.
            /// Android's LinearLayout shares leftover space among children by weight.
            /// </summary>
            internal float Weight { get; set; }

            public GravityFlags Gravity { get; set; }
        }
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SmoothScrollTo(int x, int y)
        {
            // This jumps at once, where Android animates the scroll.
            ScrollTo(x, y);
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context)
        {
        }

        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Scrolls to the end in the direction given (right: the far end).</summary>
        public bool FullScroll(FocusSearchDirection direction)
        {
            // Android's fullScroll scrolls smoothly and moves focus; here the view only jumps to
            // the edge.
            ScrollTo(direction == FocusSearchDirection.Right ? Math.Max(0, ContentWidth() - Width) : 0, 0);
            return true;
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal GravityFlags Gravity { get; private set; }

        public void SetGravity(GravityFlags gravity)
        {
            Gravity = gravity;
        }

        /// <summary>A child placed Below a sibling starts under it; others at the top.</summary>
        internal override int ChildTop(View child)
        {
            View anchor = Anchor(child, LayoutRules.Below);
            return anchor == null ? base.ChildTop(child) : anchor.Top + anchor.Height + Margin(child, false);
        }

        /// <summary>A child placed RightOf a sibling starts after it; others at the left.</summary>
        internal override int ChildLeft(View child)
        {
            View anchor = Anchor(child, LayoutRules.RightOf);
            return anchor == null ? base.ChildLeft(child) : anchor.Left + anchor.Width + Margin(child, true);
        }

        /// <summary>
        /// Only Below and RightOf are looked up here. The other rules, such as AlignParentRight or
        /// CenterInParent, are stored but never move a child, unlike Android's RelativeLayout.
        /// </summary>
        private View Anchor(View child, LayoutRules rule)
        {
            var parameters = child.LayoutParameters as LayoutParams;
            int id;
            return parameters != null && parameters.Rules.TryGetValue(rule, out id) ? Children.FirstOrDefault(c => c.Id == id && c != child) : null;
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            internal readonly Dictionary<LayoutRules, int> Rules = new Dictionary<LayoutRules, int>();

            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public void AddRule(LayoutRules verb)
            {
                Rules[verb] = -1;
            }

            public void AddRule(LayoutRules verb, int subject)
            {
                Rules[verb] = subject;
            }
        }
    }

    public enum LayoutRules
    {
        RightOf = 1,
        Below = 3,
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15,
    }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context)
        {
        }

        public GridLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        // As on Android, the counts are UNDEFINED (Integer.MIN_VALUE) until set.
        public int ColumnCount { get; set; } = int.MinValue;

        public int RowCount { get; set; } = int.MinValue;

        public bool UseDefaultMargins { get; set; }

        public GridAlign AlignmentMode { get; set; }

        public bool RowOrderPreserved { get; set; }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams() : base(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
            }

            internal GravityFlags Gravity { get; private set; }

            public void SetGravity(GravityFlags gravity)
            {
                Gravity = gravity;
            }
        }
    }

    public enum GridAlign
    {
        Bounds = 0,
        Margins = 1,
    }
}
