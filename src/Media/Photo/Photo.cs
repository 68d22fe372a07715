/*
 * Loads JPEG photos into an observable collection, each as a decoded frame with a thumbnail and
 * EXIF metadata. PhotoCollection works in one of two ways. Setting Directory or Path calls Update,
 * which clears the collection and fills it at once with every .jpg in that folder. AddPhotos
 * instead takes a list of file names and splits it into pages of MAX_PHOTOS. LoadPhotos, NextPage,
 * PrevPage and SetPage build a page without showing it, and ApplyPhotos or LoadPage copies that
 * page into the visible collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using WpfMediaEventOrganizer.Media.Photo;

namespace WpfMediaEventOrganizer.Media.Photo
{
    public class Photo
    {
        private string _path;
        private Uri _source;
        private BitmapFrame _image;
        private ExifMetadata _metadata;

        public Photo(string path)
        {
            _path = path;
            // The Uri constructor needs an absolute path. A relative one throws
            // UriFormatException, which LoadPhotos catches and skips.
            _source = new Uri(path);

            _image = BitmapFrame.Create(_source);
            // A file with no embedded thumbnail gets one built by getThumbnail, and a new frame is
            // made from the original with that thumbnail attached.
            if (_image.Thumbnail == null)
               _image = BitmapFrame.Create(_image, getThumbnail(_image));

            _metadata = new ExifMetadata(_source); 
        }

        private BitmapSource getThumbnail(BitmapFrame frame)
        {
            
            TransformedBitmap transformedBmp = new TransformedBitmap();
            transformedBmp.BeginInit();
            transformedBmp.Source = frame;
            
            // new height/width
            double oldHeight, oldWidth;
            int newHeight, newWidth;
            oldWidth = frame.PixelWidth;
            oldHeight = frame.PixelHeight;

            newHeight = 240;

            // The width keeps the aspect ratio, using integer division. For example, 4000x3000
            // gives 4000*240/3000 = 320, so scaleX = 320/4000 = 0.08 and scaleY = 240/3000 = 0.08.
            newWidth = frame.PixelWidth * newHeight / frame.PixelHeight;

            double scaleX, scaleY;
            scaleX = (double)newWidth / oldWidth;
            scaleY = (double)newHeight / oldHeight;

            // Create a TransformGroup
            TransformGroup tg = new TransformGroup();
            tg.Children.Add(new ScaleTransform(scaleX, scaleY));
            transformedBmp.Transform = tg;
            transformedBmp.EndInit();
            
            WriteableBitmap retValue = null;
            try
            {
                // Freezing makes the bitmap read-only so it can be shared across threads. If the
                // copy fails, the method returns null.
                retValue = new WriteableBitmap(transformedBmp);
                retValue.Freeze();
            } 
            catch (Exception)
            {
            }
            
            return retValue;
        }

        public override string ToString()
        {
            return _source.ToString();
        }

        /// <summary>
        /// Returns the path exactly as it was passed in. ToString returns the Uri form instead.
        /// </summary>
        public string Source
        {
            get
            {
                return _path;
            }
        }

        public BitmapFrame Image
        {
            set
            {
                _image = value;
            }
            get
            {
                return _image;
            }
        }

        public ExifMetadata Metadata
        {
            get
            {
                return _metadata;
            }
        }
    }

    public class PhotoCollection : ObservableCollection<Photo>
    {
        // maximum photos to display per set
        public const int MAX_PHOTOS = 19;

        /// <summary>
        /// The file names given to AddPhotos. This is null until AddPhotos is called, and until
        /// then LoadPhotos returns an empty page.
        /// </summary>
        private List<string> m_allPhotos;
        private int m_currentPage;
        private int m_maxPages;
        /// <summary>
        /// The last page built by LoadPhotos. It stays hidden until ApplyPhotos copies it in, and
        /// it is null until LoadPhotos has run.
        /// </summary>
        private Collection<Photo> m_unappliedCollection;

        // Directory contents aggregated in a "PhotoCollection":
        private DirectoryInfo _directory;
            
        /// <summary>
        /// Leaves _directory null, so Path or Directory must be set before Path is read.
        /// </summary>
        public PhotoCollection()
        {
        }

        public PhotoCollection(string path)
            : this(new DirectoryInfo(path))
        {
        }
            

        /// <summary>
        /// The folder is loaded right away. A missing folder shows a message and leaves the
        /// collection empty.
        /// </summary>
        public PhotoCollection(DirectoryInfo directory)
        {
            _directory = directory;
            Update();
        }

        public string Path
        {
            get
            {
                return _directory.FullName;
            }
            set 
            {
                _directory = new DirectoryInfo(value);
                Update();
            }
        }
    
    

        public DirectoryInfo Directory
        {
            get 
            {
                return _directory; 
            }
            set 
            { 
                _directory = value; 
                Update(); 
            }
        }

        public int GetCurrentPage()
        {
            return m_currentPage;
        }

        public int MaxPages()
        {
            return m_maxPages;
        }
        // goes directly to a page
        public Collection<Photo> SetPage(int page)
        {
            // A page outside the range returns null and leaves the current page as it was.
            if (page >= 0 && page < m_maxPages)
            {
                m_currentPage = page;
                return LoadPhotos(m_currentPage);
            }
            return null;
        }
        // next page
        public int NextPage()
        {
            // The loaded page only becomes visible after ApplyPhotos. For example, 45 names give 3
            // pages, and calling this on page 2 just returns 2.
            if (m_currentPage < m_maxPages - 1)
            {
                m_currentPage += 1;
                LoadPhotos(m_currentPage);
            }
            return m_currentPage;
        }
        // previous page
        public int PrevPage()
        {
            if (m_currentPage > 0)
            {
                m_currentPage -= 1;
                LoadPhotos(m_currentPage);
            }
            return m_currentPage;
        }

        // loads a certain number of photos into a collection
        public Collection<Photo> LoadPhotos(int page)
        {
            Collection<Photo> photos = new Collection<Photo>();

            if (m_allPhotos == null)
                return photos;

            List<string> items = m_allPhotos;
            // Page p covers indexes p*19 up to (p+1)*19-1. For example, page 1 covers entries 19
            // to 37.
            for (int i = page*MAX_PHOTOS; i < items.Count; i++)
            {
                // just stop if we are going over the range
                if (i >= (page + 1) * MAX_PHOTOS)
                    break;

                try
                {
                    // add the photo
                    Photo myPhoto = new Photo(items[i]);
                    photos.Add(myPhoto);
                }
                catch (DirectoryNotFoundException)
                {
                    // A missing directory is reported, and the loop goes on with the next file.
                    System.Windows.MessageBox.Show("No Such Directory");
                }                
                catch (Exception)
                {
                    // A file that can't be read or decoded is left off the page.
                }
            }

            // keep the list so we can apply later
            m_unappliedCollection = photos;
            return photos;
        }
        public void LoadPage(Collection<Photo> firstPhotoPage)
        {
            // The clear and each add raise their own change notifications, so bound views redraw
            // while the page is copied in.
            this.Clear();

            foreach (Photo photo in firstPhotoPage)
            {
                this.Add(photo);
            }
        }

        /// <summary>
        /// Adds a photo set to the collection
        /// </summary>
        /// <param name="photos">collection of photo filenames</param>
        public Collection<Photo> AddPhotos(List<string> photos)
        {
            m_allPhotos = photos;
            // An empty list gives 0 pages, so SetPage then turns down every page number.
            m_maxPages = m_currentPage = 0;

            // Page count rounds up, so the last page takes the rest: 45 photos give 3 pages.
            m_maxPages = (photos.Count + MAX_PHOTOS - 1) / MAX_PHOTOS;

            // The first page is built but not shown. The caller must pass it to LoadPage or call
            // ApplyPhotos.
            return LoadPhotos(0);
        }

        public void ApplyPhotos()
        {
            LoadPage(m_unappliedCollection);
        }
        /// <summary>
        /// Loads all jpg photos of the current directory into the photo collection
        /// </summary>
        private void Update()
        {
            // clear out the current collection
            this.Clear();

            try
            {
                // Only .jpg files at the top level are read. An error other than a missing folder,
                // such as a file that fails to decode, leaves the loop and reaches the caller, and
                // the photos already added stay in the collection.
                foreach (var fi in _directory.GetFiles("*.jpg"))
                {
                    Photo jpgFile = new Photo(fi.FullName);
                    this.Add(jpgFile);
                }
            }
            catch (DirectoryNotFoundException)
            {
                // Reports the missing folder, and the collection stays empty because it was
                // cleared above.
                System.Windows.MessageBox.Show("No Such Directory");
            }    
        }
    }
}
