/*
 * Opens a URL with Application.OpenURL, ignoring null or empty strings.
 */
using UnityEngine;

public class OpenUrl : MonoBehaviour
{
    public void Open(string url)
    {
        if(!string.IsNullOrEmpty(url))
            Application.OpenURL(url);
    }
}
