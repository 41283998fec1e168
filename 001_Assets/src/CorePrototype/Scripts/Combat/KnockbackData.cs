/*
 * Holds a knockback force that shrinks on each physics step and returns the displacement to apply
 * for that step.
 */
using UnityEngine;

public class KnockbackData
{
    public bool IsValid { get; set; } = true;

    private Vector2 _force = Vector2.zero;
    private Vector2 _initialForce = Vector2.zero;
    private Vector2 _decay = new Vector2(SPEED_DECAY_WIDTH, SPEED_DECAY_HEIGHT);

    private const float SPEED_DECAY_WIDTH = 15;
    private const float SPEED_DECAY_HEIGHT = 15;


    public KnockbackData(Vector2 force)
    {
        _force = force;
        _initialForce = force;
        // The decay points against the force on each axis at 15 units per second squared.
        // Mathf.Sign gives 1 for 0, so an axis that starts at zero decays negative.
        _decay *= new Vector2(-Mathf.Sign(_force.x), -Mathf.Sign(_force.y));
    }

    public float SqrMagnitude()
    {
        return _force.sqrMagnitude;
    }

    public Vector2 UpdateKnockback()
    {
        if(!IsValid)
        {
            return Vector2.zero;
        }
        // The displacement uses the force from before this step's decay. With x = 3 and a 0.02 s
        // step, x loses 0.3 per step and turns negative after about ten steps, which stops its
        // decay. The data becomes invalid once both axes have stopped.
        var timeResult = _force * Time.fixedDeltaTime;

        _force += Time.fixedDeltaTime * _decay;

        if(Mathf.Sign(_force.x) != Mathf.Sign(_initialForce.x))
        {
            _decay.x = 0;

            if(_decay.y == 0)
            {
                IsValid = false;
            }
        }
        
        if(Mathf.Sign(_force.y) != Mathf.Sign(_initialForce.y))
        {
            _decay.y = 0;

            if(_decay.x == 0)
            {
                IsValid = false;
            }
        }

        return timeResult;
    }
}
