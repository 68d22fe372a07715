/*
 * Wraps a directory and lists its files and subdirectories as observable collections, with each
 * subdirectory wrapped in another explorer so a tree can be opened level by level. Both lists are
 * read from disk the first time they are asked for, and the same collections are returned after
 * that.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;

namespace WpfMediaEventOrganizer.Folder
{
  public class FolderExplorer
  {
    private DirectoryInfo _folder;

    private ObservableCollection<FolderExplorer> _subFolders;
    private ObservableCollection<FileInfo> _files;

    public FolderExplorer()
    {
      // The setter rejects any folder that does not exist. Each child explorer is first built here
      // with the root path and then given its own path.
      this.FullPath = @"c:\";
    }

    public string Name
    {
      get
      {
        return _folder.Name;
      }
    }

    public string FullPath
    {
      get
      {
        return _folder.FullName;
      }
      set
      {
        if (Directory.Exists(value))
          _folder = new DirectoryInfo(value);
        else
          throw new ArgumentException("must exist", "fullPath");
      }
    }

    public ObservableCollection<FileInfo> Files
    {
      get
      {
        // The list is filled only once, so files added or removed on disk after the first read do
        // not show up.
        if (_files == null)
        {
          _files = new ObservableCollection<FileInfo>();
          FileInfo[] files = _folder.GetFiles();
          for (int i = 0; i < files.Length; i++)
          {
            _files.Add(files[i]);
          }
        }
        return _files;
      }
    }

    public ObservableCollection<FolderExplorer> SubFolders
    {
      get
      {
        if (_subFolders == null)
        {
          _subFolders = new ObservableCollection<FolderExplorer>();
          DirectoryInfo[] folders = _folder.GetDirectories();
          for (int i = 0; i < folders.Length; i++)
          {
            FolderExplorer temp = new FolderExplorer();
            temp.FullPath = folders[i].FullName;
            _subFolders.Add(temp);
          }
        }
        return _subFolders;
      }
    }
  }

}
