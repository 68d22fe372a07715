/*
 * Drives the program's scan, regroup, refresh, save, load, preferences and EXIF code against a
 * temp folder of generated photos, calling it in the order the windows do. The constructor resets
 * the static tables and writes five dated photos: three on 2 and 3 March 2009 in the root, and one
 * on 20 March and one on 1 May in "sub". Each test rebuilds Organize.rootEvent through
 * FindPictures and then checks it by its generated names. Dispose deletes the folder and the saved
 * event files named after it.
 */
using System;
using System.IO;
using WpfMediaEventOrganizer.Folder;
using WpfMediaEventOrganizer.Media.Photo;
using WpfMediaEventOrganizer.Organizer;
using WpfMediaEventOrganizer.Utilities;
using Xunit;

namespace WpfMediaEventOrganizer.Tests
{
    /// <summary>
    /// Each job runs the code that the windows call, in the order they call it.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own fresh folder.
        /// </summary>
        private string m_folder;

        public JobTests()
        {
            // This must run first: the gap and title tables are static, and the regroup test
            // changes DEFAULT_GAPS.
            TestPhotos.Reset();
            m_folder = TestPhotos.NewFolder();
            // With the reset gaps of 4 days per event and 1 day per day, a, b and c form one event
            // of two days. d comes 17 days after c, so it starts a new event, and e starts
            // another.
            TestPhotos.Write(m_folder, "a.jpg", new DateTime(2009, 3, 2, 10, 0, 0));
            TestPhotos.Write(m_folder, "b.jpg", new DateTime(2009, 3, 2, 12, 0, 0));
            TestPhotos.Write(m_folder, "c.jpg", new DateTime(2009, 3, 3, 9, 0, 0));
            TestPhotos.Write(Path.Combine(m_folder, "sub"), "d.jpg", new DateTime(2009, 3, 20, 9, 0, 0));
            TestPhotos.Write(Path.Combine(m_folder, "sub"), "e.jpg", new DateTime(2009, 5, 1, 9, 0, 0));
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
            // Removes any .dat file whose name ends with this folder's name, so events saved by
            // the rename test do not pile up.
            string saved = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MEO");
            if (Directory.Exists(saved))
            {
                foreach (string file in Directory.GetFiles(saved, "*" + Path.GetFileName(m_folder) + ".dat"))
                {
                    File.Delete(file);
                }
            }
        }

        // Window1.findEvents(false) with no saved events, then its worker and completion.
        private void FindPictures()
        {
            // false makes loadFolders scan every photo. finishCopyToNewEventRoot then makes its
            // result the tree that the assertions read through Organize.rootEvent.
            Event.ResetInstance();
            Organize.rootEvent.setRootPath(m_folder);
            Organize.resetTitle();
            Event found = RecurseFolders.loadFolders(false, m_folder, TestPhotos.Worker(), 100.0);
            RecurseFolders.finishCopyToNewEventRoot(found);
        }

        [Fact]
        public void FindPicturesGroupsPhotosIntoEventsAndDays()
        {
            // Neither file yields a date, so both go to s_ignored, and s_paths counts only the
            // five dated photos.
            string noDate = TestPhotos.Write(m_folder, "nodate.jpg", null);
            string broken = Path.Combine(m_folder, "broken.jpg");
            File.WriteAllText(broken, "not a picture");

            FindPictures();

            Assert.Equal("Event-1(Day-1(a.jpg b.jpg) Day-2(c.jpg)) Event-2(Day-1(d.jpg)) Event-3(Day-1(e.jpg))",
                TestPhotos.Describe(Organize.rootEvent));
            Assert.Contains(noDate, Event.s_ignored);
            Assert.Contains(broken, Event.s_ignored);
            Assert.Equal(5, Event.s_paths.Count);
            // The tree's root item shows the root event, which has no date.
            Assert.Equal("", Organize.rootEvent.DateImageTaken);
            // A folder that does not exist gives null, not an exception.
            Assert.Null(RecurseFolders.loadFolders(false, Path.Combine(m_folder, "missing"), TestPhotos.Worker(), 100.0));
        }

        [Fact]
        public void EventGapWithYearAndMonthRegroupsThePhotos()
        {
            FindPictures();

            // Window1.reCompute(7) with both boxes checked: setEventGaps, then the worker.
            Organize.DEFAULT_GAPS[0] = TimeSpan.FromDays(365);
            Organize.DEFAULT_GAPS[1] = TimeSpan.FromDays(30);
            Organize.DEFAULT_GAPS[2] = TimeSpan.FromDays(7);
            Organize.DEFAULT_GAPS[3] = TimeSpan.FromDays(1);
            Organize.DEFAULT_GAPS[4] = TimeSpan.Zero;
            Organize.resetTitle();
            Event regrouped = RecurseFolders.copyToNewEventRoot(null, TestPhotos.Worker());
            RecurseFolders.finishCopyToNewEventRoot(regrouped);

            Assert.Equal("Year-2009(Month-March(Event-1(Day-1(a.jpg b.jpg) Day-2(c.jpg)) Event-2(Day-1(d.jpg)))"
                + " Month-May(Event-1(Day-1(e.jpg))))", TestPhotos.Describe(Organize.rootEvent));
            Assert.Equal(m_folder, Organize.rootEvent.getRootPath());
        }

