/*
 * Boss whose activation also requests a left and a right hand from the object pool. The pool
 * callbacks store the hands they return, and OnDeath soft-destroys any stored hand before the
 * usual boss death.
 */
using UnityEngine;

public class Conquest : Boss
{
    [Header("Conquest Parameters")]
    [SerializeField] private PoolableObjectReference _rightHand = null;
    [SerializeField] private PoolableObjectReference _leftHand = null;
    private ManuallyInitialized _createdRightHand = null;
    private ManuallyInitialized _createdLeftHand = null;

    public override void ActivateBoss()
    {
        base.ActivateBoss();
        if(_context != null)
            transform.position = _context.Position;

        PooledObjects.Instance.AcquireObject(_leftHand, _context, LeftHandCreated);
        PooledObjects.Instance.AcquireObject(_rightHand, _context, RightHandCreated);
    }

    private void LeftHandCreated(ManuallyInitialized leftHand)
    {
        _createdLeftHand = leftHand;
    }

    private void RightHandCreated(ManuallyInitialized rightHand)
    {
        _createdRightHand = rightHand;
    }

    protected override void OnDeath(GameObject lastOrigin)
    {
        // The hands are removed when the death sequence starts rather than when it finishes.
        if(_createdRightHand != null)
           _createdRightHand.SoftDestroy();

        if (_createdLeftHand != null)
            _createdLeftHand.SoftDestroy();

        base.OnDeath(lastOrigin);
    }
}
