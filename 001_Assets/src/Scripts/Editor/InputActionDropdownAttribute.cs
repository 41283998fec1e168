/*
 * PropertyAttribute that stores the name of another serialized field, inputAssetFieldName, for a
 * property drawer to read.
 */
using UnityEngine;

public class InputActionDropdownAttribute : PropertyAttribute
{
    public string inputAssetFieldName;

    public InputActionDropdownAttribute(string inputAssetFieldName)
    {
        this.inputAssetFieldName = inputAssetFieldName;
    }
}
