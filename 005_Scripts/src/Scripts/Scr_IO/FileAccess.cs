/*
 * Implements the platform file operations directly on System.IO for the local file system. Every
 * path is built by joining directory and file name with plain concatenation, so callers must end
 * directory with a separator. The callback-style Read and listing methods finish synchronously and
 * invoke their callback before returning, passing false and null when the file or directory is
 * missing. Writes first create any missing directory and file, then overwrite, retrying once after
 * clearing file attributes when access is denied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Peldedex.Logs;
using UnityEngine.Events;

namespace Peldedex.IO
{
  public class FileAccess : PlatformFileAccess
  {
    public override void CreateDirectory(string path)
    {
      if (Directory.Exists(path))
        return;

      Directory.CreateDirectory(path);
    }

    public override void Write(string directory, string fileName, string data)
    {
      // Overwrite the existing file.
      string filePath = directory + fileName;
      // A missing directory is created here because WriteAllText would throw for it; the file
      // contents are then replaced wholesale.
      if (!File.Exists(filePath))
      {
        if (!Directory.Exists(directory))
          Directory.CreateDirectory(directory);

        File.Create(filePath).Close();
      }

      try
      {
        File.WriteAllText(filePath, data);
      }
      catch (UnauthorizedAccessException e)
      {
        // An access error, such as one caused by a read-only attribute, gets one retry after
        // attributes are reset to Normal. If that retry also fails, only the first error's message
        // is logged and nothing is thrown. Other exception types propagate to the caller.
        try
        {
          File.SetAttributes(filePath, FileAttributes.Normal);
          File.WriteAllText(filePath, data);
        }
        catch (System.Exception)
        {
          Log.PostError(e.Message);
        }
      }
    }

    /// <summary>
    /// Byte-array counterpart of the text Write above, with the same directory creation, overwrite
    /// and single retry.
    /// </summary>
    public override void Write(string directory, string fileName, byte[] data)
    {
      // Overwrite the existing file.
      string filePath = directory + fileName;
      if (!File.Exists(filePath))
      {
        if (!Directory.Exists(directory))
          Directory.CreateDirectory(directory);

        File.Create(filePath).Close();
      }

      try
      {
        File.WriteAllBytes(filePath, data);
      }
      catch (UnauthorizedAccessException e)
      {
        try
        {
          File.SetAttributes(filePath, FileAttributes.Normal);
          File.WriteAllBytes(filePath, data);
        }
        catch (System.Exception)
        {
          Log.PostError(e.Message);
        }
      }
    }

    /// <summary>
    /// A missing file is reported as (false, null). Read errors on an existing file are not caught,
    /// so they propagate and the callback never runs.
    /// </summary>
    public override void Read(string directory, string fileName, UnityAction<bool,string> onReadFinished)
    {
      string filePath = directory + fileName;
      if (!File.Exists(filePath))
      {
        onReadFinished?.Invoke(false, null);
        return;
      }

      string data = File.ReadAllText(filePath);
      onReadFinished?.Invoke(true, data);
    }

    public override void Read(string directory, string fileName, UnityAction<bool,byte[]> onReadFinished)
    {
      string filePath = directory + fileName;
      if (!File.Exists(filePath))
      {
        onReadFinished?.Invoke(false, null);
        return;
      }

      byte[] data = File.ReadAllBytes(filePath);
      onReadFinished?.Invoke(true, data);
    }

    /// <summary>
    /// Returns an empty string for a missing file, whereas ReadBytes returns null.
    /// </summary>
    public override string ReadText(string directory, string fileName)
    {
      string filePath = directory + fileName;
      if (!File.Exists(filePath))
        return string.Empty;

      return File.ReadAllText(filePath);
    }

    public override byte[] ReadBytes(string directory, string fileName)
    {
      string filePath = directory + fileName;
      if (!File.Exists(filePath))
        return null;

      return File.ReadAllBytes(filePath);
    }

    public override void Copy(string directory, string newDirectory, string fileName, string newFileName)
    {
      string originalPath = directory + fileName;
      string copyPath = newDirectory + newFileName;
      // File.Copy is called without overwrite, so it throws if the target already exists. The
      // target directory is not created.
      File.Copy(originalPath, copyPath);
    }

    public override void Delete(string directory, string fileName)
    {
      string filePath = directory + fileName;
      if (!File.Exists(filePath))
        return;

      File.Delete(filePath);
    }

    /// <summary>
    /// Deletes each top-level file, then removes the directory itself recursively, taking
    /// subfolders and their contents with it. A missing directory makes GetFiles throw.
    /// </summary>
    public override void DeleteAllFilesInDirectory(string directory)
    {
      DirectoryInfo info = new DirectoryInfo(directory);
      FileInfo[] files = info.GetFiles();

      foreach (FileInfo file in files)
        File.Delete(file.FullName);

      Directory.Delete(info.FullName, true);
    }

    /// <summary>
    /// Collects bare file names, not paths, from the directory and, if asked, from its immediate
    /// subdirectories only. The same name found in two folders appears twice.
    /// </summary>
    public override void GetAllFileNamesInDirectory(string directory, bool searchSubDirectories, UnityAction<bool, List<string>> onDirectorySearchComplete)
    {
      if (!Directory.Exists(directory))
      {
        onDirectorySearchComplete?.Invoke(false, null);
        return;
      }

      DirectoryInfo info = new DirectoryInfo(directory);
      FileInfo[] files = info.GetFiles();
      
      List<string> fileNames = new List<string>();
      foreach (FileInfo file in files)
        fileNames.Add(file.Name);

      if (searchSubDirectories)
      {
        DirectoryInfo[] subDirectories = info.GetDirectories();
        foreach (DirectoryInfo subDirectory in subDirectories)
        {
          FileInfo[] subFiles = subDirectory.GetFiles();
          foreach (FileInfo file in subFiles)
            fileNames.Add(file.Name);
        }
      }

      onDirectorySearchComplete?.Invoke(true, fileNames);
    }

    public override void GetAllDirectoryNamesInDirectory(string directory, UnityAction<bool, List<string>> onDirectorySearchComplete)
    {
      if (!Directory.Exists(directory))
      {
        onDirectorySearchComplete?.Invoke(false, null);
        return;
      }

      string[] directoryNames = Directory.GetDirectories(directory);
      if (directoryNames == null)
      {
        onDirectorySearchComplete?.Invoke(false, null);
        return;
      }

      List<string> directoryList = new List<string>(directoryNames.Length);
      foreach (string newDir in directoryNames)
      {
        // Strips the first occurrence of directory from each full path, so "Saves/" with
        // "Saves/Slot1" gives "Slot1". Without a trailing separator on directory, the result keeps
        // a leading one.
        directoryList.Add(newDir.Remove(newDir.IndexOf(directory), directory.Length));
      }

      onDirectorySearchComplete?.Invoke(true, directoryList);
    }

    public static char[] GetInvalidFileNameChars()
    {
      return Path.GetInvalidFileNameChars();
    }
  }
}
