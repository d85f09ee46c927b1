/*
 * Builds inline HTML style attributes for job sheet elements, taking sizes, fonts, borders,
 * alignments and colours from the wrapped ExtendedJobSheet. GetStyle uses fixed rules for h1, h2
 * and body. For any other element it first asks ProcessLocation for a rule chosen by where the
 * element sits, and falls back to ProcessClass, chosen by the element's class name, when that
 * gives an empty string. A text colour, black by default, is added last, and the whole is returned
 * as a style = "..." attribute. Background overrides pass through GetBackgroundColour, which
 * prefers the caller's value over the sheet's default.
 */
using System;

using System.Text;
using JobSheetBuilder.TemplateWrapper;

namespace JobSheetBuilder
{
    public class InlineCSSManager
    {
        /// <summary>
        /// Set only through the private setter by the constructor, so one manager always styles
        /// against the same sheet.
        /// </summary>
        private ExtendedJobSheet m_extendedJS;

        public ExtendedJobSheet ExtendedJobSheet
        {
            get
            {
                return m_extendedJS;
            }

            private set
            {
                m_extendedJS = value;
            }
        }

        /// <summary>
        /// Most style paths read properties of this sheet, so passing null makes those calls throw
        /// a NullReferenceException rather than fail here.
        /// </summary>
        public InlineCSSManager(ExtendedJobSheet extendedJS)
        {
            ExtendedJobSheet = extendedJS;
        }

        public string GetStyle(string elementType, string elementClass, ElementLocation location)
        {
            // Empty colours mean the text colour becomes black and any background falls back to
            // the sheet's defaults.
            return GetStyle(elementType, elementClass, location, "", "");
        }

        public string GetStyle(string elementType, string elementClass, ElementLocation location, string textColour, string backGroundColour)
        {
            StringBuilder style = new StringBuilder();

            // These comparisons are case-sensitive, unlike ProcessLocation and ProcessClass which
            // lowercase their input, so "H1" takes the location/class path instead.
            if (elementType == "h1")
            {
                style.Append("margin: 0 0 .8em 0; " + ExtendedJobSheet.JobTitleSize + "; " + ExtendedJobSheet.Jobtitlestyle + ";");
            }
            else if (elementType == "h2")
            {
                style.Append("margin: 0 0 .8em 0; " + ExtendedJobSheet.Headingsize + ";");
            }
            else if (elementType == "body")
            {
                style.Append("font-family: " + ExtendedJobSheet.Font + "; " + ExtendedJobSheet.Textstyle + ";");
            }
            else
            {
                // Location takes priority over class. A td in ElementLocation.Control gets the
                // cell rule whatever its class, while a div in the Header location matches no
                // location rule and so is styled by its class, e.g. "header".
                string style1 = this.ProcessLocation(location, elementType, backGroundColour);
                if (style1 == "")
                {
                    style1 = this.ProcessClass(elementClass);
                }

                style.Append(style1);
            }

            // A null or empty colour both fall back to black, and the colour is added after every
            // branch, including h1, h2 and body.
            if (textColour != null && textColour != "")
                style.Append("color: " + textColour + ";");
            else
                style.Append("color: black;");

            if (style.Length > 0)
            {
                // For example, an h2 with no colour, where Headingsize were "font-size: 1.4em",
                // gives style = "margin: 0 0 .8em 0; font-size: 1.4em;color: black;".
                return "style = \"" + style.ToString() + "\"";
            }

            return "";
        }

