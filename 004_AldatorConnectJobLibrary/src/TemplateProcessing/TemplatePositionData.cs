/*
 * Holds a control's position and size, each defaulting to zero. TemplatePage sorts controls by Top
 * and then Left, and TemplateTasks fills all four values from its top, left, width and height
 * elements.
 */
using System;
using Android.Graphics;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplatePositionData
    {
        private Int32 m_top = 0;

        public Int32 Top
        {
            get { return m_top; }
            set { m_top = value; }
        }

        private Int32 m_left = 0;

        public Int32 Left
        {
            get { return m_left; }
            set { m_left = value; }
        }

        private Int32 m_height = 0;

        public Int32 Height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        private Int32 m_width = 0;

        public Int32 Width
        {
            get { return m_width; }
            set { m_width = value; }
        }
    }
}
