/*
 * Relays Unity's 2D trigger and collision enter/exit callbacks to four public delegate fields. It
 * passes on a contact only when the other GameObject's layer is in _interactingLayers. With no
 * handler assigned, the null-conditional call simply skips invocation.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class EventCollider : MonoBehaviour
{
    [SerializeField]
    protected LayerMask _interactingLayers = 0;

    public delegate void OnTriggerEvent(Collider2D other);

    public delegate void OnCollisionEvent(Collision2D other);

    public OnTriggerEvent OnTriggerEnter;

    public OnTriggerEvent OnTriggerExit;

    public OnCollisionEvent OnCollisionEnter;

    public OnCollisionEvent OnCollisionExit;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Tests the layer's bit in the mask: an object on layer 8 gives 1 << 8 = 256, so the event
        // fires only if bit 256 is set.
        if (collision && ((int)_interactingLayers & (1 << collision.gameObject.layer)) != 0)
        {
            this.OnTriggerEnter?.Invoke(collision);
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision && ((int)_interactingLayers & (1 << collision.gameObject.layer)) != 0)
        {
            this.OnTriggerExit?.Invoke(collision);
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision != null && ((int)_interactingLayers & (1 << collision.gameObject.layer)) != 0)
        {
            this.OnCollisionEnter?.Invoke(collision);
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        if (collision != null && ((int)_interactingLayers & (1 << collision.gameObject.layer)) != 0)
        {
            this.OnCollisionExit?.Invoke(collision);
        }
    }
}
