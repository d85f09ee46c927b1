/*
 * Holds a user's id and name, and a list of such users, and serializes them to and from XML for
 * user-session messages. Each TUser writes UserID and UserName child elements, and TUserList
 * writes one user element per entry and reads them back the same way.
 */
using Aldator.Connect.Common.ServerCommunication;
using System.Xml;
using Aldator.Common;
using System.Collections.Generic;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.UserProtection.LoggingInOut
{
    public class TUser: IDataStructBase
    {
        string m_UserID = "";

        public string UserID
        {
            get { return m_UserID; }
            set {m_UserID = value;}
        }

        string m_UserName = "";

        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }

        /// <summary>
        /// Converting from a ConnectUser copies UserID and takes UserName from FullName.
        /// </summary>
        public static implicit operator TUser(ConnectUser aConnectUser)
        {
            TUser user = new TUser();
            user.UserID = aConnectUser.UserID;
            user.UserName = aConnectUser.FullName;
            return user;
        }

        /// <summary>
        /// Looks the user up again by UserID among the loaded connect users; UserName plays no part
        /// in the lookup.
        /// </summary>
        public ConnectUser GetConnectUser()
        {
            return ConnectUsersManager.ConnectUsers.FindByID(UserID);
        }

                #region IDataStructBase Members

        public void LoadFromXML(XmlNode aParrentNode)
        {
            // Missing elements are read as empty strings, which match the field defaults.
            m_UserID = XMLFuncs.ReadSingleNodeValue(aParrentNode, "UserID", "");
            m_UserName = XMLFuncs.ReadSingleNodeValue(aParrentNode, "UserName", "");
        }

        public void SaveToXML(XmlDocument aXMLDoc, XmlNode aParrentNode)
        {
            XMLFuncs.WriteNode(aXMLDoc, aParrentNode, "UserID", UserID);
            XMLFuncs.WriteNode(aXMLDoc, aParrentNode, "UserName", UserName);
        }

        public void ClearValues()
        {
            m_UserID = "";
            m_UserName = "";
        }

        #endregion
    }

    public class TUserList: List<TUser>, IDataStructBase
    {

                #region IDataStructBase Members

        /// <summary>
        /// Appends the users it reads to any already in the list, so call ClearValues first to
        /// replace them instead.
        /// </summary>
        public void LoadFromXML(XmlNode aParrentNode)
        {
            foreach (XmlNode node in aParrentNode.SelectNodes("user"))
            {
                TUser user = new TUser();
                user.LoadFromXML(node);
                Add(user);
            }
        }

        public void SaveToXML(XmlDocument aXMLDoc, XmlNode aParrentNode)
        {
            foreach (TUser user in this)
            {
                // Each entry gets its own empty user element, which becomes the parent of its two
                // child fields.
                XmlNode node = XMLFuncs.WriteNode(aXMLDoc, aParrentNode, "user", "");
                user.SaveToXML(aXMLDoc, node);
            }
        }

        public void ClearValues()
        {
            Clear();
        }

        #endregion
    }
}
