/*
 * Keeps a page's template controls in a List and checks whether the only visible control left
 * shows a single Button.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Views;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplateControlList : List<TemplateControl>
    {
        /// <summary>
        /// Drops controlToIgnore by reference when given, then keeps controls whose Visible is
        /// true. The result is true only if exactly one control remains and it holds exactly one
        /// view, which is an Android Button.
        /// </summary>
        public bool IsOnlyAButtonPresent(TemplateControl controlToIgnore)
        {
            List<TemplateControl> list;
            if (controlToIgnore != null)
            {
                list = this.Where(c => c != controlToIgnore).ToList();
            }
            else list = this;

            list = list.Where(f => f.Visible == true).ToList();
            if (list.Count == 1 && list[0].Controls.Count == 1)
            {
                return list[0].Controls[0] is Android.Widget.Button;
            }
            return false;
        }
    }
}
