/*
 * Persistent object that writes save data when the application quits and keeps a static
 * IsInShutdown flag, reset in Awake and set by Quit or on quit.
 */
using Peldedex;
using UnityEngine;

public class GameState : MonoBehaviour
{
    public static bool IsInShutdown;

    private void Awake()
    {
        IsInShutdown = false;
        Object.DontDestroyOnLoad(base.gameObject);
    }

    public static void Quit()
    {
        IsInShutdown = true;
        Application.Quit();
    }

    private void OnApplicationQuit()
    {
        SaveData.WriteSaveData();
        IsInShutdown = true;
    }
}
