/*
 * PropertyAttribute that stores the name of another serialized field, inputAssetFieldName, for a
 * property drawer to read.
 */
using UnityEngine;

public class InputActionMapDropdownAttribute : PropertyAttribute
{
    public string inputAssetFieldName;

    public InputActionMapDropdownAttribute(string inputAssetFieldName)
    {
        this.inputAssetFieldName = inputAssetFieldName;
    }
}
