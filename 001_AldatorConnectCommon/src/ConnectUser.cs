/*
 * Represents a user and the group it belongs to, and moves that user between an XML node, a SQLite
 * "users" table row and in-memory fields. LoadXML or OpenFields fill the private fields.
 * SaveToDatabase, InsertIntoDatabaseString and AssignPassword read them back out. Skill sets are
 * only collected from XML and are then saved or scripted together with their owning user. Equality
 * for both classes is value-based, so two separately loaded copies of the same record compare
 * equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.Common
{
	/// <summary>
	/// Name/ID pair for a user's group. Both values default to empty strings rather than null.
	/// </summary>
	public class ConnectUserGroup
	{

		#region Class (Static) Methods
		#endregion

		#region Properties
		public String GroupName
		{
			get { return m_GroupName; }
			set { m_GroupName = value; }
		}

		public String GroupID
		{
			get { return m_GroupID; }
			set { m_GroupID = value; }
		}
		#endregion


		#region Constructor(s), Factory Method(s), & Destructors(Dispose)
		#endregion

		#region Class Method(s)
		#endregion

		#region Instance Method(s): Private
		private String m_GroupName = "";
		private String m_GroupID = "";
		#endregion

		#region Instance Method(s): Public -- Transportation
		#endregion

		#region Instance Method(s): Public -- Helper
		public override String ToString()
		{
			return GroupName;
		}

		/// <summary>
		/// Any ConnectUserGroup, including a derived type, matches when both GroupName and GroupID
		/// are equal; anything else, including null, gives false.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj is ConnectUserGroup)
			{
				ConnectUserGroup oTest = (ConnectUserGroup) obj;
				return oTest.GroupName == GroupName && oTest.GroupID == GroupID;
			}
			return false;
		}

		public static bool operator== (ConnectUserGroup a, ConnectUserGroup b)
		{
			if (ReferenceEquals (a, b))
			{
				return true;
			}
			
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}
			return a.GetHashCode () == b.GetHashCode ();
		}
		public static bool operator!= (ConnectUserGroup a, ConnectUserGroup b)
		{
			return !(a == b);
		}
		#endregion


		public override int GetHashCode ()
		{
			// Hashes the ID and name joined together, so ID "7" with name "Admin" hashes the
			// string "7Admin".
			return (GroupID + GroupName).GetHashCode ();
		}
	}

	public class ConnectUser : IEquatable<ConnectUser>
	{

		#region Class (Static) Methods
		/// <summary>
		/// Looks the user up with COLLATE NOCASE, so "ADMIN" finds a row stored as "admin". When no
		/// row exists, the given ID itself is returned as the display name.
		/// </summary>
		public static String GetFullName (String userID)
		{
			string sSQL = "SELECT fullName FROM users WHERE id = '" + DatabaseSQLite.Sanitize (userID) + "' COLLATE NOCASE";
			DataTable oResult = DatabaseSQLite.ExecuteQuery (TSetupBase.Database.SystemDatabase.ConnectionString, sSQL);
			if (oResult.Rows.Count == 0)
			{
				return userID;
			}
			return oResult.Rows[0]["fullName"].ToString ();
		}
		#endregion

		#region Properties
		public String FullName
		{
			get { return m_FullName; }
		}

		public String UserID
		{
			get { return m_UserID; }
			set { m_UserID = value; }
		}

		public Boolean External { get; set; }

		public Boolean Internal { get; set; }

		private DateTime UpdatedDT { get; set; }

		private String Password
		{
			get { return m_Password; }
		}

		private String StockTemplate
		{
			get { return m_Password; }
		}

		public ConnectUserGroup UserGroup
		{
			get { return m_UserGroup; }
		}
		#endregion


		#region Constructor(s), Factory Method(s), & Destructors(Dispose)
		public ConnectUser()
		{
			External = false;
			Internal = false;
			UpdatedDT = new DateTime();
		}
		#endregion

		#region Class Method(s)
		#endregion

		#region Instance Method(s): Private
		private String m_UserID = "";
		private String m_FullName = "";
		private String m_Password = "";
		private String m_StockTemplate = "";
		/// <summary>
		/// The owned group instance. UserGroup hands out this same object, and OpenFields and
		/// LoadXML set its properties in place.
		/// </summary>
		private readonly ConnectUserGroup m_UserGroup = new ConnectUserGroup ();
		/// <summary>
		/// Filled only by LoadXML. SaveToDatabase and InsertIntoDatabaseString then pass each skill
		/// set on.
		/// </summary>
		private readonly List<SkillSet> m_SkillSets = new List<SkillSet> ();
		#endregion

		#region Instance Method(s): Public -- Transportation

		/// <summary>
		/// Copies the stored value unchanged into the caller's UserInfo.
		/// </summary>
		public void AssignPassword (UserInfo userInfo)
		{
			userInfo.Password.Value = m_Password;
		}

		/// <summary>
		/// Every named column must exist in the row's table, because the DataRow indexer throws for
		/// an unknown column. A DBNull value leaves the current field value in place. The external
		/// and Internal columns are read as strings and fall back to false.
		/// </summary>
		public void OpenFields (DataRow dRow)
		{
			if (!(dRow["id"] is DBNull))
			{
				m_UserID = (String) dRow["id"];
			}
			if (!(dRow["updateddt"] is DBNull))
			{
				UpdatedDT = (DateTime) dRow["updateddt"];
			}
			if (!(dRow["fullName"] is DBNull))
			{
				m_FullName = (String) dRow["fullName"];
			}
			if (!(dRow["external"] is DBNull))
			{
				External = TConverting.ToBoolean ((String) dRow["external"], false);
			}
			if (!(dRow["Internal"] is DBNull))
			{
				Internal = TConverting.ToBoolean ((String) dRow["Internal"], false);
			}
			if (!(dRow["password"] is DBNull))
			{
				m_Password = (String) dRow["password"];
			}
			if (!(dRow["userGroup"] is DBNull))
			{
				UserGroup.GroupName = (String) dRow["userGroup"];
			}
			if (!(dRow["userGroupid"] is DBNull))
			{
				UserGroup.GroupID = (String) dRow["userGroupid"];
			}
			if (!(dRow["stocktemplate"] is DBNull))
			{
				m_StockTemplate = (String) dRow["stocktemplate"];
			}
		}

		/// <summary>
		/// First counts rows with this ID to choose between INSERT and UPDATE. The user row is
		/// written before any skill set, and each skill set then saves itself.
		/// </summary>
		public void SaveToDatabase ()
		{
			String sCmd = String.Format ("select count(id) from users where id = '{0}'", DatabaseSQLite.Sanitize (m_UserID));
			if (DatabaseSQLite.ExecuteScalarInt (TSetupBase.Database.SystemDatabase.ConnectionString, sCmd) == 0)
			{
				sCmd = String.Format ("insert into users (id, updateddt, fullName, external, Internal, password, userGroup, userGroupid, stocktemplate) values ('{0}', {1}, '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}');",
					DatabaseSQLite.Sanitize (m_UserID),
					BaseFormats.DateTimeGetDBNullFormat (UpdatedDT),
					DatabaseSQLite.Sanitize (m_FullName),
					External ? "Y" : "N",
					Internal ? "Y" : "N",
					DatabaseSQLite.Sanitize (m_Password),
					DatabaseSQLite.Sanitize (UserGroup.GroupName),
					DatabaseSQLite.Sanitize (UserGroup.GroupID),
					DatabaseSQLite.Sanitize (m_StockTemplate));
				DatabaseSQLite.ExecuteNonQuery (TSetupBase.Database.SystemDatabase.ConnectionString, sCmd);
			}
			else
			{
				sCmd = String.Format ("update users set updateddt = {0}, fullName = '{1}', external = '{2}', Internal = '{3}', password = '{4}', userGroup = '{5}', userGroupid = '{6}', stocktemplate = '{7}' where id = '{8}';",
					BaseFormats.DateTimeGetDBNullFormat (UpdatedDT),
					DatabaseSQLite.Sanitize (m_FullName),
					External ? "Y" : "N",
					Internal ? "Y" : "N",
					DatabaseSQLite.Sanitize (m_Password),
					DatabaseSQLite.Sanitize (UserGroup.GroupName),
					DatabaseSQLite.Sanitize (UserGroup.GroupID),
					DatabaseSQLite.Sanitize (m_StockTemplate),
					DatabaseSQLite.Sanitize (m_UserID));
				DatabaseSQLite.ExecuteNonQuery (TSetupBase.Database.SystemDatabase.ConnectionString, sCmd);
			}
			foreach (SkillSet SkillSet in m_SkillSets)
			{
				SkillSet.SaveToDatabase ();
			}
		}

		/// <summary>
		/// Builds the same INSERT that SaveToDatabase would use for a new user, but executes
		/// nothing. Each skill set's own insert statement is appended on a new line after a CRLF,
		/// giving one script.
		/// </summary>
		public String InsertIntoDatabaseString()
		{
			String sCmd = String.Format ("insert into users (id, updateddt, fullName, external, Internal, password, userGroup, userGroupid, stocktemplate) values ('{0}', {1}, '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}');",
				DatabaseSQLite.Sanitize (m_UserID),
				BaseFormats.DateTimeGetDBNullFormat (UpdatedDT),
				DatabaseSQLite.Sanitize (m_FullName),
				External ? "Y" : "N",
				Internal ? "Y" : "N",
				DatabaseSQLite.Sanitize (m_Password),
				DatabaseSQLite.Sanitize (UserGroup.GroupName),
				DatabaseSQLite.Sanitize (UserGroup.GroupID),
				DatabaseSQLite.Sanitize (m_StockTemplate));
			foreach (SkillSet SkillSet in m_SkillSets)
			{
				sCmd = sCmd + "\r\n" + SkillSet.InsertIntoDatabaseString ();
			}
			return sCmd;
		}

		/// <summary>
		/// Attributes are read before child elements, so the "id" attribute is already in m_UserID
		/// when skill sets are created. Unknown attribute and element names are ignored. Every
		/// child node must be an element, because foreach casts each one to XmlElement.
		/// </summary>
		public void LoadXML (XmlNode nUser)
		{
			if (nUser.Attributes != null)
				foreach (XmlAttribute aField in nUser.Attributes)
				{
					switch (aField.Name)
					{
						case "id":
							m_UserID = aField.Value;
							break;
						case "updateddt":
							UpdatedDT = TConverting.ToDateTime (aField.Value);
							break;
					}
				}
			foreach (XmlElement nField in nUser.ChildNodes)
			{
				switch (nField.Name)
				{
					case "fullname":
						m_FullName = nField.InnerText;
						break;
					case "external":
						External = TConverting.ToBoolean (nField.InnerText, false);
						break;
					case "internal":
						Internal = TConverting.ToBoolean (nField.InnerText, false);
						break;
					case "password":
						m_Password = nField.InnerText;
						break;
					case "usergroup":
						UserGroup.GroupName = nField.InnerText;
						foreach (XmlAttribute aGroupField in nField.Attributes)
						{
							switch (aGroupField.Name)
							{
								case "id":
									UserGroup.GroupID = aGroupField.Value;
									break;
							}
						}
						break;
					// Skill sets are appended, not replaced, so loading twice into one instance
					// doubles the list. Each one gets the current user ID before its own LoadXML
					// runs.
					case "skillsets":
						foreach (XmlElement nSkillSetField in nField.ChildNodes)
						{
							SkillSet SkillSet = new SkillSet ();
							m_SkillSets.Add (SkillSet);
							SkillSet.UserID = m_UserID;
							SkillSet.LoadXML (nSkillSetField);
						}
						break;
					case "stocktemplate":
						m_StockTemplate = nField.InnerText;
						break;
				}
			}
		}
		#endregion


		public override String ToString ()
		{
			return FullName;
		}

		/// <summary>
		/// The candidate password is hashed before comparing, so m_Password is expected to already
		/// hold the hashed form.
		/// </summary>
		public bool VerifyPassword (string aPasswordToVerify)
		{
			return Password == BaseFormats.GenerateHash (aPasswordToVerify);
		}

		public override bool Equals (object obj)
		{
			if (obj == null)
				return false;
			if (ReferenceEquals (this, obj))
				return true;
			// Requires the exact runtime type, so a derived type never equals a ConnectUser.
			if (obj.GetType () != typeof(ConnectUser))
				return false;
			return Equals ((ConnectUser)obj);
		}

		public bool Equals (ConnectUser other)
		{
			if (ReferenceEquals (other, null))
				return false;
			if (ReferenceEquals (this, other))
				return true;
			// The group is compared through its Equals override. Skill sets must have the same IDs
			// in the same order. FullName and the flags other than the group are not compared,
			// except for the user ID and password.
			return Equals (other.m_UserID, m_UserID) && Equals (other.m_FullName, m_FullName) && Equals (other.m_Password, m_Password) && Equals (other.m_UserGroup, m_UserGroup) && other.m_SkillSets.Select (s => s.ID).SequenceEqual (m_SkillSets.Select (s => s.ID));
		}

		public override int GetHashCode ()
		{
			unchecked
			{ //Overflow is fine, just wrap
				// Combines the fields that Equals checks, multiplying by 397 between steps. Skill
				// sets add only their count, which equal users always share, so equal users still
				// hash alike.
				int hash = (m_UserID != null ? m_UserID.GetHashCode () : 0);
                hash = (hash * 397) ^ (m_FullName != null ? m_FullName.GetHashCode () : 0);
                hash = (hash * 397) ^ (m_Password != null ? m_Password.GetHashCode () : 0);
                hash = (hash * 397) ^ (m_UserGroup != null ? m_UserGroup.GetHashCode () : 0);
                hash = (hash * 397) ^ (m_SkillSets != null ? m_SkillSets.Count : 0);
				return hash;
			}
		}

		public static bool operator == (ConnectUser left, ConnectUser right)
		{
			// The static object.Equals first handles shared references and nulls, then falls
			// through to the Equals(object) override above.
			return Equals (left, right);
		}
		public static bool operator != (ConnectUser left, ConnectUser right)
		{
			return !Equals (left, right);
		}
	}
}
