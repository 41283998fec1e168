/*
 * Trigger that moves the hero to a paired destination Teleporter behind a fade to black. Like
 * StartRunArea, Update darkens the shared Fader singleton by proximity. When the hero enters the
 * trigger, a timed coroutine fades out, removes player input, freezes the hero, moves them to the
 * destination's ExitPosition and switches the camera bounds to that room. It then waits, fades
 * back in, and restores input and movement. The destination provides both the exit point and the
 * room bounds.
 */
using System.Collections;
using UnityEngine;

public class Teleporter : MonoBehaviour
{
    [Header("Teleporter")]
    [SerializeField] private Teleporter _destination;
    [SerializeField] private Vector3 _exitOffset = Vector3.zero;
    [SerializeField] private Collider2D _roomBounds;

    [SerializeField] private float _fadeStartDistance = 10f;
    [SerializeField] private float _fadeEndDistance = 2f;

    [Header("Teleport Sequence")]
    [SerializeField] private float _fadeOutDuration = 0.2f;
    [SerializeField] private float _delayBetweenFades = 0.3f;
    [SerializeField] private float _fadeInDuration = 0.2f;

    /// <summary>
    /// The offset is scaled by the world scale. An offset of (0, -2, 0) on a teleporter scaled (2,
    /// 2, 1) exits at position + (0, -4, 0).
    /// </summary>
    public Vector3 ExitPosition { get => transform.position + Vector3.Scale(_exitOffset, transform.lossyScale); }
    public Collider2D RoomBounds { get => _roomBounds; }

    private Fader _fader;
    private Hero _hero;

    private void Start()
    {
        _fader = Fader.Instance;
        _fader.SetImageEnabled(true);
        _hero = Hero.Instance;
    }

    private void Update()
    {
        // The lookup is retried until Hero.Instance exists, and the distance check is skipped on
        // those frames.
        if (_hero == null)
        {
            _hero = Hero.Instance;
            return;
        }

        float distFromHeroToTeleporter = Vector3.Distance(_hero.gameObject.transform.position, transform.position);
        // The destination teleporter runs this same code, so it also writes fade levels while the
        // hero is inside its own band.
        if (distFromHeroToTeleporter > _fadeEndDistance && distFromHeroToTeleporter < _fadeStartDistance)
        {
            float fadeLevel = Mathf.InverseLerp(_fadeStartDistance, _fadeEndDistance, distFromHeroToTeleporter);
            _fader.SetFadeLevel(fadeLevel);
        }
    }

    private void OnTriggerEnter2D(Collider2D collidingObject)
    {
        if (collidingObject.gameObject.TryGetComponent(out HeroCollision heroCollision))
        {
            Teleport();
        }
    }

    private void Teleport()
    {
        // Without a destination, entering the trigger does nothing.
        if (_destination != null)
        {
            CoroutinesForNonBehaviours.StartThisCoroutine(TeleportSequence());
        }
    }

    /// <summary>
    /// The three waits line up with the fade-out, the dark pause and the fade-in, so the move
    /// happens only while the screen is black.
    /// </summary>
    private IEnumerator TeleportSequence()
    {
        SequenceStart();

        yield return new WaitForSeconds(_fadeOutDuration);
        AfterFadeOut();

        yield return new WaitForSeconds(_delayBetweenFades);
        AfterDelayBetweenFades();

        yield return new WaitForSeconds(_fadeInDuration);
        SequenceEnd();
    }

    private void SequenceStart()
    {
        if (_fader != null)
        {
            _fader.StartFading(_fader.GetCurrentFadeLevel(), 1f, _fadeOutDuration, true);
        }
    }

    private void AfterFadeOut()
    {
        // Player input is removed before freezing and moving, so the hero cannot act during the
        // move. SequenceEnd adds it back.
        InputDistributor.Instance.RemoveInputs(EInputType.Player);

        _hero.HeroMovement.Freeze();
        _hero.HeroMovement.TeleportToPosition(_destination.ExitPosition);
        MainCamera.Instance.SetCollider(_destination.RoomBounds);
    }

    private void AfterDelayBetweenFades()
    {
        if (_fader != null)
        {
            // The fade-in always starts from fully black (1), matching the end of the fade-out.
            _fader.StartFading(1f, 0f, _fadeInDuration, true);
        }
    }

    private void SequenceEnd()
    {
        InputDistributor.Instance.AddInputs(EInputType.Player);
        _hero.HeroMovement.Unfreeze();

        _fader.SetImageEnabled(true);
    }
}
