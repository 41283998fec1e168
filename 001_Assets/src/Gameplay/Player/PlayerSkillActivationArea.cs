/*
 * Tracks which colliders on the chosen layers are inside this object's required circle trigger, so
 * callers can ask whether any target is nearby.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(CircleCollider2D))]
public class PlayerSkillActivationArea : MonoBehaviour
{
    [SerializeField]
    private LayerMask _activationLayers = 0;

    private List<Collider2D> _nearbyTargets = new List<Collider2D>();

    public bool HasNearbyTargets
    {
        get
        {
            // Destroyed colliders compare equal to null in Unity and are pruned before counting.
            _nearbyTargets.RemoveAll(collider => collider == null);
            return _nearbyTargets.Count > 0;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision == null) return;
        // Layer mask test: a collider on layer 8 passes only when bit 1 << 8 is set in
        // _activationLayers.
        if ((_activationLayers & (1 << collision.gameObject.layer)) == 0) return;

        _nearbyTargets.Add(collision);
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (!_nearbyTargets.Contains(collision)) return;

        _nearbyTargets.Remove(collision);
    }
}
