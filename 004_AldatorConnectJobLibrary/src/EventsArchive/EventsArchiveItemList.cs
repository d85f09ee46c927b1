/*
 * Named list type holding the items that GetAllItems returns.
 */
using System.Collections.Generic;

namespace Aldator.Connect.JobLibrary.EventsArchive
{
    public class EventsArchiveItemList : List<EventsArchiveItem>
    {
    }
}
