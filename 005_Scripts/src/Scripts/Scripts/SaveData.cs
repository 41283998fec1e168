/*
 * Keeps an in-memory store of int, bool, float and string values keyed by string, and persists it
 * to one file. GetSaveData serializes the four dictionaries as four lines, and WriteSaveData
 * scrambles that text and writes it under the application data path. LoadSaveData reads,
 * unscrambles and parses the file, merging its entries into the dictionaries. Byte overloads turn
 * their key into its decimal string, so they share entries with string keys.
 * FileAccessAssistant.Initialize must have run before saving or loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldedex.IO;
using UnityEngine;

namespace Peldedex
{
  public static class SaveData
  {
    private const string RAW_SAVE_DIRECTORY = "Saves";
    private const string SAVE_DIRECTORY = "/Saves/";
    private const string SAVE_FILE_NAME = "data";
    /// <summary>
    /// Seeds are drawn from 0 to 249, so their hex form always fits in PADDING (3) digits; for
    /// example, 249 is "F9", padded to "0F9".
    /// </summary>
    private const int MAX_RANDOM_SEEDING = 250;
    private const int PADDING = 3;


    #region Data Members
    /// <summary>
    /// Keys and string values must not contain '&gt;', ';', '%' or a newline, because parsing
    /// splits on them.
    /// </summary>
    private static Dictionary<string, int> _intData = new Dictionary<string, int>();
    private static Dictionary<string, bool> _boolData = new Dictionary<string, bool>();
    private static Dictionary<string, float> _floatData = new Dictionary<string, float>();
    private static Dictionary<string, string> _stringData = new Dictionary<string, string>();
    #endregion


    #region Get Data
    // String: Get
    public static string GetString(string key)
    {
      if (_stringData.ContainsKey(key))
        return _stringData[key];

      // A missing key gives an empty string, which looks the same as a stored empty string.
      return "";
    }

    public static string GetString(byte key)
    {
      string skey = ConvertEnumToString(key);
      return GetString(skey);
    }

    // Bool: Get
    public static bool GetBool(string key)
    {
      return _boolData.ContainsKey(key) && _boolData[key];
    }

    public static bool GetBool(byte key)
    {
      string skey = ConvertEnumToString(key);
      return GetBool(skey);
    }

    public static bool TryGetBool(string key, out bool result)
    {
      result = false;
      if (_boolData.ContainsKey(key))
      {
        result = _boolData[key];
        return true;
      }

      return false;
    }

    public static bool TryGetBool(byte key, out bool result)
    {
      string sKey = ConvertEnumToString(key);
      return TryGetBool(sKey, out result);
    }

    // Float: Get and TryGet
    public static float GetFloat(string key)
    {
      if (_floatData.ContainsKey(key))
        return _floatData[key];

      // A missing key gives -1; use TryGetFloat when -1 could be a real stored value.
      return -1f;
    }

    public static bool TryGetFloat(byte key, out float result)
    {
      string sKey = ConvertEnumToString(key);
      return TryGetFloat(sKey, out result);
    }

    public static bool TryGetFloat(string key, out float result)
    {
      result = -1f;
      if (_floatData.ContainsKey(key))
      {
        result = _floatData[key];
        return true;
      }

      return false;
    }

    public static float GetFloat(byte key)
    {
      string skey = ConvertEnumToString(key);
      return GetFloat(skey);
    }

    // Int: Get and TryGet
    public static int GetInt(string key)
    {
      if (_intData.ContainsKey(key))
        return _intData[key];
      
      // As with floats, -1 means either a missing key or a stored -1; TryGetInt tells them apart.
      return -1;
    }

    public static int GetInt(byte key)
    {
      string skey = ConvertEnumToString(key);
      return GetInt(skey);
    }

    public static bool TryGetInt(string key, out int result)
    {
      result = -1;
      if (_intData.ContainsKey(key))
      {
        result = _intData[key];
        return true;
      }

      return false;
    }

    public static bool TryGetInt(byte key, out int result)
    {
      string sKey = ConvertEnumToString(key);
      return TryGetInt(sKey, out result);
    }
    #endregion


    #region Set Data
    // String: Set
    public static void SetString(string key, string value)
    {
      if (_stringData.ContainsKey(key))
        _stringData[key] = value;
      else
        _stringData.Add(key, value);
    }

    public static void SetString(byte key, string value)
    {
      string skey = ConvertEnumToString(key);
      SetString(skey, value);
    }

    // Bool: Set
    public static void SetBool(string key, bool value)
    {
      if (_boolData.ContainsKey(key))
        _boolData[key] = value;
      else
        _boolData.Add(key, value);
    }

    public static void SetBool(byte key, bool value)
    {
      string skey = ConvertEnumToString(key);
      SetBool(skey, value);
    }

    // Float: Set
    public static void SetFloat(string key, float value)
    {
      if (_floatData.ContainsKey(key))
        _floatData[key] = value;
      else
        _floatData.Add(key, value);
    }

    public static void SetFloat(byte key, float value)
    {
      string skey = ConvertEnumToString(key);
      SetFloat(skey, value);
    }

    // Int: Set
    public static void SetInt(string key, int value)
    {
      if (_intData.ContainsKey(key))
        _intData[key] = value;
      else
        _intData.Add(key, value);
    }

    public static void SetInt(byte key, int value)
    {
      string skey = ConvertEnumToString(key);
      SetInt(skey, value);
    }
    #endregion

    #region Key & Values
    public static string ConvertEnumToString(byte value)
    {
      // Formats the byte as decimal digits, so key 7 becomes "7" and reaches the same entry as
      // SetInt("7", ...).
      return value.ToString(FileAccessAssistant.DefaultCultureInfo);
    }
    #endregion


    #region Read/Write
    public static void ClearData()
    {
      _intData.Clear();
      _boolData.Clear();
      _floatData.Clear();
      _stringData.Clear();

      // The cleared state is written immediately, so the file then holds four empty sections
      // instead of the old values.
      WriteSaveData();
    }

    public static void WriteSaveData()
    {
      string directory = Application.dataPath + SAVE_DIRECTORY;
      string joinedData = GetSaveData();

      // The file is named "data" with no extension. SAVE_DIRECTORY ends with a slash, which
      // FileAccess needs because it joins directory and file name by plain concatenation.
      FileAccessAssistant.Write(directory, SAVE_FILE_NAME, RandomizeString(joinedData));
    }

    public static string GetSaveData()
    {
      // Combine everything into a single string.
      string data = "";
      AddKeyValueData(_intData, ref data);
      AddKeyValueData(_boolData, ref data);
      AddKeyValueData(_floatData, ref data);
      AddKeyValueData(_stringData, ref data);

      return data;
    }

    public static void LoadSaveData()
    {
      string directory = Application.dataPath + SAVE_DIRECTORY;
      // FileAccess invokes the callback before Read returns, so the data is loaded when this call
      // ends. A missing file leaves the dictionaries unchanged.
      FileAccessAssistant.Read(directory, SAVE_FILE_NAME, AssignKeyValueData);
    }

    private static void AssignKeyValueData(bool success, string data)
    {
      if (!success)
        return;

      data = UnRandomizeString(data);
      // Splitting on newline yields five parts, the last one empty after the final separator; only
      // the first four are used.
      string[] savedData = data.Split(FileAccessAssistant.LINE_SEPARATOR);

      // Entries are merged: saved keys overwrite or add, while keys absent from the file keep
      // their current values.
      SeparateKeyValueData(ref _intData, savedData[0]);
      SeparateKeyValueData(ref _boolData, savedData[1]);
      SeparateKeyValueData(ref _floatData, savedData[2]);
      SeparateKeyValueData(ref _stringData, savedData[3]);
    }
    #endregion


    #region Encode/Decode
    private static void SeparateKeyValueData<T>(ref Dictionary<string, T> dic, string data) where T : IConvertible
    {
      string[] kvpSegment = data.Split(FileAccessAssistant.IDENTIFIER_SEPARATOR);
      // The count before '>' bounds the loop, so the empty piece after the trailing '%' is
      // skipped. For "2>a;1%b;4%" the entries are "a;1" and "b;4".
      int entries = int.Parse(kvpSegment[0]);

      string[] kvpEntries = kvpSegment[1].Split(FileAccessAssistant.CLASS_SEPARATOR);
      for (int i = 0; i < entries; i++)
      {
        string[] kvp = kvpEntries[i].Split(FileAccessAssistant.VARIABLE_SEPARATOR);
        string key = kvp[0];
        // Parses with the same culture used for writing, and bools round-trip as "True" or
        // "False".
        T value = (T)Convert.ChangeType(kvp[1], typeof(T), FileAccessAssistant.DefaultCultureInfo);
        if (dic.ContainsKey(key))
          dic[key] = value;
        else
          dic.Add(key, value);
      }
    }

    private static void AddKeyValueData<T>(Dictionary<string, T> dic, ref string data) where T : IConvertible
    {
      data += dic.Count.ToString();
      data += FileAccessAssistant.IDENTIFIER_SEPARATOR;
      foreach (var kvp in dic)
      {
        data += kvp.Key;
        data += FileAccessAssistant.VARIABLE_SEPARATOR;
        data += kvp.Value.ToString(FileAccessAssistant.DefaultCultureInfo);
        data += FileAccessAssistant.CLASS_SEPARATOR;
      }

      data += FileAccessAssistant.LINE_SEPARATOR;
    }
    #endregion


    #region Security
    public static string RandomizeString(string StringToScramble)
    {
      int X = UnityEngine.Random.Range(0, MAX_RANDOM_SEEDING);
      // A System.Random seeded with X gives the same sequence again in UnRandomizeString, which is
      // what makes the shuffle reversible.
      System.Random PRNG = new System.Random(X);
      char[] arr = StringToScramble.ToArray();
      for (int Index = 0; Index < StringToScramble.Length; Index++)
      {
        // Each position swaps with a random index anywhere in the string. For "abc" with draws 2,
        // 0, 1, the array goes to "cba", then "bca", then "bac".
        int Y = PRNG.Next(0, StringToScramble.Length);
        char tempValue = arr[Y];
        arr[Y] = arr[Index];
        arr[Index] = tempValue;
      }

      // Add 3 additional secret characters at the end, in Hex, for when the string requires descrambling.
      string screenValue = X.ToString("X").PadLeft(3, '0');
      // The seed is appended as three hex digits; for example, 200 becomes "0C8". An empty input
      // yields just those three digits.
      return new string(arr) + screenValue;
    }

    public static string UnRandomizeString(string ScrambledString)
    {
      // Any failure, such as input shorter than three characters or non-hex seed digits, is
      // caught, and the fixed message below is returned instead of data.
      try
      {
        // Retrieve the seed values used to randomize the characters.
        string screenValue = ScrambledString.Substring(ScrambledString.Length - PADDING);
        int X = int.Parse(screenValue, System.Globalization.NumberStyles.HexNumber); 

        // Remove the last 3 characters from the scrambled string, as they were just padding.
        ScrambledString = ScrambledString.Substring(0, ScrambledString.Length - PADDING);

        // Initialize the comparison array.
        System.Random PRNG = new System.Random(X);
        char[] arr = ScrambledString.ToArray();
        List<int> locations = new List<int>();
        
        // Gather the set of randomized integers that scrambled the characters of the unscrambed array.
        for (int i = 0; i < arr.Length; i++)
        {
          // The stripped text is as long as the original, so drawing arr.Length values reproduces
          // exactly the indices used when scrambling.
          int Y = PRNG.Next(0, arr.Length);
          locations.Add(Y);
        }

        // Un-seed the scramble array, by using the reverse psuedo-random editing process.
        for (int i = arr.Length - 1; i >= 0; i--)
        {
          // Each swap undoes itself, so replaying the swaps from last to first restores the order:
          // "bac" with draws 2, 0, 1 goes to "bca", then "cba", then "abc".
          int Y = locations[i];
          char tempValue = arr[Y];
          arr[Y] = arr[i];
          arr[i] = tempValue;
        }

        return new string(arr);
      }
      catch (Exception)
      {
        return "Failed descrambling the given file.";
      }
    }
    #endregion
  }
}
