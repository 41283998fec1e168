/*
 * PropertyAttribute that stores the name of another serialized field, inputFieldName, for a
 * property drawer to read.
 */
using UnityEngine;

public class InputBindingDropdownAttribute : PropertyAttribute
{
    public string inputFieldName;

    public InputBindingDropdownAttribute(string inputFieldName)
    {
        this.inputFieldName = inputFieldName;
    }
}
