/*
 * Draws one quest on a grid slot in one of three looks: locked, unlocked, or completed and
 * rewarded. Each look sets the icon sprite, the border and four arrow sprites, and a grayscale
 * value on a per-slot copy of the icon material. Initialize picks the look from the quest's state.
 * It either applies the look at once or, when withFX is set, runs a coroutine that spawns pooled
 * VFX, plays an FMOD one-shot, updates the shared QuestDescription and then applies the look. Only
 * one such coroutine is tracked, and starting a new one stops the last. ShowLinkedQuest and
 * UnshowLinkedQuest pass the stored quest to the description panel or clear it.
 */
using FMODUnity;
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class QuestSlot : SerializedMonoBehaviour
{
    [SerializeField] private QuestDescription _questDescription;
    [SerializeField] private Image _iconImage;
    [SerializeField] private Image _borderImage;
    [SerializeField] private Image _arrowUpImage;
    [SerializeField] private Image _arrowRightImage;
    [SerializeField] private Image _arrowDownImage;
    [SerializeField] private Image _arrowLeftImage;    
    
    [Header("Different stages")]
    [SerializeField] private Sprite _lockedImage;
    [SerializeField] private float _unlockSpriteSwapTime = 0.3f;
    [SerializeField] private float _completeSequenceColorFadeTime = 1f;

    [Header("Locked")]
    [SerializeField] private Sprite _borderLockedSprite;
    [SerializeField] private Sprite _arrowUpLockedSprite;
    [SerializeField] private Sprite _arrowRightLockedSprite;
    [SerializeField] private Sprite _arrowDownLockedSprite;
    [SerializeField] private Sprite _arrowLeftLockedSprite;    
    
    [Header("Unlocked")]
    [SerializeField] private Sprite _borderUnlockedSprite;
    [SerializeField] private Sprite _arrowUpUnlockedSprite;
    [SerializeField] private Sprite _arrowRightUnlockedSprite;
    [SerializeField] private Sprite _arrowDownUnlockedSprite;
    [SerializeField] private Sprite _arrowLeftUnlockedSprite;
    
    [Header("Complete")]
    [SerializeField] private Sprite _borderCompleteSprite;
    [SerializeField] private Sprite _arrowUpCompleteSprite;
    [SerializeField] private Sprite _arrowRightCompleteSprite;
    [SerializeField] private Sprite _arrowDownCompleteSprite;
    [SerializeField] private Sprite _arrowLeftCompleteSprite;

    [SerializeField] private Image _northArrowSprite;
    [SerializeField] private Image _eastArrowSprite;
    [SerializeField] private Image _southArrowSprite;
    [SerializeField] private Image _westArrowSprite;

    [Space]
    [Header("FX")]
    [SerializeField] private Transform _vfxParent;
    [SerializeField] private PoolableObjectReference _unlockVFX;
    [SerializeField] private EventReference _onUnlockSFX;
    [Space]
    [SerializeField] private PoolableObjectReference _completeVFX;
    [SerializeField] private EventReference _onCompleteSFX;

    private Quest _linkedQuest;
    /// <summary>
    /// Private copy of the icon's material, so setting the grayscale parameter here does not change
    /// other images that share the original material.
    /// </summary>
    private Material _iconMaterial;
    private const string GRAYSCALE_INTENSITY_PARAMETER = "_GrayscaleIntensity";
    private const float GRAYSCALE_INTENSITY_MAX = 1f;
    private const float GRAYSCALE_INTENSITY_MIN = 0f;
    /// <summary>
    /// Handle of the running unlock or complete coroutine. Each sequence resets it to null when it
    /// ends, and Initialize stops it before starting another.
    /// </summary>
    private Coroutine _sequence = null;

    /// <summary>
    /// Stops a sequence that is still running and drops the quest reference.
    /// </summary>
    private void OnDestroy()
    {
        if (_sequence != null)
        {
            StopCoroutine(_sequence);
        }

        _linkedQuest = null;
    }

    private void Start()
    {
        EnsureIconMaterial();
    }

    /// <summary>
    /// Safe to call more than once, because it only creates the copy the first time. Initialize
    /// calls it too, since QuestTab initializes slots while they are inactive, before their Start
    /// has run.
    /// </summary>
    private void EnsureIconMaterial()
    {
        if (_iconMaterial != null)
        {
            return;
        }

        _iconMaterial = Instantiate(_iconImage.material);
        _iconImage.material = _iconMaterial;
    }

    /// <summary>
    /// A quest gets the unlocked or complete look only when IsUnlocked and HasUnlocked are both
    /// true. A quest that is unlocked but not yet marked HasUnlocked still shows as locked until it
    /// is initialized again.
    /// </summary>
    public void Initialize(Quest quest, bool withFX = false)
    {
        EnsureIconMaterial();
        _linkedQuest = quest;

        if (quest.IsUnlocked() && quest.HasUnlocked)
        {
            if (quest.IsCompletedAndRewarded())
            {                
                // Stop any running sequence first, so two coroutines never write to the same
                // images.
                if(withFX)
                {
                    if (_sequence != null)
                    {
                        StopCoroutine(_sequence);
                    }

                    _sequence = StartCoroutine(CompleteSequence(quest));
                }
                else
                {                                        
                    // Same end state as CompleteSequence, with grayscale at the minimum, applied
                    // without effects.
                    _iconImage.sprite = quest.Icon;
                    _iconMaterial.SetFloat(GRAYSCALE_INTENSITY_PARAMETER, GRAYSCALE_INTENSITY_MIN);
                    SetBorder(_borderCompleteSprite, _arrowUpCompleteSprite, _arrowRightCompleteSprite, _arrowDownCompleteSprite, _arrowLeftCompleteSprite);
                }                
            }
            else
            {
                if (withFX)
                {
                    if (_sequence != null)
                    {
                        StopCoroutine(_sequence);
                    }

                    _sequence = StartCoroutine(UnlockSequence(quest));
                }
                else
                {
                    // Same end state as UnlockSequence, with grayscale at the maximum, applied
                    // without effects.
                    _iconImage.sprite = quest.Icon;
                    _iconMaterial.SetFloat(GRAYSCALE_INTENSITY_PARAMETER, GRAYSCALE_INTENSITY_MAX);
                    SetBorder(_borderUnlockedSprite, _arrowUpUnlockedSprite, _arrowRightUnlockedSprite, _arrowDownUnlockedSprite, _arrowLeftUnlockedSprite);
                }
                
            }
        }
        else
        {
            _iconImage.sprite = _lockedImage;
            _iconMaterial.SetFloat(GRAYSCALE_INTENSITY_PARAMETER, GRAYSCALE_INTENSITY_MIN);
            SetBorder(_borderLockedSprite, _arrowUpLockedSprite, _arrowRightLockedSprite, _arrowDownLockedSprite, _arrowLeftLockedSprite);
        }

        // Each direction arrow is shown only if the quest has a child quest in that direction.
        // This runs for every state, locked slots included.
        _northArrowSprite.enabled = _linkedQuest.ChildQuests.ContainsKey(ECardinalDirection.North);
        _eastArrowSprite.enabled = _linkedQuest.ChildQuests.ContainsKey(ECardinalDirection.East);
        _southArrowSprite.enabled = _linkedQuest.ChildQuests.ContainsKey(ECardinalDirection.South);
        _westArrowSprite.enabled = _linkedQuest.ChildQuests.ContainsKey(ECardinalDirection.West);

        // QuestTab hides all slots before initializing the current tab's quests, so only slots
        // that reach this line become visible.
        gameObject.SetActive(true);
        
    }

    /// <summary>
    /// The VFX spawns at once, but the sound and sprite swap wait _unlockSpriteSwapTime of unscaled
    /// time, so a paused timeScale does not stall them. With the default of 0.3, the icon changes
    /// 0.3 real seconds after the effect starts.
    /// </summary>
    private IEnumerator UnlockSequence(Quest quest)
    {
        if (_unlockVFX != null)
        {
            PooledObjects.Instance.AcquireObject(_unlockVFX, new VFXContext(gameObject, Vector3.zero, Quaternion.identity, Vector3.one, _vfxParent), VFXSpawned);
        }

        yield return new WaitForSecondsRealtime(_unlockSpriteSwapTime);

        if (!_onUnlockSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onUnlockSFX);
        }

        // Also opens the quest in the description panel, passing false for the second argument
        // where the complete sequence passes true.
        _questDescription.ShowQuest(quest, false);
        _iconImage.sprite = quest.Icon;
        _iconMaterial.SetFloat(GRAYSCALE_INTENSITY_PARAMETER, GRAYSCALE_INTENSITY_MAX);
        SetBorder(_borderUnlockedSprite, _arrowUpUnlockedSprite, _arrowRightUnlockedSprite, _arrowDownUnlockedSprite, _arrowLeftUnlockedSprite);
        // Clearing the handle marks the sequence as finished for the next Initialize and for
        // OnDestroy.
        _sequence = null;
    }

    /// <summary>
    /// Swaps the sprites at once, with no wait, then fades grayscale linearly from maximum to
    /// minimum over _completeSequenceColorFadeTime unscaled seconds.
    /// </summary>
    private IEnumerator CompleteSequence(Quest quest)
    {
        if (_completeVFX != null)
        {
            PooledObjects.Instance.AcquireObject(_completeVFX, new VFXContext(gameObject, Vector3.zero, Quaternion.identity, Vector3.one, _vfxParent), VFXSpawned);
        }

        if (!_onCompleteSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onCompleteSFX);
        }

        _questDescription.ShowQuest(quest, true);
        _iconImage.sprite = quest.Icon;
        SetBorder(_borderCompleteSprite, _arrowUpCompleteSprite, _arrowRightCompleteSprite, _arrowDownCompleteSprite, _arrowLeftCompleteSprite);

        float sequenceTime = _completeSequenceColorFadeTime;
        float greyScaleValue = GRAYSCALE_INTENSITY_MAX;
        _iconMaterial.SetFloat(GRAYSCALE_INTENSITY_PARAMETER, greyScaleValue);

        // If the fade time is zero or less, the loop is skipped and the value jumps straight to
        // the minimum set below.
        while (sequenceTime > 0)
        {
            // The value is the remaining share of the fade time. With a fade of 1 and 0.25 s
            // elapsed, sequenceTime is 0.75, so the value is 1 × 0.75 + 0 = 0.75.
            greyScaleValue = GRAYSCALE_INTENSITY_MAX * (sequenceTime / _completeSequenceColorFadeTime) + GRAYSCALE_INTENSITY_MIN;
            _iconMaterial.SetFloat(GRAYSCALE_INTENSITY_PARAMETER, greyScaleValue);
            sequenceTime -= Time.unscaledDeltaTime;
            yield return null;
        }

        // The last loop pass wrote a value above zero before sequenceTime dropped below zero, so
        // the exact minimum is set here.
        _iconMaterial.SetFloat(GRAYSCALE_INTENSITY_PARAMETER, GRAYSCALE_INTENSITY_MIN);
        _sequence = null;
    }

    /// <summary>
    /// Callback for acquired pooled VFX. A looping effect gets SoftDestroy called as soon as it is
    /// acquired, and non-looping ones are left untouched.
    /// </summary>
    private void VFXSpawned(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent<VFXObject>(out VFXObject vfxObject)
            && vfxObject.Loops)
        {
            vfxObject.SoftDestroy();
        }
    }

    /// <summary>
    /// Checks only IsUnlocked, not HasUnlocked as Initialize does, so a quest whose slot still
    /// looks locked can open its full description. With no linked quest, nothing happens.
    /// </summary>
    public void ShowLinkedQuest()
    {
        if (_linkedQuest != null
            && _linkedQuest.IsUnlocked())
        {
            _questDescription.ShowQuest(_linkedQuest, false);
        }
        else if (_linkedQuest != null
            && !_linkedQuest.IsUnlocked())
        {
            _questDescription.ShowLocked();
        }
        
    }

    public void UnshowLinkedQuest()
    {
        _questDescription.UnselectQuest();
    }

    /// <summary>
    /// Argument order is border, then up, right, down and left arrows.
    /// </summary>
    private void SetBorder(Sprite border, Sprite arrowUp, Sprite arrowRight, Sprite arrowDown, Sprite arrowLeft)
    {
        _borderImage.sprite = border;
        _arrowUpImage.sprite = arrowUp;
        _arrowRightImage.sprite = arrowRight;
        _arrowDownImage.sprite = arrowDown;
        _arrowLeftImage.sprite = arrowLeft;
    }
}
