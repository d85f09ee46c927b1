/*
 * Maps a plug-in name to a custom control description and limits it to the signed-in user's
 * company. Each CustomControl keeps a name, a type and a lower-cased list of company ids.
 * GetCustomControl matches the name ignoring case, then drops the match when its company list is
 * non-empty and lacks the user's company.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.Templates.CustomControls.Manifest
{

    public class CustomControl : ICustomControl
    {
        private List<string> m_companies;
        private string m_plugInName;
        private Type m_plugInType;

        public CustomControl(String plugInName, Type plugInType, IEnumerable<string> companies)
        {
            this.PlugInName = plugInName;
            this.PlugInType = plugInType;
            // The companies are copied into a new list and lower-cased, so the lookup can compare
            // them against a lower-cased company id.
            this.Companies = new List<string>(companies);
            for (int i = 0; i < this.Companies.Count; i++)
            {
                this.Companies[i] = this.Companies[i].ToLower();
            }
        }

        public List<string> Companies
        {
            get
            {
                return m_companies;
            }
            private set
            {
                m_companies = value;
            }
        }

        public string PlugInName
        {
            get
            {
                return m_plugInName;
            }
            private set
            {
                m_plugInName = value;
            }
        }
        public Type PlugInType
        {
            get
            {
                return m_plugInType;
            }
            private set
            {
                m_plugInType = value;
            }
        }
    }

    public static class CustomControlManifest
    {
        public static ICustomControl GetCustomControl(string name)
        {
            ICustomControl result = null;

            string companyID = TSetupBase.User.CompanyID;

            // SingleOrDefault gives null when no name matches and throws if two controls share a
            // name in any casing.
            result = GetCustomControls().SingleOrDefault(c => c.PlugInName.ToLower() == name.ToLower());

            // An empty company list means no restriction. With companies ["abc"], user company
            // "ABC" keeps the control, while "XYZ" turns it into null.
            if (result != null && result.Companies.Count > 0 && !result.Companies.Contains(companyID.ToLower()))
            {
                result = null;
            }

            return result;
        }

        private static List<ICustomControl> GetCustomControls()
        {
            return new List<ICustomControl>();
        }
    }
}
