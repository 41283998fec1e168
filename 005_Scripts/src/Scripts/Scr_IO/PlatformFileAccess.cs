/*
 * Defines the file operations each platform back end must provide, and gives every instance a
 * persistent GameObject carrying a CoroutineHelper. The helper is created in the constructor and
 * destroyed in the finalizer, so its lifetime follows the instance's garbage collection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Peldedex.IO
{
  public abstract class PlatformFileAccess
  {
    protected CoroutineHelper _coroutineManager;


    public PlatformFileAccess()
    {
      // This calls the Unity API, so construction must happen on the main thread. The helper's
      // DontDestroyOnLoad keeps the object across scene loads.
      _coroutineManager = new GameObject("File Access Coroutines").AddComponent<CoroutineHelper>();
    }

    ~PlatformFileAccess()
    {
      Object.Destroy(_coroutineManager.gameObject);
    }

    public abstract void CreateDirectory(string path);

    public abstract void Write(string directory, string fileName, string data);
    public abstract void Write(string directory, string fileName, byte[] data);

    public abstract void Read(string directory, string fileName, UnityAction<bool, string> onReadFinished);
    public abstract void Read(string directory, string fileName, UnityAction<bool, byte[]> onReadFinished);

    public abstract string ReadText(string directory, string fileName);
    public abstract byte[] ReadBytes(string directory, string fileName);

    public abstract void Copy(string directory, string newDirectory, string fileName, string newFileName);

    public abstract void Delete(string directory, string fileName);
    public abstract void DeleteAllFilesInDirectory(string directory);

    public abstract void GetAllFileNamesInDirectory(string directory, bool searchSubDirectories, UnityAction<bool, List<string>> onDirectorySearchComplete);
    public abstract void GetAllDirectoryNamesInDirectory(string directory, UnityAction<bool, List<string>> onDirectorySearchComplete);
  }
}
