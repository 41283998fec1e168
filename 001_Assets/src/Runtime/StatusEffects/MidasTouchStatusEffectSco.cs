/*
 * Status-effect asset adding integer drop data to the base settings, with no header.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(menuName = "Scriptable Objects/StatusEffect/MidasTouchStatusEffect")]
public class MidasTouchStatusEffectSco : StatusEffectSco
{
    [SerializeField] private DropDataInt _dropData;

    public DropDataInt DropData => _dropData;
}
