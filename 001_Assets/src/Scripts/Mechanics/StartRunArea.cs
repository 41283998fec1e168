/*
 * Run-start trigger that darkens the shared Fader as the hero approaches and then loads the next
 * level through the required LevelLoader. Each frame Update maps the hero's distance onto a fade
 * level. When the hero's collider enters the trigger, a coroutine fades the rest of the way to
 * black and then calls LevelLoader.GoToLevel.
 */
using Peldedex;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(LevelLoader))]
public class StartRunArea : MonoBehaviour
{
    [Header("Fade out")]
    [SerializeField] private float _fadeOutDuration = 0.2f;

    [SerializeField] private float _fadeStartDistance = 10f;
    /// <summary>
    /// This must stay below _fadeStartDistance for the distance band in Update to be non-empty.
    /// </summary>
    [SerializeField] private float _fadeEndDistance = 2f;

    private Fader _fader;
    private Hero _hero;
    private LevelLoader _levelLoader;

    private void Start()
    {
        _fader = Fader.Instance;
        _fader.SetImageEnabled(true);
        _hero = Hero.Instance;
        _levelLoader = GetComponent<LevelLoader>();
    }

    private void Update()
    {
        // The hero may not exist yet at Start, so the lookup is retried each frame and the frame
        // is skipped until it succeeds.
        if (_hero == null)
        {
            _hero = Hero.Instance;
            return;
        }

        float distFromHeroToStart = Vector3.Distance(_hero.gameObject.transform.position, transform.position);
        // Outside the band the fade level is left at its last value. With the defaults, a distance
        // of 6 gives InverseLerp(10, 2, 6) = 0.5.
        if (distFromHeroToStart > _fadeEndDistance && distFromHeroToStart < _fadeStartDistance)
        {
            float fadeLevel = Mathf.InverseLerp(_fadeStartDistance, _fadeEndDistance, distFromHeroToStart);
            _fader.SetFadeLevel(fadeLevel);
        }
    }

    private void OnTriggerEnter2D(Collider2D collidingObject)
    {
        if (collidingObject.gameObject.TryGetComponent(out HeroCollision heroCollision))
        {
            StartRun();
        }
    }

    private void StartRun()
    {
        // The coroutine is started through CoroutinesForNonBehaviours rather than by this
        // component.
        CoroutinesForNonBehaviours.StartThisCoroutine(TeleportSequence());
    }

    private IEnumerator TeleportSequence()
    {
        SequenceStart();

        yield return new WaitForSeconds(_fadeOutDuration);
        AfterFadeOut();
    }

    private void SequenceStart()
    {
        if (_fader != null)
        {
            // Fading starts from the current level, which the proximity fade has already raised,
            // so the screen does not jump back before going black.
            _fader.StartFading(_fader.GetCurrentFadeLevel(), 1f, _fadeOutDuration, true);
        }
    }

    /// <summary>
    /// This waits the same _fadeOutDuration used for the fade, so the level loads only once the
    /// screen is fully dark.
    /// </summary>
    private void AfterFadeOut()
    {
        _levelLoader.GoToLevel();
    }
}