        /// <summary>
        /// Unknown class names return an empty string, leaving the element with only its colour; a
        /// null class throws on ToLower, which is reached only when no location rule matched.
        /// </summary>
        private string ProcessClass(string elementClass)
        {
            string result = "";

            switch (elementClass.ToLower())
            {
                case "logo":
                    result = "display: inline; margin-right: auto; margin-left: auto; margin-bottom: 10px; float:right; padding: 5px;";
                    break;
                case "header":
                    result = "width: 100%; padding: 5px; overflow: hidden; border-bottom: solid #aaa 1px;";
                    break;
                case "main":
                    result = ExtendedJobSheet.Textsize + "; padding: 5px; width:100%;";
                    break;
                case "footer":
                    result = ExtendedJobSheet.Textsize + "; padding: 5px; overflow: hidden; border-top: solid #aaa 1px; width:100%;";
                    break;
                case "control":
                    result = ExtendedJobSheet.Textsize + "; display:inline; padding: 5px; " + ExtendedJobSheet.BordersForUse + "; float:left;";
                    break;
                case "fwcontrol":
                    result = ExtendedJobSheet.Textsize + "; display:block;float:left; padding: 5px; " + ExtendedJobSheet.BordersForUse + "; width: 100%;";
                    break;
                case "newtablerow":
                    result = ExtendedJobSheet.Textsize + "; font-family: Verdana; padding: 5px; display:inline; float:left;";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string for any location and element pair not listed, which is what
        /// tells GetStyle to try the class instead; element names are matched case-insensitively.
        /// </summary>
        private string ProcessLocation(ElementLocation location, string elementType, string backgroundColour)
        {
            string result = "";

            switch (location)
            {
                case ElementLocation.Header:
                    if (elementType.ToLower() == "table")
                    {
                        result = "border-collapse: collapse; border: none; width:100%;";
                    }
                    break;
                case ElementLocation.Main:
                    if (elementType.ToLower() == "table")
                    {
                        result = "font-size: 0.8em; border-collapse: collapse; width: 100%;";
                    }
                    else if (elementType.ToLower() == "td")
                    {
                        result = "vertical-align: top;";
                    }
                    break;
                case ElementLocation.Footer:
                    if (elementType.ToLower() == "table")
                    {
                        result = "font-size: 0.8em; border-collapse: collapse; width: 100%;";
                    }
                    break;
                case ElementLocation.Control:
                    if (elementType.ToLower() == "table")
                    {
                        result = "font-size: 0.8em; width:auto; align: center; border-collapse: collapse;";
                    }
                    else if (elementType.ToLower() == "th")
                    {
                        // Header cells here take the border and background but, unlike the
                        // FWControl case, no header style or alignment from the sheet.
                        result = ExtendedJobSheet.Textsize + "; padding: 5px; " + ExtendedJobSheet.HeaderborderForUse + "; background-color: " + GetBackgroundColour(backgroundColour, ExtendedJobSheet.Headercolour) + "; ";
                    }
                    else if (elementType.ToLower() == "td")
                    {
                        result = ExtendedJobSheet.Textsize + "; padding: 5px; " + ExtendedJobSheet.DataBorderForUse + "; background-color: " + GetBackgroundColour(backgroundColour, ExtendedJobSheet.Datacolour) + "; " + ExtendedJobSheet.Datastyle + "; text-align: " + ExtendedJobSheet.Dataalign + ";";
                    }

                    break;
                case ElementLocation.FWControl:
                    if (elementType.ToLower() == "table")
                    {
                        result = "font-size: 0.8em; width:95%; align: center; border-collapse: collapse;";
                    }
                    else if (elementType.ToLower() == "th")
                    {
                        result = ExtendedJobSheet.Textsize + "; padding: 5px; " + ExtendedJobSheet.HeaderborderForUse + "; background-color: " + GetBackgroundColour(backgroundColour, ExtendedJobSheet.Headercolour) + "; " + ExtendedJobSheet.Headerstyle + "; text-align: " + ExtendedJobSheet.Headeralign + ";";
                    }
                    else if (elementType.ToLower() == "td")
                    {
                        result = ExtendedJobSheet.Textsize + "; padding: 5px; " + ExtendedJobSheet.DataBorderForUse + "; background-color: " + GetBackgroundColour(backgroundColour, ExtendedJobSheet.Datacolour) + "; " + ExtendedJobSheet.Datastyle + "; text-align: " + ExtendedJobSheet.Dataalign + ";";
                    }
                    break;
                // "divi" is matched as an element type like "div"; its background defaults to
                // white when no override is given.
                case ElementLocation.NewStyleTable:
                    if (elementType.ToLower() == "div")
                    {
                        result = "border-bottom: solid #aaa 1px; overflow: hidden; width:95%;";
                    }
                    else if (elementType.ToLower() == "divi")
                    {
                        result = "display:block; padding: 2px; margin: 2px; background-color:" + GetBackgroundColour(backgroundColour, "#FFFFFF") + "; overflow: hidden; width:95%;";
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Any non-null, non-empty override wins, even whitespace: ("", "#EEEEEE") gives "#EEEEEE",
        /// while ("red", "#EEEEEE") gives "red".
        /// </summary>
        private string GetBackgroundColour(string overrideColour, string aDefault)
        {
            if (overrideColour != null && overrideColour != "")
                return overrideColour;

            return aDefault;
        }

    }

}
