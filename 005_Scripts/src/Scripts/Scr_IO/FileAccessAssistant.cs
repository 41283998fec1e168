/*
 * Static entry point that forwards every file operation to a single PlatformFileAccess instance.
 * It also supplies the culture and separator characters used by the save format. Initialize must
 * run before any forwarding call, because the instance field is null until then. The two utilities
 * convert between strings and byte arrays.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine.Events;

namespace Peldedex.IO
{
  public static class FileAccessAssistant
  {
    #region Data Members
    /// <summary>
    /// Null until Initialize runs. Each Initialize call replaces it with a new FileAccess, which
    /// also creates a new coroutine helper GameObject.
    /// </summary>
    private static PlatformFileAccess _fileAccess;
    public static CultureInfo DefaultCultureInfo { get { return _serializationCultureInfo; } }
    /// <summary>
    /// A fixed culture keeps number formatting, such as the decimal point in floats, the same on
    /// every machine for both saving and loading.
    /// </summary>
    private static CultureInfo _serializationCultureInfo = new CultureInfo("en-GB");
    
    // Random Markers
    public const char IDENTIFIER_SEPARATOR = '>';
    /// <summary>
    /// SaveData splits its format on these separators and on LINE_SEPARATOR, so keys and values
    /// must not contain them.
    /// </summary>
    public const char VARIABLE_SEPARATOR = ';';
    public const char VECTOR_SEPARATOR = '|';
    public const char LINE_SEPARATOR = '\n';
    public const char CLASS_SEPARATOR = '%';
    public const char LINE_ENDING = '\r';
    #endregion


    #region Public Interface
    public static void Initialize()
    {
      _fileAccess = new FileAccess();
    }

    public static void CreateDirectory(string path)
    {
      _fileAccess.CreateDirectory(path);
    }

    public static void Write(string directory, string fileName, string data)
    {
      _fileAccess.Write(directory, fileName, data);
    }
    
    public static void Write(string directory, string fileName, byte[] data)
    {
      _fileAccess.Write(directory, fileName, data);
    }

    public static void Read(string directory, string fileName, UnityAction<bool,string> onReadFinished)
    {
      _fileAccess.Read(directory, fileName, onReadFinished);
    }
    
    public static void Read(string directory, string fileName, UnityAction<bool,byte[]> onReadFinished)
    {
      _fileAccess.Read(directory, fileName, onReadFinished);
    }

    public static string ReadText(string directory, string fileName)
    {
      return _fileAccess.ReadText(directory, fileName);
    }

    public static byte[] ReadBytes(string directory, string fileName)
    {
      return _fileAccess.ReadBytes(directory, fileName);
    }
    
    public static void Copy(string directory, string newDirectory, string fileName, string newFileName)
    {
      _fileAccess.Copy(directory, newDirectory, fileName, newFileName);
    }

    public static void Delete(string directory, string fileName)
    {
      _fileAccess.Delete(directory, fileName);
    }

    public static void DeleteAllFilesInDirectory(string directory)
    {
      _fileAccess.DeleteAllFilesInDirectory(directory);
    }

    public static void GetAllFileNamesInDirectory(string directory, bool searchSubDirectories, UnityAction<bool, List<string>> onDirectorySearchComplete)
    {
      _fileAccess.GetAllFileNamesInDirectory(directory, searchSubDirectories, onDirectorySearchComplete);
    }

    public static void GetAllDirectoryNamesInDirectory(string directory, UnityAction<bool, List<string>> onDirectorySearchComplete)
    {
      _fileAccess.GetAllDirectoryNamesInDirectory(directory, onDirectorySearchComplete);
    }

    /// <summary>
    /// Static, so this works even before Initialize.
    /// </summary>
    public static char[] GetInvalidFileNameChars()
    {
      return FileAccess.GetInvalidFileNameChars();
    }
    #endregion


    #region Utilities
    /// <summary>
    /// BinaryReader.ReadString expects a length prefix followed by UTF-8 text, as
    /// BinaryWriter.Write(string) produces. For input without one, the first bytes are taken as
    /// that length.
    /// </summary>
    public static string ByteArrayToString(byte[] data)
    {
      if (data == null)
        return null;

      // Create a memory stream and reader to parse the string through.
      MemoryStream memoryStream = new MemoryStream(data);
      BinaryReader writer = new BinaryReader(memoryStream);

      string tempString = writer.ReadString();
      memoryStream.Close();

      return tempString;
    }

    public static byte[] StringToByteArray(string data)
    {
      // Null or empty input gives null. Otherwise the result is the raw Encoding.Default bytes,
      // with no length prefix.
      return string.IsNullOrEmpty(data)? null : System.Text.Encoding.Default.GetBytes(data);
    }
    #endregion
  }
}
