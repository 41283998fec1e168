/*
 * Marker property attribute with no fields; it carries no data, only its presence on a field.
 */
using UnityEngine;

public class MerchantAttribute : PropertyAttribute
{
    public MerchantAttribute()
    {        
    }
}
