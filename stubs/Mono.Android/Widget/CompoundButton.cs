// Stand-in for Android: Android.Widget.CompoundButton (CheckBox, RadioButton) and RadioGroup. A tap
// toggles a check box; a radio button is only checked by a tap, and its group unchecks the others.
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public abstract class CompoundButton : Button
    {
        private bool m_checked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual bool Checked
        {
            get { return m_checked; }
            set
            {
                if (m_checked == value)
                {
                    return;
                }
                m_checked = value;
                EventHandler<CheckedChangeEventArgs> handler = CheckedChange;
                if (handler != null)
                {
                    handler(this, new CheckedChangeEventArgs(value));
                }
                var group = ParentGroup as RadioGroup;
                if (value && group != null)
                {
                    group.Checked(this);
                }
            }
        }

        public virtual void Toggle()
        {
            Checked = !Checked;
        }

        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            return true;
        }

        /// <summary>
        /// Both overloads ignore their argument here, so nothing changes. Android's CompoundButton
        /// replaces the check or radio graphic with the given drawable.
        /// </summary>
        public void SetButtonDrawable(Drawable d)
        {
        }

        public void SetButtonDrawable(int resId)
        {
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; private set; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override void Toggle()
        {
            if (!Checked)
            {
                base.Toggle();
            }
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
        }

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal void Checked(CompoundButton button)
        {
            foreach (View child in Children)
            {
                var other = child as RadioButton;
                if (other != null && other != button)
                {
                    other.Checked = false;
                }
            }
        }
    }
}
