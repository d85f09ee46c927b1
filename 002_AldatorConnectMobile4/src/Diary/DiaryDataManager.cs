using System;
using System.Collections.Generic;
using System.Linq;
using Aldator.Common;

namespace Aldator.ConnectMobile4.Diary
{

    /// <summary>
    /// Lays out one day's diary events in side-by-side columns. It adds filler events so each drawn
    /// event has a parent (TopEvent) directly above it.
    /// </summary>
    public class DiaryDataManager
    {
        public DiaryDataStatus Status
        {
            get { return m_status; }
            private set { m_status = value; }
        }

        #region Fields

        private DiaryDataStatus m_status = new DiaryDataStatus();
        private DateTime m_startOfDay;
        private int m_viewNonTimePixels;

        #endregion

        #region Ctors

        public DiaryDataManager(DateTime startOfDay, int viewNonTimePixels)
        {
            m_startOfDay = startOfDay;
            m_viewNonTimePixels = viewNonTimePixels;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Takes the job event that have been retreived from the web server and
        /// populates the data required to display the diary in the diary viewer
        /// </summary>
        /// <param name="initialData"></param>
        /// <param name="isWeekView"></param>
        public DiaryEventList CreateData(DiaryEventList initialData, bool isWeekView)
        {
            DiaryEventList dataToPlot = new DiaryEventList();
            // The filler for the start of the day must be added first so it comes before every
            // event in the output.
            AddFillerForStartOfDay(dataToPlot, initialData[0]);
            for (int i = 0; i < initialData.Count; i++)
            {
                if (!initialData[i].Processed)
                {
                    // This gets every event linked to this one through a chain of overlaps. Each
                    // event in the group is then marked Processed, so later indices skip it.
                    DiaryEventList contiguousOverlappingViews = GetContiguousOverlappingViews(i, initialData);

                    // Every event in a group gets the same width: one over the group's maximum
                    // overlap.
                    int noOverlappingEvents = contiguousOverlappingViews.GetMaxNoOverlappingEvents();

                    // A value over 10 only sets a warning. The layout still goes ahead.
                    if (noOverlappingEvents > 10 && isWeekView == false)
                    {
                        m_status.Feedback = "There are a lot of periods at the same time. If it is difficult to use the diary please switch to the escalation view";
                        Log.WriteLog("There are a lot of periods at the same time. If it is difficult to use the diary please switch to the escalation view: [" + noOverlappingEvents + "]", ELogType.Error);
                    }

                    int j = -1;

                    List<DiaryEvent> processedEvents = new List<DiaryEvent>();

                    foreach (DiaryEvent originalDataValue in contiguousOverlappingViews)
                    {
                        originalDataValue.Processed = true;
                        ++j;

                        // Column -1 means every column up to noOverlappingEvents is taken by an
                        // overlapping event.
                        int columnToDraw = GetColumnAndLeftEvent(processedEvents, originalDataValue, j, noOverlappingEvents);
                        if (columnToDraw == -1)
                        {
                            // This should never happen
                            m_status.WasSuccessful = false;
                            m_status.Feedback = "Could not display the diary data. Could not display adjacent items.";
                            Log.WriteLog("Could not display the diary data. Could not display adjacent items on day: [" + initialData[0].Start.ToString("dd/MM/yyyy") + "]", ELogType.Error);
                            return null;
                        }

                        // Example: with 300 non-time pixels and 3 overlapping events, the width is
                        // 1/3. Column 1 gives Left 101 and Right 199, a 1-pixel gap on each side.
                        originalDataValue.WidthProportion = ((float)1) / noOverlappingEvents;
                        originalDataValue.Left = (int)((m_viewNonTimePixels * originalDataValue.WidthProportion) * columnToDraw) + 1;
                        originalDataValue.Right = originalDataValue.Left + (int)(m_viewNonTimePixels * originalDataValue.WidthProportion) - 1;

                        // If an event ends exactly where this one starts and their columns
                        // overlap, that event becomes the parent and no filler is needed.
                        DiaryEvent viewListEvent = GetTopMostView(dataToPlot, originalDataValue);
                        if (viewListEvent != null)
                        {
                            originalDataValue.TopEvent = viewListEvent;
                        }
                        else
                        {
                            originalDataValue.TopEvent = CreateTopMostView(dataToPlot, originalDataValue);
                            originalDataValue.TopEvent.LeftEvent = originalDataValue.LeftEvent;
                            originalDataValue.TopEvent.Left = originalDataValue.Left;
                            // The first event of a group has a filler that stretches to the right
                            // edge of the view.
                            if (j == 0)
                            {// Want the first one at the end to take up the remaining space of the
                                originalDataValue.TopEvent.Right = m_viewNonTimePixels;
                                originalDataValue.TopEvent.WidthProportion = 1;
                            }
                            else
                            {
                                originalDataValue.TopEvent.Right = originalDataValue.Right;
                                originalDataValue.TopEvent.WidthProportion = originalDataValue.WidthProportion;
                            }


                            dataToPlot.Add(originalDataValue.TopEvent);
                        }

                        dataToPlot.Add(originalDataValue);
                        processedEvents.Add(originalDataValue);
                    }
                }
            }

            return dataToPlot;
        }

        /// <summary>
        /// Picks the lowest column not used by an already-placed event that overlaps this one, and
        /// returns it. It also sets LeftEvent to the overlapping event in the column just to the
        /// left. The j parameter is not used.
        /// </summary>
        private int GetColumnAndLeftEvent(List<DiaryEvent> processedEvents, DiaryEvent dEvent, int j, int noOverlappingEvents)
        {
            int col = 0;
            if (processedEvents.Count > 0)
            {
                // Get a list of the events that overlap
                List<DiaryEvent> processedOverlappingEvents = new List<DiaryEvent>();
                foreach (DiaryEvent pEvent in processedEvents)
                {
                    if (DiaryEventList.DoEventsOverlap(dEvent, pEvent))
                    {
                        processedOverlappingEvents.Add(pEvent);
                    }
                }

                // An event with no overlapping processed events keeps column 0.
                bool aSlotWasFound = true;

                if (processedOverlappingEvents.Count > 0)
                {
                    aSlotWasFound = false;
                    List<int> occupiedCols = processedOverlappingEvents.Select(d => d.DisplayColumn).ToList();
                    for (int k = 0; k < noOverlappingEvents; k++)
                    {
                        if (!occupiedCols.Contains(k))
                        {
                            col = k;
                            aSlotWasFound = true;
                            break;
                        }
                    }
                }

                if (!aSlotWasFound)
                {
                    col = -1;
                }

                if (col > 0)
                {
                    // If two overlapping events share the column to the left, the first one
                    // processed is used.
                    dEvent.LeftEvent = processedOverlappingEvents.FirstOrDefault(e => e.DisplayColumn == col - 1);
                }
            }

            dEvent.DisplayColumn = col;
            return col;
        }

        /// <summary>
        /// Adds filler events to data to plot if the first event is starts during the day.
        /// For display purposes this will make the diary view scroll to the right point
        /// when it first loads.
        /// </summary>
        /// <param name="dataToPlot"></param>
        /// <param name="firstEvent"></param>
        private void AddFillerForStartOfDay(DiaryEventList dataToPlot, DiaryEvent firstEvent)
        {
            // A filler is added only when the first event starts after the start of the day. It
            // spans the full width from the start of the day to that event.
            if (firstEvent.Start > m_startOfDay)
            {
                DiaryEvent fillerEvent = new DiaryEvent(DiaryEventType.Filler);
                fillerEvent.Start = m_startOfDay;
                fillerEvent.End = firstEvent.Start;
                fillerEvent.WidthProportion = 1;
                fillerEvent.Left = 0;
                fillerEvent.Right = m_viewNonTimePixels;
                dataToPlot.Add(fillerEvent);
            }
        }

        /// <summary>
        /// If there is an existing control which is the specified event caps off then
        /// return that object otherwise return null. This will be used to set the topEvent setting
        /// so that the parent is always used when drawing the event controls. This is required 
        /// to make the drawing work correctly.
        /// </summary>
        /// <param name="existingEvents"></param>
        /// <param name="eventToAdd"></param>
        /// <returns></returns>
        private DiaryEvent GetTopMostView(DiaryEventList existingEvents, DiaryEvent eventToAdd)
        {
            // The search goes from the newest entry back, so the most recently added matching
            // event wins.
            for (int i = existingEvents.Count - 1; i >= 0; i--)
            {
                DiaryEvent existingEvent = existingEvents[i];
                if (existingEvent.End == eventToAdd.Start && existingEvent.Right >= eventToAdd.Left &&
                   existingEvent.Left <= eventToAdd.Right)
                {
                    return existingEvent;
                }
            }
            return null;
        }

        /// <summary>
        /// When we have left spacing we need to add filler events so that the view will draw 
        /// correctly. This is best explained using a diagram.
        /// </summary>
        /// <param name="existingEvents"></param>
        /// <param name="eventToAdd"></param>
        /// <returns></returns>
        private DiaryEvent CreateTopMostView(DiaryEventList existingEvents, DiaryEvent eventToAdd)
        {
            List<DiaryEvent> potentialTopViews = new List<DiaryEvent>();
            for (int i = existingEvents.Count - 1; i >= 0; i--)
            {
                DiaryEvent existingEvent = existingEvents[i];
                if (existingEvent.Right >= eventToAdd.Left && existingEvent.Left <= eventToAdd.Right)
                {
                    potentialTopViews.Add(existingEvent);
                }
            }

            TimeSpan endTime = new TimeSpan();
            int index = -1;
            for (int i = 0; i < potentialTopViews.Count; i++)
            {
                // Only the time of day is compared, so an event ending at midnight (time 0) is
                // never picked.
                TimeSpan tempTime = potentialTopViews[i].End.TimeOfDay;
                if (tempTime > endTime)
                {
                    endTime = tempTime;
                    index = i;
                }
            }

            DiaryEvent topMostEvent = null;
            if (index != -1)
            {
                topMostEvent = potentialTopViews[index];
            }

            DiaryEvent newEvent = new DiaryEvent(DiaryEventType.Filler);
            if (topMostEvent != null)
            {
                newEvent.Start = topMostEvent.End;
            }
            else
            {
                newEvent.Start = m_startOfDay;
            }

            newEvent.End = eventToAdd.Start;
            newEvent.Left = eventToAdd.Left;
            newEvent.Right = m_viewNonTimePixels;
            newEvent.TopEvent = topMostEvent;

            // Example: with Left 101 and a view width of 300, the proportion is 199/300.
            newEvent.WidthProportion = (float)(newEvent.Right - newEvent.Left) / m_viewNonTimePixels;

            return newEvent;
        }

        /// <summary>
        /// Gets all events which are in touch with the current view being looked at including itself.
        /// </summary>
        /// <param name="indexCurrentView"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private int GetNoContiguousOverlappingViews(int indexCurrentView, DiaryEventList data)
        {
            return GetContiguousOverlappingViews(indexCurrentView, data).Count;
        }

        /// <summary>
        /// Gets all events which are in touch with the current view being looked at including itself.
        /// </summary>
        /// <param name="indexCurrentView"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public DiaryEventList GetContiguousOverlappingViews(int indexCurrentView, DiaryEventList data)
        {
            return GetContiguousOverlappingViews(indexCurrentView, data, new DiaryEventList());
        }

        /// <summary>
        /// Recursive method to determine the number of views are contiguous.
        /// </summary>
        /// <param name="indexCurrentView"></param>
        /// <param name="data"></param>
        /// <param name="overlappingViews"></param>
        /// <returns></returns>
        public DiaryEventList GetContiguousOverlappingViews(int indexCurrentView, DiaryEventList data, DiaryEventList overlappingViews)
        {
            if (overlappingViews.Count == 0)
            {
                overlappingViews.Add(data[indexCurrentView]);
            }

            DiaryEventList eventsToTest = new DiaryEventList();
            for (int i = 0; i < data.Count; i++)
            {
                if (i != indexCurrentView && DiaryEventList.DoEventsOverlap(data[i], data[indexCurrentView])
                    && overlappingViews.Contains(data[i]) == false)
                {
                    eventsToTest.Add(data[i]);
                }
            }

            overlappingViews.AddRange(eventsToTest);

            for (int i = 0; i < eventsToTest.Count; i++)
            {
                if (eventsToTest[i] != data[indexCurrentView])
                {
                    // IndexOf finds the first equal entry, so events must be unique in data for
                    // the search to visit the right one.
                    GetContiguousOverlappingViews(data.IndexOf(eventsToTest[i]), data, overlappingViews);
                }
            }
            return overlappingViews;
        }

        #endregion

    }


    /// <summary>
    /// Starts as successful with no feedback. CreateData sets the feedback for a warning or a
    /// failure, and sets the failure flag on failure.
    /// </summary>
    public class DiaryDataStatus
    {
        private bool m_wasSuccessful = true;
        public bool WasSuccessful
        {
            get { return m_wasSuccessful; }
            set { m_wasSuccessful = value; }
        }

        private string m_feedback;
        public string Feedback
        {
            get { return m_feedback; }
            set { m_feedback = value; }
        }

        public DiaryDataStatus()
        {
        }
    }
}
