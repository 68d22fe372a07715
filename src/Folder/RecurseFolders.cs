/*
 * Builds a tree of date-grouped events from the .jpg files under a folder, and rebuilds the global
 * tree after the gap settings change, reporting progress through a BackgroundWorker. loadFolders
 * creates a root that covers all dates and walks the folders depth-first with recurseFolders. For
 * each photo, recurseFolders reads the EXIF date and places it into the tree; on a rescan it only
 * appends files not yet in Event.s_paths. Progress is kept in the shared static
 * actualpercentprogress, so only one walk should run at a time. copyToNewEventRoot re-places the
 * leaves of Organize.rootEvent into a fresh root, and finishCopyToNewEventRoot must then be called
 * to move that result back.
 */
using System;
using System.IO;
using WpfMediaEventOrganizer.Organizer;
using WpfMediaEventOrganizer.Media.Photo;
using System.ComponentModel;

namespace WpfMediaEventOrganizer.Folder
{
    public class RecurseFolders
    {
        /// <summary>
        /// Running percentage shared by every level of the recursion; each level adds its share to
        /// it and reports the truncated integer.
        /// </summary>
        public static double actualpercentprogress = 0;
        
		/// <summary>
		/// Returns null when the folder does not exist. Otherwise it returns the root even when the
		/// walk threw, so a partly filled tree can come back. Only a full scan (rescan false)
		/// pushes leaves down through rejiggleOrphanNodes and stores the scanned folder as the root
		/// path.
		/// </summary>
		public static Event loadFolders(bool rescan, String path, BackgroundWorker worker, double percentProgress)
        {
            Event eventData;

            if (Directory.Exists(path) == false)
            {
                return null;
            }

            eventData = new Event(null, new DateRange(DateTime.MinValue, DateTime.MaxValue));

            try
            {
                // Titles are rebuilt from the current gap table before any event is placed,
                // because placing an event sets its default title from DEFAULT_TITLE by depth.
                Organize.resetTitle();
                recurseFolders(rescan, eventData, path, worker, percentProgress);
                if (rescan == false)
                {
                    eventData.rejiggleOrphanNodes();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }

            if (rescan == false)
            {
                eventData.setRootPath(path);
            }

            return eventData;
        }

        /// <summary>
        /// percentProgress is the share of the whole bar that this folder owns. It is split evenly
        /// between the folder's files and subfolders, and each subfolder passes its slice down. The
        /// early returns on cancellation skip addNumbers for that level.
        /// </summary>
        private static void recurseFolders(bool rescan, Event eventData, String path, BackgroundWorker worker, double percentProgress)
        {
            String[] fileNames = new String[0];
            String[] subFolders = new String[0];

            try
            {
                // A failed listing leaves the empty array, so the folder is treated as having no
                // files and the walk is not aborted.
                fileNames = Directory.GetFiles(path, "*.jpg");
            }
            catch (Exception e)
            {
                worker.ReportProgress((int)actualpercentprogress, "Error processing: " + e.Message);
            }

            try
            {
                subFolders = Directory.GetDirectories(path);
            }
            catch (Exception e)
            {
                worker.ReportProgress((int)actualpercentprogress, "Error processing: " + e.Message);
            }

            // Only the top-level call passes 100, so the shared static counter is reset there,
            // before anything is reported; deeper calls keep adding to it.
            if (percentProgress == 100)
            {
                actualpercentprogress = 0;
            }

            double total = fileNames.Length + subFolders.Length;

            // An empty folder, or one whose listings both failed, still consumes its full share so
            // that the shares keep adding up.
            if (total == 0)
            {
                actualpercentprogress += percentProgress;
                worker.ReportProgress((int)actualpercentprogress, "Processing " + path);
                return;
            }

            worker.ReportProgress((int)actualpercentprogress, "Processing " + path);
            // Example: a top-level folder with 3 photos and 1 subfolder gives percentAdd = 100 / 4
            // = 25. Each photo adds 25, and the subfolder divides its 25 among its own entries.
            double percentAdd = percentProgress * (1.0 / total);

            foreach (String fileName in fileNames)
            {
                if (worker.CancellationPending)
                {
                    return;
                }

                try
                {
                    Event leafEventData = null;
                    bool shortCircuitToPotentialDays = false;

                    // Files that are already ignored skip the progress increment below, through
                    // continue.
                    if (Event.s_ignored.Contains(fileName))
                    {
                        continue;
                    }

                    // A known path reuses the existing leaf; on a rescan this means the file is
                    // already in the tree and is not added again.
                    if (Event.s_paths.ContainsKey(fileName))
                    {
                        leafEventData = Event.s_paths[fileName];
                        shortCircuitToPotentialDays = true;
                    }
                    if (leafEventData == null)
                    {
                        ExifMetadata exif = new ExifMetadata(new Uri(fileName));
                        DateTime? dateTaken = exif.DateImageTaken;
                        if (dateTaken.HasValue == true)
                        {
                            leafEventData = new Event(fileName, new DateRange(dateTaken.Value));
                        }
                        else
                        {
                            // Photos without an EXIF date are recorded in s_ignored, so later
                            // scans skip them without reading the file again.
                            Event.s_ignored.Add(fileName);
                        }
                    }

                    if (leafEventData != null)
                    {
                        // A rescan appends new leaves directly to the root without gap placement;
                        // a full scan places them by date through placeSubEvent.
                        if (rescan == true)
                        {
                            if (shortCircuitToPotentialDays == false)
                            {
                                eventData.Add(leafEventData);
                            }
                        }
                        else
                        {
                            eventData.placeSubEvent(leafEventData);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure while reading or placing a file marks that file as ignored
                    // instead of stopping the walk.
                    Event.s_ignored.Add(fileName);
                }

                actualpercentprogress += percentAdd;
                worker.ReportProgress((int)actualpercentprogress, "Processed " + fileName);
            }

            foreach (String subFolder in subFolders)
            {
                if (worker.CancellationPending)
                {
                    return;
                }

                recurseFolders(rescan, eventData, subFolder, worker, percentAdd);
            }

            eventData.addNumbers();
        }

        /// <summary>
        /// Builds a fresh root and re-places every leaf of Organize.rootEvent into it, so the
        /// current gap table regroups them. Returns null when a root is passed in. The same leaf
        /// objects are referenced from both trees until finishCopyToNewEventRoot replaces the old
        /// contents.
        /// </summary>
        public static Event copyToNewEventRoot(Event eventRoot, BackgroundWorker worker)
        {
            
            if (eventRoot == null)
            {
                eventRoot = new Event(null, new DateRange(DateTime.MinValue, DateTime.MaxValue));

                Organize.rootEvent.CopyToNewEventRoot(eventRoot, worker, 100, 0);
                eventRoot.setRootPath(Organize.rootEvent.getRootPath());

                return eventRoot;
            }

            return null;
        }

        /// <summary>
        /// Completes a copy. Titles are refreshed for the current gaps, and the new root's children
        /// replace those of Organize.rootEvent while s_paths is rebuilt. After that, leaves are
        /// pushed down and groups are renumbered on the final shape of the tree.
        /// </summary>
        public static void finishCopyToNewEventRoot(Event eventRoot)
        {
            Organize.resetTitle();
            Organize.rootEvent.setRootPath(eventRoot.getRootPath());
            Organize.rootEvent.AddFromNewEventRoot(eventRoot);
            Organize.rootEvent.rejiggleOrphanNodes();
            Organize.rootEvent.addNumbers();
        }
    }
}
