/*
 * Models photos as a tree of Event nodes grouped by the date each photo was taken, and saves and
 * loads that tree. Organize holds the global tables: one gap per depth, which decides whether
 * dates share a group, and one default title per depth, plus the shared root. Each Event is both a
 * node and the list of its children; a leaf has a file path and no children. placeSubEvent walks
 * down from a node and uses the private EventPlace to find a child whose range takes the date, a
 * neighbour to join, or a position for a new child. The static s_paths map and s_ignored set are
 * shared by all trees, and Save and Load handle the tree together with the global tables in one
 * fixed order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.ComponentModel;
using WpfMediaEventOrganizer.Media.Photo;

namespace WpfMediaEventOrganizer.Organizer
{
    /// <summary>
    /// Global grouping settings shared by every Event. Event reads DEFAULT_GAPS and DEFAULT_TITLE
    /// by depth, so both arrays need an entry for the deepest level used.
    /// </summary>
    public class Organize
    {
        public static int MAXRECURSE = 4;
        //days, hours min, secs
        //that allows an event to be defined as a range of date photos were taken and the name of that event for 3 ranges in the correct increasing order
        //scalable down to a range of seconds. However if wish to not use this feature and simply have only 2 default, 
        //just set these back to zero which, this will be the same if only updated what is needed...

        public static TimeSpan[] DEFAULT_GAPS = new TimeSpan[] {TimeSpan.FromDays(4), TimeSpan.FromDays(1), TimeSpan.Zero, 
            TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero };

        /// <summary>
        /// Index 0 is the root title. resetTitle rewrites entries 1 to 5 from the gaps, and
        /// setDepth uses this array both to pick default titles and to recognise them.
        /// </summary>
        public static string[] DEFAULT_TITLE = new string[] {"Root", "Event", "Day", "Hour", "Min", "Second" };

        public static ObservableCollection<Event> rootEventsCollection = new ObservableCollection<Event>();
        /// <summary>
        /// Must stay below DEFAULT_GAPS and DEFAULT_TITLE. Static fields initialise in textual
        /// order, and this constructor already reads both arrays through setDepth.
        /// </summary>
        public static Event rootEvent = new Event(null, new DateRange(DateTime.MinValue, DateTime.MaxValue));


        /// <summary>
        /// Maps a gap to a level name. Exactly 365 days gives Year, 30 days gives Month and 1 day
        /// gives Day. Any other gap above zero and below 30 days gives Event, and everything else,
        /// zero included, gives None.
        /// </summary>
        private static string getTitle(TimeSpan days)
        {
            if (days == TimeSpan.FromDays(365))
            {
                return "Year";
            }
            else if (days == TimeSpan.FromDays(30))
            {
                return "Month";
            }
            else if (days == TimeSpan.FromDays(1))
            {
                return "Day";
            }
            else if (days > TimeSpan.Zero && days < TimeSpan.FromDays(30))
            {
                return "Event";
            }
            else
            {
                return "None";
            }
        }

        /// <summary>
        /// Each title names the children formed by the gap of the level above. With the default
        /// gaps {4d, 1d, 0, 0, 0, 0} the titles become Root, Event, Day, None, None, None; the last
        /// gap is never read here.
        /// </summary>
        public static void resetTitle()
        {
            for (int index = 0; index < DEFAULT_TITLE.Length - 1; index++)
            {
                DEFAULT_TITLE[index + 1] = getTitle(DEFAULT_GAPS[index]);
            }
        }
    }

    /// <summary>
    /// A node of the date tree and the list of its children at once; it is marked serialisable so
    /// that Save can write the whole tree with BinaryFormatter.
    /// </summary>
    [Serializable]
    public class Event : ObservableCollection<Event>
    {
        /// <summary>
        /// Written first by Save and read first by Load.
        /// </summary>
        private int VERSION = 1;

        /// <summary>
        /// Excluded from serialisation, so a loaded tree starts with no cached photo page.
        /// </summary>
        [NonSerialized]
        private Collection<WpfMediaEventOrganizer.Media.Photo.Photo> m_firstPhotoPage = null;

        /// <summary>
        /// Maps each photo path to its leaf across every tree. The first leaf registered for a path
        /// wins, and AddFromNewEventRoot clears and rebuilds the map.
        /// </summary>
        public static Dictionary<string, Event> s_paths = new Dictionary<string, Event>();
        /// <summary>
        /// Paths that scans skip because the file had no date or failed to process; saved and
        /// restored with the tree.
        /// </summary>
        public static HashSet<string> s_ignored = new HashSet<string>();

        private string m_title;
        private string m_filePath;

        /// <summary>
        /// -1 marks a user-set title that takes no number; zero or more is the number shown after
        /// the title.
        /// </summary>
        private int m_countInCollection = -2; // -2 means invalid

        DateRange m_dateRange;
        TimeSpan m_subEventGap;

        /// <summary>
        /// Empty list that SubEvents returns in place of a node whose children are all leaves.
        /// </summary>
        private ObservableCollection<Event> m_blank = new ObservableCollection<Event>();
        private int m_depth;
        private string m_rootPath;
        /// <summary>
        /// Cache for addFilePaths; it is cleared when this node's children are placed or rejiggled.
        /// </summary>
        List<String> m_fileNameCollection = null;

        public Event()
        {
           
        }
        /// <summary>
        /// A photo path must contain a directory separator, because the root path is cut at the
        /// last one: dir\a.jpg gives dir. Without a separator, Substring(0, -1) throws. Depth
        /// starts at 0 and is set again when the event is placed.
        /// </summary>
        public Event(string path, DateRange range)
        {
            setDepth(0);

            if (path != null)
            {
                m_rootPath = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar));
                m_filePath = path;
            }

            m_dateRange = range;
        }

        public void setRootPath(string rootPath)
        {
            m_rootPath = rootPath;
        }
        public string getRootPath()
        {
            return m_rootPath;
        }

        /// <summary>
        /// Scans a node's children in order to find where a date belongs relative to the node's
        /// sub-event gap: a child the date falls within, the first earlier child, and a later
        /// child.
        /// </summary>
        private class EventPlace
        {
            public enum Action { NONE, WITHIN, REMOVE_PRECEEDING, REMOVE_SUCCEEDING, CREATE_NEW_BEFORE, CREATE_NEW_AFTER }
            public enum Place { GAP, NONE}

            Event m_within;
            Event m_preceeding;
            Event m_succeeding;

            int m_preceedingIndex = -1;
            int m_succeedingIndex = -1;

            Place m_preceedingPlace = Place.NONE;
            Place m_succeedingPlace = Place.NONE;

            TimeSpan m_gap;
            DateTime m_date;

            public EventPlace(DateTime date, TimeSpan gap)
            {
                m_date = date;
                m_gap = gap;
            }

            /// <summary>
            /// Called once per child, in order; returning true stops the scan. The gap tests run
            /// before the unlimited tests, so a neighbour within the gap is recorded as GAP. Only
            /// the first preceding child is kept. Each later succeeding match overwrites the
            /// previous one, so the last match before the scan stops wins.
            /// </summary>
            public bool checkEvent(Event eventData, int index)
            {
                if (eventData.m_dateRange.Within(m_date, m_gap))
                {
                    m_within = eventData;
                    return true;
                }
                else if (m_preceeding == null && eventData.m_dateRange.Before(m_date, m_gap))
                {
                    m_preceeding = eventData;
                    m_preceedingIndex = index;
                    m_preceedingPlace = Place.GAP;
                }
                else if (m_preceeding == null && eventData.m_dateRange.Before(m_date, TimeSpan.MaxValue))
                {
                    m_preceeding = eventData;
                    m_preceedingIndex = index;
                    m_preceedingPlace = Place.NONE;
                }
                else if (eventData.m_dateRange.After(m_date, m_gap))
                {
                    m_succeeding = eventData;
                    m_succeedingIndex = index;
                    m_succeedingPlace = Place.GAP;
                }
                else if (eventData.m_dateRange.After(m_date, TimeSpan.MaxValue))
                {
                    m_succeeding = eventData;
                    m_succeedingIndex = index;
                    m_succeedingPlace = Place.NONE;
                }
                else if (eventData.m_dateRange.Exact(m_date) == true)
                {
                    m_succeeding = eventData;
                    m_succeedingIndex = index;
                    m_succeedingPlace = Place.NONE;
                }
                else
                {
                    // A child that matches none of the tests ends the scan without recording
                    // anything.
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Decides the outcome when no child contains the date. If both neighbours are within
            /// the gap, the event joins the preceding one and the succeeding one is to be merged
            /// into it. If only one is within the gap, the event joins that one. If neither is, a
            /// new child is created: before the preceding child if one exists, else after the
            /// succeeding one. The ifs are not chained, so in that last case the BEFORE test runs
            /// after the AFTER test and overrides it.
            /// </summary>
            public Action processEvent(Event newEvent)
            {
                Action action = Action.NONE;

                if (m_preceedingPlace == Place.GAP && m_succeedingPlace == Place.GAP)
                {
                    m_preceeding.placeSubEvent(newEvent);
                    action = Action.REMOVE_SUCCEEDING;
                }
                if (m_preceedingPlace == Place.GAP && m_succeedingPlace != Place.GAP)
                {
                    m_preceeding.placeSubEvent(newEvent);
                    action = Action.NONE;
                }
                if (m_preceedingPlace != Place.GAP && m_succeedingPlace == Place.GAP)
                {
                    m_succeeding.placeSubEvent(newEvent);
                    action = Action.NONE;
                }
                if (m_preceedingPlace == Place.NONE && m_succeedingPlace == Place.NONE)
                {
                    if (m_succeeding != null)
                    {
                        action = Action.CREATE_NEW_AFTER;
                    }
                    if (m_preceeding != null)
                    {
                        action = Action.CREATE_NEW_BEFORE;
                    }
                }

                return action;
            }

            public int getPreceedingIndex()
            {
                return m_preceedingIndex;
            }
            public int getSucceedingIndex()
            {
                return m_succeedingIndex;
            }

            public Event getWithinEvent()
            {
                return m_within;
            }
        }

        public DateTime getDate()
        {
            
            return m_dateRange.getDate();
        }
        
        public String getTitle()
        {
            if (m_countInCollection >= 0)
            {
                return m_title + "-" + m_countInCollection;
            }

            return m_title;
        }
        public void setTitle(String title)
        {
            m_countInCollection = -1;
            m_title = title;
        }

        public String getFilePath()
        {
            return m_filePath;
        }

        public static void ResetInstance()
        {
            Organize.rootEvent.ClearAll();
        }
        public static Event GetInstance()
        {
            return Organize.rootEvent;
        }

        /// <summary>
        /// Empties the subtree bottom-up. The snapshot lets children be removed from the front
        /// while each one is still reachable and can be cleared first.
        /// </summary>
        private void ClearAll()
        {
            Event[] eventCollection = this.ToArray();

            for (int index = 0; index < eventCollection.Length; index++)
            {
                eventCollection[index].ClearAll();
                this.RemoveAt(0);
            }

            if (eventCollection.Length > 0)
            {
                this.Clear();
            }
        }
        
        public void SetFirstPhotoPage(Collection<WpfMediaEventOrganizer.Media.Photo.Photo> firstPhotoPage)
        {
            m_firstPhotoPage = firstPhotoPage;
        }
        public Collection<WpfMediaEventOrganizer.Media.Photo.Photo> GetFirstPhotoPage()
        {
            return m_firstPhotoPage;
        }

        /// <summary>
        /// Depth-first walk that places every leaf with a file into eventRoot and returns the
        /// running progress. percentProgress is split evenly among children, and a childless node
        /// adds its whole share. Example: 100 over two groups of two photos gives 50 per group and
        /// 25 per photo.
        /// </summary>
        public double CopyToNewEventRoot(Event eventRoot, BackgroundWorker worker, double percentProgress, double actualProgress)
        {

            Event[] eventCollection = this.ToArray();

            if (eventCollection.Length == 0)
            {
                actualProgress += percentProgress;
                worker.ReportProgress((int)actualProgress);
                return actualProgress;
            }

            double percentAdd = percentProgress * (1.0 / eventCollection.Length);

            for (int index = 0; index < eventCollection.Length; index++)
            {
                Event eventData = eventCollection[index];
                actualProgress = eventData.CopyToNewEventRoot(eventRoot, worker, percentAdd, actualProgress);
                // Leaves are placed after their own call, so their share is already counted.
                // Groups are not copied; the new root builds its own.
                if (eventData.Count == 0 && eventData.m_filePath != null)
                {
                    eventRoot.placeSubEvent(eventData);
                }
                worker.ReportProgress((int)actualProgress);
            }

            return actualProgress;
        }

        /// <summary>
        /// Replaces this node's children, date, depth, path, gap and title with those of eventRoot;
        /// the root path and number are kept. s_paths is cleared first and rebuilt by addPaths,
        /// which also drops leaves whose files are gone.
        /// </summary>
        public void AddFromNewEventRoot(Event eventRoot)
        {
            Clear();
            s_paths.Clear();

            Event[] eventCollection = eventRoot.ToArray();

            m_dateRange = eventRoot.m_dateRange;
            m_depth = eventRoot.m_depth;
            m_filePath = eventRoot.m_filePath;
            m_subEventGap = eventRoot.m_subEventGap;
            m_title  = eventRoot.m_title;

            for (int index = 0; index < eventCollection.Length; index++)
            {
                this.Add(eventCollection[index]);
            }
            this.addPaths();
        }

        /// <summary>
        /// Numbers child groups 1, 2, 3 in order. Leaves are skipped, and user-titled groups (-1)
        /// get no number. It then re-applies the tables for each group's depth and recurses.
        /// </summary>
        public void addNumbers()
        {
            int x = 1;
            foreach (Event eventData in this)
            {
                if (eventData.Count > 0)
                {
                    if (eventData.m_countInCollection != -1)
                    {
                        eventData.m_countInCollection = x++;
                    }
                    eventData.setDepth(eventData.m_depth);
                    eventData.addNumbers();
                }
            }
        }

        /// <summary>
        /// Registers in s_paths each leaf whose file exists. It removes leaves whose file is
        /// missing or could not be checked, and also removes pathless groups left empty by that.
        /// </summary>
        public void addPaths()
        {
            for (int x = 0; x < this.Count; x++)
            {
                Event eventData = this.Items[x];

                if (eventData.Count == 0)
                {
                    if (eventData.m_filePath != null)
                    {
                        Boolean fileExists = false;
                        try
                        {
                            if (System.IO.File.Exists(eventData.m_filePath))
                            {
                                fileExists = true;
                            }
                            else
                            {
                                fileExists = false;
                            }
                        }
                        catch (Exception)
                        {
                        }

                        if (fileExists == true)
                        {
                            if (Event.s_paths.ContainsKey(eventData.m_filePath) == false)
                            {
                                Event.s_paths.Add(eventData.m_filePath, eventData);
                            }
                        }
                        else
                        {
                            this.RemoveAt(x);
                            // Steps back so the element that moved into this index after RemoveAt
                            // is not skipped.
                            x--;

                            if (Event.s_paths.ContainsKey(eventData.m_filePath) == true)
                            {
                                Event.s_paths.Remove(eventData.m_filePath);
                            }
                        }
                    }
                }
                else
                {
                    eventData.addPaths();
                    // Only pathless groups left empty are removed, since they hold no photo.
                    if (eventData.Count == 0 && eventData.m_filePath == null)
                    {
                        this.RemoveAt(x);
                        x--;
                    }
                }
            }
        }

        /// <summary>
        /// Returns every existing photo path under this node in tree order and caches the list at
        /// each level. The cached list itself is returned. A node's cache is cleared only by its
        /// own placeSubEvent or rejiggleOrphanNodes.
        /// </summary>
        public List<String> addFilePaths()
        {
            if (m_fileNameCollection != null)
            {
                return m_fileNameCollection;
            }
            m_fileNameCollection = new List<string>();

            foreach (Event eventData in this)
            {
                if (eventData.Count == 0)
                {
                    if (eventData.m_filePath != null)
                    {
                        if (System.IO.File.Exists(eventData.m_filePath) == true)
                        {
                            m_fileNameCollection.Add(eventData.m_filePath);
                        }
                    }
                }
                else
                {
                  List<string> fileNames =  eventData.addFilePaths();
                  foreach (string fileName in fileNames)
                  {
                      m_fileNameCollection.Add(fileName);
                  }
                }
            }

            return m_fileNameCollection;
        }

        /// <summary>
        /// True when any group below this node has a user-set title.
        /// </summary>
        public bool checkNonDefaultTitle()
        {
            foreach (Event eventData in this)
            {
                if (eventData.Count > 0 && eventData.m_countInCollection == -1)
                {
                    return true;
                }
                if (eventData.checkNonDefaultTitle())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Always resets the sub-event gap from DEFAULT_GAPS for the depth. The title is reset only
        /// when it is unset or still one of the default titles, so user names survive moves. Depth
        /// must stay below the length of both tables.
        /// </summary>
        private void setDepth(int depth)
        {
            m_depth = depth;
            if (m_title == null || Organize.DEFAULT_TITLE.Contains(m_title))
            {
                m_title = Organize.DEFAULT_TITLE[m_depth];
            }
            m_subEventGap = Organize.DEFAULT_GAPS[m_depth];
        }
        
        public string print()
        {
            String printString = "";

            String toAdd = "[" + m_title + ":" + m_filePath + "] " + m_dateRange.toString("MMM/dd/yyyy");
            // Indents ten spaces per depth level.
            toAdd = toAdd.PadLeft(toAdd.Length + m_depth * 10, ' ');

            printString += toAdd + "\r\n";

            foreach (Event eventData in this)
            {
                printString += eventData.print();
            }

            return printString;
        }
        /// <summary>
        /// leaf nodes with a path need to be split into 2 so links to a maximum depth of event nodes (within max gap of each other), will be surfaced to that depth
        /// </summary>
        public void rejiggleOrphanNodes()
        {
            Event toRejig;

            //reset next because time line has changed
            m_fileNameCollection = null;

            // Enumerating this node while changing only the child is allowed, because this node's
            // own list is not modified.
            foreach (Event eventData in this)
            {
                // Worked example with default gaps {4d, 1d, 0, ...}: a photo under the root (gap
                // 4d) becomes a depth 1 group holding a depth 2 leaf. Recursing, the depth 1 group
                // (gap 1d) turns that leaf into a depth 2 group holding a depth 3 leaf. At depth 2
                // the gap is zero and the leaf stays, so every photo ends under one group per
                // non-zero gap.
                if (eventData.m_filePath != null && m_subEventGap > TimeSpan.Zero)
                {
                    toRejig = new Event(eventData.m_filePath, new DateRange(eventData.m_dateRange));
                    eventData.setDepth(m_depth + 1);
                    toRejig.setDepth(m_depth + 2);
                    eventData.m_filePath = null;
                    eventData.Add(toRejig);
                }
                eventData.rejiggleOrphanNodes();
            }
        }


        /// <summary>
        /// add the event to the current event based on the gap paraemeters
        /// </summary>
        /// <param name="eventToPlace"></param>
        public Event placeSubEvent(Event eventToPlace)
        {
            // Placement uses this node's gap and the date of the event's range.
            EventPlace eventPlace = new EventPlace(eventToPlace.m_dateRange.getDate(), m_subEventGap);

            //reset next because time line has changed
            m_fileNameCollection = null;

            // Registered before placement so that a later scan finds the leaf by its path.
            if (eventToPlace.m_filePath != null)
            {
                if (Event.s_paths.ContainsKey(eventToPlace.m_filePath) == false)
                {
                    Event.s_paths.Add(eventToPlace.m_filePath, eventToPlace);
                }
            }
           
            // The event becomes a child level of this node and picks up that level's default title
            // and gap.
            eventToPlace.setDepth(m_depth + 1);

            //first time any new Event
            if (this.Count == 0)
            {
                // The existing photo then becomes an ordinary child, so the new event is compared
                // against it like any other sibling below.
                if (m_filePath != null)
                {
                    //split model into 2 at leaf nodes accoding to gap parameter
                    Event rejiggle1 = new Event(m_filePath, new DateRange(m_dateRange));
                    rejiggle1.setDepth(m_depth + 1);
                    this.Add(rejiggle1);

                    m_filePath = null;
                }
                else
                {
                    m_dateRange.Merge(eventToPlace.m_dateRange);
                    this.Add(eventToPlace);
                    return null;
                }
            }

            // index tracks each child's position so that EventPlace can report insertion indices.
            int index = 0;
            foreach (Event eventData in this)
            {
                if (eventPlace.checkEvent(eventData, index))
                {
                    break;
                }
                index++;
            }

            // A child containing the date takes the event down one more level, and this node's
            // range grows to include the event.
            Event within = eventPlace.getWithinEvent();
            if (within != null)
            {
                m_dateRange.Merge(eventToPlace.m_dateRange);
                within.placeSubEvent(eventToPlace);
            }
            else
            {
                // NONE means placeSubEvent already ran on a neighbour child; this node's range is
                // not merged in that case.
                EventPlace.Action action = eventPlace.processEvent(eventToPlace);

                if (action == EventPlace.Action.CREATE_NEW_BEFORE)
                {
                    // Inserting at the preceding child's index puts the new child in front of it
                    // and shifts it right.
                    this.Insert(eventPlace.getPreceedingIndex(), eventToPlace);
                }
                else if (action == EventPlace.Action.CREATE_NEW_AFTER)
                {
                    // Puts the new child directly after the last recorded succeeding child.
                    int insertIndex = eventPlace.getSucceedingIndex() + 1;

                    if (insertIndex > (this.Count))
                    {
                        this.Add(eventToPlace);
                    }
                    else
                    {
                        this.Insert(insertIndex, eventToPlace);
                    }
                }
                else if (action == EventPlace.Action.REMOVE_PRECEEDING)
                {
                    int precedingIndex = eventPlace.getPreceedingIndex();
                    Event preceeding = this.ElementAt(precedingIndex);
                    Event succeeding = this.ElementAt(eventPlace.getSucceedingIndex());
                    this.RemoveAt(precedingIndex);
                    rePositionEvents(succeeding, preceeding);
                }
                else if (action == EventPlace.Action.REMOVE_SUCCEEDING)
                {
                    // The new event bridged two neighbours. The succeeding child is removed, and
                    // each of its leaves is placed into the preceding child, which merges the two
                    // groups.
                    int succeedingIndex = eventPlace.getSucceedingIndex();
                    Event succeeding = this.ElementAt(succeedingIndex);
                    Event preceeding = this.ElementAt(eventPlace.getPreceedingIndex());
                    this.RemoveAt(succeedingIndex);
                    rePositionEvents(preceeding, succeeding);
                }

                if (action != EventPlace.Action.NONE)
                {
                    m_dateRange.Merge(eventToPlace.m_dateRange);
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every childless node under eventData and places it into the given node; here
        /// rootEvent is a parameter, not Organize.rootEvent.
        /// </summary>
        private void rePositionEvents(Event rootEvent, Event eventData)
        {
            if (eventData == null)
            {
                return;
            }
            if (eventData.Count == 0)
            {
                rootEvent.placeSubEvent(eventData);
                return;
            }
            foreach (Event childEventData in eventData)
            {
                rePositionEvents(rootEvent, childEventData);
            }
        }

		private ObservableCollection<Event> getSubEvents()
		{
			return this;
		}

        /// <summary>
        /// Date label. A leaf shows its own day. A group's label follows the gap of the level
        /// above: the year for gaps of 365 days or more, the month name for 30 or more, otherwise
        /// its single day or its whole range.
        /// </summary>
        public String DateImageTaken
        {
            get
            {
                if (m_filePath != null)
                {
                    return "[" + m_dateRange.getDate().ToString("MMM/dd/yy") + "] ";
                }
                else
                {
                    string dateString;
                    // The date text depends on the gap of the level above; the root has none and
                    // shows no date.
                    if (this.m_depth == 0)
                    {
                        dateString = "";
                    }
                    else if (Organize.DEFAULT_GAPS[this.m_depth - 1].Days >= 365)
                    {
                        dateString = "[" + m_dateRange.getDate().Year.ToString() + "] ";
                    }
                    else if (Organize.DEFAULT_GAPS[this.m_depth - 1].Days >= 30)
                    {
                        dateString = "[" + System.Globalization.DateTimeFormatInfo.CurrentInfo.MonthNames[(m_dateRange.getDate().Month - 1)] + "] ";
                    }
                    else if (m_dateRange.isRange() == false)
                    {
                        dateString = "[" + m_dateRange.getDate().Date.ToString("MMM/dd/yy") + "] ";
                    }
                    else 
                    {
                        dateString = "[" + m_dateRange.toString("MMM/dd/yy") + "] ";
                    }

                    return dateString;
                }
            }
        }
        /// <summary>
        /// For a leaf, the name is the file name after the last separator. For a group, a user
        /// title is returned as is. Otherwise the root is named OrganizedPictures, and other levels
        /// use the title with a year, month name or number suffix chosen from the gap of the level
        /// above. The number is added only while the title still matches the default for this
        /// depth.
        /// </summary>
        public String Name 
		{ 
			get
			{
                if (m_filePath != null)
                {
                    return m_filePath.Substring(m_filePath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                }
                else if (m_countInCollection == -1)
                {
                    //for intermediate directories that allready have correct name assigned, leave it be..
                    return m_title;
                }
                else
                {
                    string name;
                    if (this.m_depth == 0)
                    {
                        name = "OrganizedPictures";
                    }
                    else if (Organize.DEFAULT_GAPS[this.m_depth - 1].Days >= 365)
                    {
                        name = this.m_title + "-" + m_dateRange.getDate().Year.ToString();
                    }
                    else if (Organize.DEFAULT_GAPS[this.m_depth - 1].Days >= 30)
                    {
                        name = this.m_title + "-" + System.Globalization.DateTimeFormatInfo.CurrentInfo.MonthNames[(m_dateRange.getDate().Month - 1)];
                    }
                    else
                    {
                        name = this.m_title;
						if (m_countInCollection >= 0 && Organize.DEFAULT_TITLE[m_depth] == m_title) //in case user renamed, but order is not default
                        {
                            name += "-" + m_countInCollection;
                        }
                    }
                    return name;
                }
			}
            // Setting a name marks it user-set (-1), which stops numbering and keeps the name
            // through setDepth.
            set
            {
                m_title = value;
                m_countInCollection = -1;
            }
		}
        /// <summary>
        /// True only for a non-empty node whose children are all childless; an empty node gives
        /// false.
        /// </summary>
        private bool noChildren()
        {
			if (this.Count == 0)
			{
				return false;
			}
            foreach (Event eventData in this)
            {
                if (eventData.Count > 0)
                {
                    return false;
                }
            }

        	return true;
        }
        /// <summary>
        /// Nodes whose children are all leaves expose the empty m_blank here, so this property
        /// lists only group levels.
        /// </summary>
        public ObservableCollection<Event> SubEvents
        {
            get
            {
                if (noChildren() == true)
                {
                    return m_blank;
                }
                else
                {
                    return this;
                }
            }
        }

        /// <summary>
        /// Turns a folder path into one file name by replacing the separator and the other
        /// characters Windows forbids in names with '_'; for example C:\Pics becomes C__Pics.
        /// </summary>
        private static String makePathAFilename(String path)
        {
            String cleanPath = path.Replace(Path.DirectorySeparatorChar, '_');
            cleanPath = cleanPath.Replace('\u002f', '_');
            cleanPath = cleanPath.Replace(':', '_');
            cleanPath = cleanPath.Replace('*', '_');
            cleanPath = cleanPath.Replace('?', '_');
            cleanPath = cleanPath.Replace('\"', '_');
            cleanPath = cleanPath.Replace('<', '_');
            cleanPath = cleanPath.Replace('>', '_');
            cleanPath = cleanPath.Replace('|', '_');

            return cleanPath;
        }

        /// <summary>
        /// One save file per scanned root folder, placed in an MEO folder under the user's local
        /// application data.
        /// </summary>
        private static String getEventsFilename(String path)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + "MEO" + Path.DirectorySeparatorChar + "MEO_" +
                    makePathAFilename(path) + ".dat";
        }

        /// <summary>
        /// Nothing is written for a null or empty tree, or for one without a root path. An existing
        /// file for the same folder is overwritten.
        /// </summary>
        public static void Save(Event eventToSave, double gap, bool? useYear, bool? useMonth)
        {
            if (eventToSave == null || eventToSave.Count == 0)
            {
                return;
            }

            string filename = null;
            Stream stream = null;

            if (eventToSave == null || eventToSave.getRootPath() == null)
            {
                return;
            }

            filename = getEventsFilename(eventToSave.getRootPath());

            try
            {
                string path = Path.GetDirectoryName(filename);
                if (Directory.Exists(path) == false)
                {
                    Directory.CreateDirectory(path);
                }

                IFormatter formatter = new BinaryFormatter();
                stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None);
                // The order of these writes is the file format; Load reads the same eight values
                // in the same order.
                formatter.Serialize(stream, eventToSave.VERSION);
                formatter.Serialize(stream, Organize.DEFAULT_GAPS);
                formatter.Serialize(stream, Organize.DEFAULT_TITLE);
                formatter.Serialize(stream, gap);
                formatter.Serialize(stream, useYear);
                formatter.Serialize(stream, useMonth);
                formatter.Serialize(stream, eventToSave);
                formatter.Serialize(stream, s_ignored);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Reads the file that Save wrote for this folder. On any failure the outs become -1, null
        /// and null, and null is returned. Values read before a failure stay applied, because the
        /// gap and title tables and s_ignored are replaced globally as they are read. s_paths is
        /// not rebuilt here; addPaths does that.
        /// </summary>
        public static Event Load(String path, out double gap, out bool? useYear, out bool? useMonth)
        {
            Stream stream = null;
            Event loadEvent = null;
            string filename = getEventsFilename(path);

            try
            {
                IFormatter formatter = new BinaryFormatter();
                stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None);
                int version = (int)formatter.Deserialize(stream);
                Organize.DEFAULT_GAPS = (TimeSpan[])formatter.Deserialize(stream);
                Organize.DEFAULT_TITLE = (String[])formatter.Deserialize(stream);
                gap = (double)formatter.Deserialize(stream);
                useYear = (bool?)formatter.Deserialize(stream);
                useMonth = (bool?)formatter.Deserialize(stream);
                loadEvent = (Event)formatter.Deserialize(stream);
                s_ignored = (HashSet<String>)formatter.Deserialize(stream);
            }
            catch (Exception e)
            {
                gap = -1;
                useYear = null;
                useMonth = null;
                loadEvent = null;
                Console.WriteLine("Error: " + e.Message);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            return loadEvent;
        }
    }
}
