/*
 * Represents one row of the events_archive table: SaveToDB builds an INSERT from the item's
 * properties and runs it against the system database, and FromRow turns a queried DataRow back
 * into an item.
 */
using System;
using System.Text;
using System.Data;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.Connect.JobLibrary.EventsArchive
{
	public class EventsArchiveItem
	{
		public int ID { get; set; }
		public DateTime DT { get; set; }
		public EventsArchiveEventType EventType { get; set; }
		public string Event { get; set; }
		public string Description { get; set; }
		public string ExtraData { get; set; }

		/// <summary>
		/// ID is not written, so the INSERT leaves the id column to the database. Any exception is
		/// passed to AlertHandler rather than thrown, so callers get no failure signal.
		/// </summary>
		public void SaveToDB()
		{
			try
			{
				StringBuilder s = new StringBuilder();

				s.Append("INSERT into events_archive (dt,eventtype,event,description,extradata) VALUES (");

				s.Append(@"'" + DatabaseSQLite.Sanitize(DT) + "',");
				s.Append(@"'" + DatabaseSQLite.Sanitize(EventType.ToString()) + "',");
                s.Append(@"'" + DatabaseSQLite.Sanitize(Event) + "',");
				s.Append(@"'" + DatabaseSQLite.Sanitize(Description) + "',");
				s.Append(@"'" + DatabaseSQLite.Sanitize(ExtraData) + "'");
                s.Append(@");");

				DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, s.ToString());
			}
			catch (Exception ex)
            {
                AlertHandler.SendAlert(6778, "A problem occurred saving an EventsArchiveItem to the database", ex, 2);
			}
		}

		public static EventsArchiveItem FromRow(DataRow row)
		{
			EventsArchiveItem al = new EventsArchiveItem();

			// int.Parse and DateTime.Parse throw on text they cannot read, so a malformed row
			// makes FromRow throw to its caller.
			al.ID = int.Parse(row["id"].ToString());
			al.DT = DateTime.Parse(row["dt"].ToString());
			al.EventType = (EventsArchiveEventType)TConverting.EnumParse(row["eventtype"].ToString(), EventsArchiveEventType.CONNECT, 6781);
            al.Event = row["event"].ToString();
            al.Description = row["description"].ToString();
			al.ExtraData = row["extradata"].ToString();
			
			return al;
		}

    }


}