        [Fact]
        public void RefreshPlacesNewPhotosAndDropsDeletedOnes()
        {
            // The file is ignored at the first scan. It stays ignored and uncounted after it is
            // rewritten with a date.
            string noDate = TestPhotos.Write(m_folder, "nodate.jpg", null);
            FindPictures();
            TestPhotos.Write(Path.Combine(m_folder, "sub"), "g.jpg", new DateTime(2009, 3, 4, 9, 0, 0));
            File.Delete(Path.Combine(m_folder, "c.jpg"));
            // An ignored file is not opened again, even once it has a date.
            TestPhotos.Write(m_folder, "nodate.jpg", new DateTime(2009, 3, 2, 11, 0, 0));

            // Window1.findEvents(true), its worker, then its completion.
            Organize.resetTitle();
            // true returns only photos not seen before, here g.jpg. It is placed by date into the
            // first event, whose c.jpg is deleted, so s_paths still holds five: a, b, d, e and g.
            Event newEvents = RecurseFolders.loadFolders(true, m_folder, TestPhotos.Worker(), 100.0);
            Assert.Equal("g.jpg", TestPhotos.Describe(newEvents));
            foreach (Event newEvent in newEvents)
            {
                Organize.rootEvent.placeSubEvent(newEvent);
            }
            Organize.rootEvent.rejiggleOrphanNodes();
            Organize.rootEvent.addNumbers();
            // The tree view hears that the day of the deleted photo is gone.
            bool removed = false;
            // The handler is added before addPaths because that call drops the day left empty by
            // deleting c.jpg.
            Organize.rootEvent[0].CollectionChanged += delegate { removed = true; };
            Organize.rootEvent.addPaths();

            Assert.True(removed);
            Assert.Equal(new string[] { "a.jpg b.jpg g.jpg", "d.jpg", "e.jpg" }, new string[] {
                TestPhotos.PhotoNames(Organize.rootEvent[0]), TestPhotos.PhotoNames(Organize.rootEvent[1]),
                TestPhotos.PhotoNames(Organize.rootEvent[2]) });
            Assert.Equal(5, Event.s_paths.Count);
            Assert.Contains(noDate, Event.s_ignored);
        }

        [Fact]
        public void RenamedEventKeepsItsNameThroughSaveAndRevert()
        {
            FindPictures();
            // Right after a scan every name is generated, so this is false until one is renamed.
            Assert.False(Organize.rootEvent.checkNonDefaultTitle());

            // The tree's text box pushes the new name; Save events, then another edit, then Revert.
            Organize.rootEvent[1].Name = "Holiday";
            Assert.True(Organize.rootEvent.checkNonDefaultTitle());
            // 7.0, true and false come back from Load as gap, addYear and addMonth. The later edit
            // is not saved, so Load restores "Holiday", and the third event is numbered Event-2.
            Event.Save(Organize.rootEvent, 7.0, true, false);
            Organize.rootEvent[1].Name = "Not saved";

            double gap;
            bool? addYear;
            bool? addMonth;
            Event loaded = Event.Load(m_folder, out gap, out addYear, out addMonth);
            RecurseFolders.finishCopyToNewEventRoot(loaded);

            Assert.Equal("Event-1(Day-1(a.jpg b.jpg) Day-2(c.jpg)) Holiday(Day-1(d.jpg)) Event-2(Day-1(e.jpg))",
                TestPhotos.Describe(Organize.rootEvent));
            Assert.Equal(7.0, gap);
            Assert.True(addYear);
            Assert.False(addMonth);

            // For a folder with no saved events, Load returns null and sets gap to -1.
            Assert.Null(Event.Load(Path.Combine(m_folder, "never saved"), out gap, out addYear, out addMonth));
            Assert.Equal(-1, gap);
        }

        [Fact]
        public void PreferencesKeepTheFolder()
        {
            // The MEO subfolder does not exist yet, so loading it back shows that Save created it.
            string fileName = Path.Combine(m_folder, "MEO", "MEOProgramData.mad");
            ProgramData programData = new ProgramData();
            programData.m_propertyBag["DirectoryPathTextBox"] = m_folder;
            // A null value reads back as null, and a missing file loads as null.
            programData.m_propertyBag["Unset"] = null;
            programData.Save(fileName);

            ProgramData loaded = ProgramData.Load(fileName);

            Assert.Equal(m_folder, loaded.m_propertyBag["DirectoryPathTextBox"]);
            Assert.Null(loaded.m_propertyBag["Unset"]);
            Assert.Null(ProgramData.Load(Path.Combine(m_folder, "missing.mad")));

            // A bare file name is saved in the current folder.
            string current = Directory.GetCurrentDirectory();
            // The old directory is restored before the assertion runs, so nothing is left working
            // inside the folder that Dispose deletes.
            Directory.SetCurrentDirectory(m_folder);
            programData.Save("MEOProgramData.mad");
            Directory.SetCurrentDirectory(current);
            Assert.True(File.Exists(Path.Combine(m_folder, "MEOProgramData.mad")));
        }

        [Fact]
        public void ExifDateTakenIsReadFromTheJpeg()
        {
            Uri dated = new Uri(Path.Combine(m_folder, "a.jpg"));
            // This photo has no APP1 segment, so DateImageTaken returns null instead of throwing.
            Uri undated = new Uri(TestPhotos.Write(m_folder, "nodate.jpg", null));

            Assert.Equal(new DateTime(2009, 3, 2, 10, 0, 0), new ExifMetadata(dated).DateImageTaken);
            Assert.Null(new ExifMetadata(undated).DateImageTaken);
        }
    }
}
