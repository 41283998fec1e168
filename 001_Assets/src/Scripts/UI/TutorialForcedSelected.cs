/*
 * Makes its own GameObject the EventSystem's selected object on request, and exposes a weapon tag
 * set in the Inspector.
 */
#region

using UnityEngine;
using UnityEngine.EventSystems;


#endregion

public class TutorialForcedSelected : MonoBehaviour
{
    public EPlayerWeaponTags RelatedTag => _relatedTag;

    [SerializeField] private EPlayerWeaponTags _relatedTag;

    public void ForceSelection()
    {
        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }
}
