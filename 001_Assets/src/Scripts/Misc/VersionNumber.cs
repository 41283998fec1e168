/*
 * On start, writes the application version into the attached text component.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TMP_Text))]
public class VersionNumber : MonoBehaviour
{
    private void Start()
    {
        GetComponent<TMP_Text>().text = Application.version;
    }
}
