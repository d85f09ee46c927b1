// Stand-in for Android: Android.App.Dialog and AlertDialog. A shown dialog sits on top of the
// screen (Android.Host.Windows) until it is dismissed; the device presses its buttons.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.Views;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private readonly Context m_context;
        internal string TitleText;
        internal bool IsCancelable = true;
        internal View ContentView;

        public Dialog(Context context)
        {
            m_context = context;
        }

        public Context Context
        {
            get { return m_context; }
        }

        public void SetTitle(string title)
        {
            TitleText = title;
        }

        public virtual void Show()
        {
            Windows.Show(this);
        }

        public virtual void Hide()
        {
            // This does the same as Dismiss in this stub. On Android, Hide only hides the window
            // and the dialog is not dismissed.
            Windows.Remove(this);
        }

        public virtual void Dismiss()
        {
            Windows.Remove(this);
        }

        public virtual void Cancel()
        {
            Dismiss();
        }

        public virtual void OnBackPressed()
        {
            if (IsCancelable)
            {
                Cancel();
            }
        }

        /// <summary>Lines the screen shows for this dialog (besides its title and content view).</summary>
        internal virtual IEnumerable<string> Describe()
        {
            yield break;
        }

        /// <summary>The device's answer: a button's name or text; an error text when it does not fit.</summary>
        internal virtual string Answer(string answer)
        {
            return "this dialog has no buttons";
        }
    }

    public class AlertDialog : Dialog
    {
        private string m_message;
        private readonly List<Tuple<int, string, EventHandler<DialogClickEventArgs>>> m_buttons = new List<Tuple<int, string, EventHandler<DialogClickEventArgs>>>();

        internal const int ButtonPositive = -1;
        internal const int ButtonNegative = -2;
        internal const int ButtonNeutral = -3;

        protected AlertDialog(Context context) : base(context)
        {
        }

        public void SetMessage(string message)
        {
            m_message = message;
        }

        internal void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            m_buttons.RemoveAll(b => b.Item1 == which);
            m_buttons.Add(Tuple.Create(which, text, handler));
        }

        internal override IEnumerable<string> Describe()
        {
            if (m_message != null)
            {
                yield return m_message;
            }
            foreach (var button in m_buttons)
            {
                yield return "button " + Name(button.Item1) + ": " + button.Item2;
            }
        }

        private static string Name(int which)
        {
            return which == ButtonPositive ? "positive" : which == ButtonNegative ? "negative" : "neutral";
        }

        internal override string Answer(string answer)
        {
            foreach (var button in m_buttons)
            {
                if (string.Equals(answer, Name(button.Item1), StringComparison.OrdinalIgnoreCase)
                    || string.Equals(answer, button.Item2, StringComparison.OrdinalIgnoreCase))
                {
                    // The dialog is dismissed before the handler runs, while Android calls the
                    // click listener first and then dismisses.
                    Dismiss();
                    if (button.Item3 != null)
                    {
                        button.Item3(this, new DialogClickEventArgs(button.Item1));
                    }
                    return null;
                }
            }
            return "no button " + answer;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog m_dialog;

            public Builder(Context context)
            {
                m_dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                m_dialog.SetTitle(title);
                return this;
            }

            public Builder SetMessage(string message)
            {
                m_dialog.SetMessage(message);
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                m_dialog.SetButton(ButtonPositive, text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                m_dialog.SetButton(ButtonNegative, text, handler);
                return this;
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                m_dialog.SetButton(ButtonNeutral, text, handler);
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                m_dialog.IsCancelable = cancelable;
                return this;
            }

            public AlertDialog Create()
            {
                // This returns the one dialog the builder edits, so a second Create gives the same
                // object. Android's Create builds a new dialog on each call.
                return m_dialog;
            }

            public AlertDialog Show()
            {
                m_dialog.Show();
                return m_dialog;
            }
        }
    }
}

namespace Android.Content
{
    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Cancel();

        void Dismiss();
    }

    public class DialogClickEventArgs : System.EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        /// <summary>
        /// Which is internal here, so app code cannot read which button was pressed. In
        /// Xamarin.Android it is public.
        /// </summary>
        internal int Which { get; private set; }
    }
}
