/*
 * Drives beat-synced weapon UI animations. On each beat from PaceController, it fires a trigger on
 * the animator group that matches the hero's current weapon index, and it keeps every animator's
 * speed scaled to the current BPM. Start registers the handlers and builds the groups,
 * PreGameStart supplies the player skills that OnBeat reads, OnPause swaps the listed images to an
 * empty sprite, and OnDestroy removes each subscription.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WeaponUIBeatAnimations : MonoBehaviour
{
    private const string BEAT_TRIGGER = "BeatTrigger";

    private const string ANIMATION_SPEED = "AnimationSpeed";

    /// <summary>
    /// Tempo the clips are authored at; speed is BPM divided by this, so 120 BPM plays at 1.5x and
    /// 80 BPM at 1x.
    /// </summary>
    private const int ANIMATION_BPM = 80;

    [SerializeField] private List<Animator> _beat1Animators = new List<Animator>();

    [SerializeField] private List<Animator> _beat2Animators = new List<Animator>();

    [SerializeField] private List<Animator> _beat3Animators = new List<Animator>();

    [SerializeField] private List<Animator> _beat4Animators = new List<Animator>();

    [SerializeField] private Sprite _emptySprite;

    [SerializeField] private List<Image> _images = new List<Image>();

    /// <summary>
    /// Groups are in beat order, so index 0 holds the beat-1 animators; OnBeat indexes this list
    /// directly with the weapon index.
    /// </summary>
    private List<List<Animator>> _allAnimators = new List<List<Animator>>();

    private float _animationSpeed;

    private PlayerSkills _playerSkills;

    private void Start()
    {
        _allAnimators.Add(_beat1Animators);
        _allAnimators.Add(_beat2Animators);
        _allAnimators.Add(_beat3Animators);
        _allAnimators.Add(_beat4Animators);

        if (PaceController.Instance != null)
        {
            PaceController.Instance.OnBPMChanged += OnBPMChanged;

            PaceController.Instance.OnPause += OnPause;

            PaceController.Instance.BeatEvent.AddListener(OnBeat);

            // A BPM of 0 is skipped so animators are not set to speed 0 and frozen; they keep
            // their current speed until OnBPMChanged brings a non-zero value.
            if (PaceController.Instance.BPM != 0)
            {
                _animationSpeed = PaceController.Instance.BPM / (float)ANIMATION_BPM;

                foreach (List<Animator> beatAnimators in _allAnimators)
                {
                    foreach (Animator animator in beatAnimators)
                    {
                        // Unity's bool conversion skips null or destroyed animators left in the
                        // inspector lists.
                        if (animator)
                        {
                            animator.SetFloat(ANIMATION_SPEED, _animationSpeed);
                        }
                    }
                }
            }
        }

        if (GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnPreStartGame += PreGameStart;
        }
    }

    private void PreGameStart()
    {
        if (Hero.Instance != null)
        {
            _playerSkills = Hero.Instance.PlayerSkills;
        }
    }

    private void OnBPMChanged(int BPM)
    {
        if (BPM != 0)
        {
            _animationSpeed = BPM / (float)ANIMATION_BPM;

            foreach (List<Animator> beatAnimators in _allAnimators)
            {
                foreach (Animator animator in beatAnimators)
                {
                    if (animator)
                    {
                        animator.SetFloat(ANIMATION_SPEED, _animationSpeed);
                    }
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (PaceController.Instance != null)
        {
            PaceController.Instance.OnBPMChanged -= OnBPMChanged;

            PaceController.Instance.OnPause -= OnPause;

            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }

        if (GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnPreStartGame -= PreGameStart;
        }
    }

    private void OnBeat()
    {
        // Until PreGameStart has run, _playerSkills is null and beats do nothing; a weapon index
        // of 4 or more has no group and is ignored.
        if (_playerSkills != null && _playerSkills.WeaponIndex < _allAnimators.Count)
        {
            foreach (Animator animator in _allAnimators[_playerSkills.WeaponIndex])
            {
                animator.SetTrigger(BEAT_TRIGGER);
            }
        }
    }

    private void OnPause()
    {
        foreach (Image image in _images)
        {
            image.sprite = _emptySprite;
        }
    }
}
