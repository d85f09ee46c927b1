/*
 * Supplies Android colours for showing jobs: fixed defaults for diary notes and jobs, lazily
 * cached current-job and next-job colours read from settings, and per-template colours looked up
 * on every call. The cached values stay until ResetCache clears both flags, so it must be called
 * after those colour settings change. GetAndroidColourFromHex turns a stored hex string into a
 * colour, falling back to the caller's default.
 */
using Android.Graphics;
using Aldator.Connect.Common;
using Aldator.Common;
using System;

namespace Aldator.Connect.JobLibrary.JobData
{
    public static class JobColourManager
    {
        public static Android.Graphics.Color DiaryNoteBackgroundColour = Color.White;

        public static Android.Graphics.Color JobForegroundColour = Color.Black;

        public static Android.Graphics.Color JobBackgroundColour = Color.Yellow;

        /// <summary>
        /// A separate flag is needed because Color is a struct, so the cache field has no null to
        /// mark it as empty.
        /// </summary>
        static bool m_currentJobColourSet = false;

        private static Android.Graphics.Color m_currentJobColourCache;

        public static void ResetCache()
        {
            m_currentJobColourSet = false;
            m_nextJobColourSet = false;
        }

        public static Android.Graphics.Color CurrentJobColour
        {
            get
            {

                if (!m_currentJobColourSet)
                {
                    // The setting default #00FFFF parses to cyan, and Cyan is also the fallback
                    // when the stored text cannot be parsed.
                    m_currentJobColourCache = JobColourManager.GetAndroidColourFromHex(Settings.GetSettings("CurrentJobColour").GetSettingValue("CurrentJobColour", "#00FFFF"), Android.Graphics.Color.Cyan);
                    m_currentJobColourSet = true;
                }
                return m_currentJobColourCache;

            }


        }
        static bool m_nextJobColourSet = false;

        private static Android.Graphics.Color m_nextJobColourCache;

        public static Android.Graphics.Color NextJobColour
        {
            get
            {
                if (!m_nextJobColourSet)
                {
                    // The setting default #00FF00 parses to green, and Green is also the fallback
                    // for unparsable text.
                    m_nextJobColourCache = JobColourManager.GetAndroidColourFromHex(Settings.GetSettings("NextJobColour").GetSettingValue("NextJobColour", "#00FF00"), Android.Graphics.Color.Green);
                    m_nextJobColourSet = true;
                }
                return m_nextJobColourCache;
            }
        }


        public static Android.Graphics.Color GetAndroidColourFromHex(string hexString, Android.Graphics.Color aDefault)
        {
            Android.Graphics.Color res = aDefault;
            // Null or empty input returns aDefault without logging anything.
            if (hexString != null && hexString != "")
            {

                // A missing leading hash is added, so FF0000 becomes #FF0000 before parsing.
                if (hexString.Substring(0, 1) != "#")
                {
                    hexString = "#" + hexString;
                }
                try
                {
                    // ParseColor throws on text it cannot read; the catch logs the text and the
                    // exception and returns aDefault.
                    res = Android.Graphics.Color.ParseColor(hexString);
                }
                catch (Exception ex)
                {
                    Aldator.Common.Log.WriteLog("Could not parse hex colour [" + hexString + "]",ELogType.WARNING);
                    Aldator.Common.Log.WriteErrorLog(ex);
                    res = aDefault;
                }


            }
            return res;
        }


        public static Android.Graphics.Color GetBackgroundColourForTemplate(string templateName, Android.Graphics.Color aDefault)
        {
            Android.Graphics.Color res = aDefault;

            // The template is looked up on every call with no caching, and an unknown name returns
            // aDefault.
            Template template = TemplateList.GetTemplate(templateName);
            if (template != null)
            {
                res = template.BackColourAndroid;
            }

            return res;
        }

        public static Android.Graphics.Color GetForegroundColourForTemplate(string templateName, Android.Graphics.Color aDefault)
        {
            Android.Graphics.Color res = aDefault;

            Template template = TemplateList.GetTemplate(templateName);
            if (template != null)
            {
                res = template.ForeColourAndroid;
            }

            return res;
        }
    }


}
