/*
 * Lets a UI element with an Image be dragged with the mouse when CanBeDragged is set. It lifts the
 * element out of its slot during the drag, returns it to a parent on drop, and toggles the slot
 * controller's buffed highlight.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Draggable : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    [SerializeField]
    private Image _image;
    public Image Image => _image;
    
    [SerializeField]
    private WeaponUISubSlotController _slotController;
    
    public WeaponUISubSlotController SlotController 
    {
        get => _slotController;
        set => _slotController = value;
    }
    [HideInInspector]
    public Transform ParentAfterDrag { get; set; }

    private Vector3 _initialPosition;

    public bool IsDragging { get; set; } = false;
    
    public bool CanBeDragged { get; set; }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!CanBeDragged)
        {
            return;
        }

        _initialPosition = transform.position;

        ParentAfterDrag = transform.parent;
        // Reparenting to the root and moving to the last sibling draws the element above all other
        // UI during the drag.
        transform.SetParent(transform.root);
        transform.SetAsLastSibling();

        // Turning off raycast hits lets pointer events reach whatever lies under the dragged
        // image.
        _image.raycastTarget = false;

        _slotController.SetBuffedHighlight(true);
        IsDragging = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!CanBeDragged)
        {
            return;
        }
        
        transform.position = Input.mousePosition;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!CanBeDragged)
        {
            return;
        }
        
        IsDragging = false;
        // ParentAfterDrag has a public setter, so whatever it holds at drop time becomes the new
        // parent. The zero local position then snaps the element onto that parent's pivot.
        transform.SetParent(ParentAfterDrag);
        transform.localPosition = Vector3.zero;
        _image.raycastTarget = true;
        _slotController.SetBuffedHighlight(false);
    }
}
