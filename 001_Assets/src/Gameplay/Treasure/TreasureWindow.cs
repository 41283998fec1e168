/*
 * Runs a chest-opening screen. Initialize resets state and starts the falling tween, and Intro
 * then connects mash, cancel and skip input. Each mash adds velocity to a progress value that
 * Update integrates and decays. Crossing a stage threshold starts PlayAnimation, which plays one
 * TreasureSequence step and raises a partial currency count. At the chest's final index, input is
 * dropped, the open animation plays, upgrades and currency are applied, and Complete closes the
 * window and resumes the game. _activeRoutine lets one step run at a time, and _onRoutineComplete
 * queues one follow-up call.
 */
using System.Collections;
using System.Collections.Generic;
using Coffee.UIExtensions;
using DG.Tweening;
using FMODUnity;
using I2.Loc;
using Peldedex.UI;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class TreasureWindow : UIWindow
{
  [Header("Visuals")]
  [SerializeField] private Sprite _coinsAquiredSprite;
  [SerializeField] private Sprite _fallingChestSprite;
  [SerializeField] private Image _chestDisplay;
  [SerializeField] private Image _lockDisplay;
  [SerializeField] private Image _progressBarLeft;
  [SerializeField] private Image _progressBarRight;
  [SerializeField] private GameObject _inputButton;
  [SerializeField] private RectTransform _progressMarkerLeft;
  [SerializeField] private RectTransform _progressMarkerRight;
  [SerializeField] private TMP_Text _currencyDisplay;
  [SerializeField] private GameObject _currencyObject;
  [SerializeField] private Animator _animator;
  [SerializeField] private Animator _lockAnimator;
  [SerializeField] private UIMoveTween _introTween;
  /// <summary>
  /// Intro subtracts this from the intro clip length and then waits it separately, so the two waits
  /// together equal the clip length.
  /// </summary>
  [SerializeField] private BeatSecondVariable _timeBeforeIntroCompleteRegainControl;
  [Space]
  [SerializeField] private List<TreasureSequence> _fullSequence = new List<TreasureSequence>();
  [SerializeField] private LocalizedString _idleText;
  [SerializeField] private LocalizedString _openText;
  [SerializeField] private BeatSecondVariable _minimalTimeBeforeCompleteAnimation;
  /// <summary>
  /// Awake fills this with every ITween on this object. Each mash restarts them, and SkipMash stops
  /// them.
  /// </summary>
  private List<ITween> _mashTweens = new();
  private LocalizedString _mashTerm;
  [SerializeField] private BeatSecondVariable _waitTimeBeforeShowingRewards;
  [SerializeField] private BeatSecondVariable _timeForContinueButtonIn;
  [SerializeField] private BeatSecondVariable _waitTimeAfterComplete;
  [Space]
  [Header("Text")]
  [SerializeField] private Localize _actionText;
  [Header("FX")]
  [SerializeField] private PoolableObjectReference _mashVFX;
  /// <summary>
  /// Collects VFX acquired from the pool on each mash. Complete soft-destroys the ones still active
  /// and then sets this list to null.
  /// </summary>
  private List<ManuallyInitialized> _spawnedVFXObjects = new();
  [SerializeField] protected Transform _linkedParent;
  [SerializeField] protected Vector2 _spawnOffset = Vector2.zero;
  [SerializeField] protected Vector3 _spawnScale = Vector3.one;
  [SerializeField] private EventReference _mashSFX;
  [Space]
  [SerializeField] private EventReference _fallingSFX;
  [SerializeField] private EventReference _landingSFX;
  [SerializeField] private UIParticle _landingVFX;
  [SerializeField] private EventReference _openingSFX;
  [SerializeField] private UnityEvent _onOpen;
  [SerializeField, ParamRef] private string _progressParameter;
  [Space]
  [Header("Input")]
  [SerializeField] private InputActionAsset _inputAsset;
  [SerializeField, InputActionDropdown("_inputAsset")] private string _uiCancelActionString = "";
  [Header("Passives")]
  [SerializeField] private List<Image> _passiveImageUpgradeDisplays = new List<Image>();
  [Space]
  [SerializeField] private List<Image> _passiveRarityUpgradeDisplays = new List<Image>();

  [Header("Actives")]
  [SerializeField] private List<Image> _activeImageUpgradeDisplays = new List<Image>();
  [Space]
  [SerializeField] private List<Image> _activeRarityUpgradeDisplays = new List<Image>();

  [Space]
  [Header("Currency")]
  [SerializeField] private List<GameObject> _bonusCurrencyObjects = new List<GameObject>();
  [Space]
  [SerializeField] private List<TMP_Text> _bonusCurrencyText = new List<TMP_Text>();

  [Header("LinkedButton")]
  [SerializeField] private UIButton _skipButton;
  [SerializeField] private UIButton _continueButton;

  private const string START_ANIMATION_NAME = "Intro";
  private const string IDLE_ANIMATION_NAME = "Idle";
  private const string COMPLETE_ANIMATION_NAME = "Complete";
  private const string LOCK_ANIMATION_NAME = "Wiggle";

  /// <summary>
  /// Currency granted for each free upgrade slot that GetUpgrades could not fill.
  /// </summary>
  private const int FALLBACK_OPTION_CURRENCY_AMOUNT = 50;
  /// <summary>
  /// Sequence indices where each rarity tier ends. The chest's own rarity picks the final index, so
  /// an Epic chest stops after index 5.
  /// </summary>
  private const int COMMON_INDEX = 3;
  private const int EPIC_INDEX = 5;
  private const int LEGENDARY_INDEX = 7;
  /// <summary>
  /// Random plus-or-minus fraction of the total currency added to each partial currency target, so
  /// the shown count varies slightly between runs.
  /// </summary>
  private const float CURRENCY_VARIANCE = 0.02f;
  private const float CURRENCY_MAX_BEFORE_END = 0.5f;

  private const int PROGRESS_MAX = 1;
  private const int PROGRESS_MIN = 0;
  private const float PROGRESS_INDICATOR_SPEED = 5f;

  /// <summary>
  /// Value currently shown in the counter. IncreaseMoney starts each new count from here, so
  /// successive counts continue without jumping back.
  /// </summary>
  private float _currentDisplayedCurrency = 0;

  private Coroutine _activeRoutine;
  private Coroutine _moneyRoutine;
  private ChestData _data;
  private HeroXPController _xpController;

  /// <summary>
  /// _progressTarget is the logical progress in the range 0 to 1 that mashing drives.
  /// _progressMarkerPosition follows it for display only.
  /// </summary>
  private float _progressTarget;
  private float _progressMarkerPosition;
  private float _progressCurrentVelocity;
  private float _progressSequenceVelocity;
  private float _progressDecceleration;

  private int _currentIndex;
  private int _targetIndex;
  /// <summary>
  /// The previous and next rarity indices bound the current tier. Update measures progress against
  /// the span between them.
  /// </summary>
  private int _previousRarityIndex;
  private int _nextRarityIndex;

  private EChestRarity _currentRarity;
  private float _currencyPercentagePerIndex;
  /// <summary>
  /// One pending call to run after the active step finishes. PlayAnimation copies and clears it
  /// before invoking it.
  /// </summary>
  private UnityAction _onRoutineComplete;

  private InputDistributor _inputDistributor;
  private InputAction _uiCancelAction;

  private FMOD.Studio.PARAMETER_DESCRIPTION _progressParameterDescription;

  protected override void Awake()
  {
    base.Awake();
    if (InputDistributor.Instance != null)
    {
      _inputDistributor = InputDistributor.Instance;
      _uiCancelAction = _inputDistributor.InputActionAsset.FindAction(_uiCancelActionString);
    }

    if (!string.IsNullOrEmpty(_progressParameter))
    {
      // Looked up once. Update writes the parameter only if the description's guid is not null.
      RuntimeManager.StudioSystem.getParameterDescriptionByName(_progressParameter, out _progressParameterDescription);
    }

    _mashTweens = new List<ITween>(GetComponents<ITween>());
  }

  private void Update()
  {
    // The marker chases the target at up to 5 units per unscaled second, so it goes from 0 to full
    // in 0.2 s even while the game is paused.
    _progressMarkerPosition = Mathf.MoveTowards(_progressMarkerPosition, _progressTarget, Time.unscaledDeltaTime * PROGRESS_INDICATOR_SPEED);
    _progressBarLeft.fillAmount = _progressMarkerPosition;
    _progressBarRight.fillAmount = _progressMarkerPosition;

    _progressMarkerLeft.anchorMax = _progressMarkerLeft.anchorMin = new Vector2(_progressMarkerPosition, 0.5f);
    // The right marker mirrors the left one, moving from the opposite end.
    _progressMarkerRight.anchorMax = _progressMarkerRight.anchorMin = new Vector2(PROGRESS_MAX - _progressMarkerPosition, 0.5f);

    // Once full, progress stops moving and the prompt switches to the open text. The early return
    // skips the threshold check, and from here only OnMashPerformed calls TryOpenTreasure.
    if (_progressTarget >= PROGRESS_MAX)
    {
      _progressTarget = PROGRESS_MAX;
      _progressCurrentVelocity = 0;
      _actionText.SetTerm(_openText.mTerm);
      return;
    }

    // Velocity is integrated here and reduced at the end of each frame, so without mashing the
    // progress falls back and stops at 0 with the idle prompt.
    _progressTarget += Time.unscaledDeltaTime * _progressCurrentVelocity;
    if (_progressTarget <= PROGRESS_MIN)
    {
      _progressTarget = PROGRESS_MIN;
      _progressCurrentVelocity = 0;
      _actionText.SetTerm(_idleText.mTerm);
      return;
    }

    if (!_progressParameterDescription.guid.IsNull)
    {
      RuntimeManager.StudioSystem.setParameterByID(_progressParameterDescription.id, _progressTarget);
    }

    // With previous -1, next 3 and current 1, a step opens at progress (1+1)/(3+1) = 0.5; index 0
    // opens at 0.25. The non-zero span check keeps the division defined.
    if (_nextRarityIndex - _previousRarityIndex != 0 && _progressTarget >= ((float)_currentIndex - _previousRarityIndex) / ((float)_nextRarityIndex - _previousRarityIndex) * PROGRESS_MAX)
    {
      TryOpenTreasure();
    }

    _actionText.SetTerm(_mashTerm.mTerm);

    // Deceleration applies after the threshold check and can drive velocity negative, pulling
    // progress back down.
    _progressCurrentVelocity -= _progressDecceleration * Time.unscaledDeltaTime;
  }

  private void OnDestroy()
  {
    if (_introTween != null)
    {
      _introTween.OnTweenComplete -= StartIntro;
    }

    if (_inputDistributor != null)
    {
      // Removes both the mash-phase and the completion-phase handlers. Removing a delegate that
      // was never added has no effect.
      _inputDistributor.OnChestMashPerformed -= OnMashPerformed;
      _uiCancelAction.performed -= SkipMash;
      _inputDistributor.OnChestMashPerformed -= Complete;
      _uiCancelAction.performed -= Complete;
    }

    if (_skipButton != null)
    {
      _skipButton.OnPressed.RemoveListener(SkipMash);
    }

    if (_continueButton != null)
    {
      _continueButton.OnPressed.RemoveListener(Complete);
    }
  }

  public void Initialize(ChestData data)
  {
    _data = data;
    _currentDisplayedCurrency = 0;
    _currentIndex = 0;
    // Starting the first tier at -1 gives it a span of 4 indices (-1 to 3), so its steps trigger
    // at quarter intervals.
    _previousRarityIndex = -1;
    _nextRarityIndex = COMMON_INDEX;
    _currentRarity = EChestRarity.Common;
    _progressTarget = 0;
    _onRoutineComplete = null;
    _animator.enabled = false;
    _chestDisplay.sprite = _fallingChestSprite;
    _lockDisplay.enabled = false;

    if (_inputButton != null)
    {
      _inputButton.SetActive(true);
    }

    // Loads step 0's mash parameters so the first presses work before any step has played.
    if (_currentIndex < _fullSequence.Count)
    {
      _progressSequenceVelocity = _fullSequence[_currentIndex].ProgressVelocity;
      _progressDecceleration = _fullSequence[_currentIndex].ProgressDecceleration;
      _mashTerm = _fullSequence[_currentIndex].MashTerm;
    }

    if (!_fallingSFX.IsNull)
    {
      RuntimeManager.PlayOneShot(_fallingSFX);
    }

    // Picks the final index and each step's share of currency. Every rarity's steps add up to half
    // of _data.Currency (Common 3 × 1/6, Epic 5/10, Legendary 7/14). The final open then counts up
    // to the full amount.
    switch (data.Rarity)
    {
      case EChestRarity.Common:
        _targetIndex = COMMON_INDEX;
        _currencyPercentagePerIndex = PROGRESS_MAX / 6f;
        break;

      case EChestRarity.Epic:
        _targetIndex = EPIC_INDEX;
        _currencyPercentagePerIndex = PROGRESS_MAX / 10f;
        break;

      case EChestRarity.Legendary:
        _targetIndex = LEGENDARY_INDEX;
        _currencyPercentagePerIndex = PROGRESS_MAX / 14f;
        break;
    }

    if (_introTween != null)
    {
      _introTween.StartTween();

      if (!_fallingSFX.IsNull)
      {
        RuntimeManager.PlayOneShot(_fallingSFX);
      }

      // Intro unsubscribes this handler, so the tween's completion starts the intro only once.
      _introTween.OnTweenComplete += StartIntro;
      return;
    }

    StartIntro();
  }

  private void StartIntro()
  {
    StartCoroutine(Intro());
  }

  private IEnumerator Intro()
  {
    if (_introTween != null)
    {
      _introTween.OnTweenComplete -= StartIntro;
    }

    if (_landingVFX != null)
    {
      _landingVFX.Play();
    }

    if (!_landingSFX.IsNull)
    {
      RuntimeManager.PlayOneShot(_landingSFX);
    }

    _animator.enabled = true;
    _animator.Play(START_ANIMATION_NAME);
    // Waits one frame so the animator is in the Intro state before its length is read.
    yield return null;

    var timeUntilMashEnabled = _animator.GetCurrentAnimatorStateInfo(0).length - (float)_timeBeforeIntroCompleteRegainControl.GetSeconds();

    yield return new WaitForSecondsRealtime(timeUntilMashEnabled);

    yield return new WaitForSecondsRealtime(_timeBeforeIntroCompleteRegainControl);

    _animator.Play(IDLE_ANIMATION_NAME);
    _lockDisplay.enabled = true;

    // Mash, cancel and skip input are connected only after the landing animation finishes.
    if (_inputDistributor != null)
    {
      _inputDistributor.OnChestMashPerformed += OnMashPerformed;
      _uiCancelAction.performed += SkipMash;
    }

    if (_skipButton != null)
    {
      _skipButton.OnPressed.AddListener(SkipMash);
      _skipButton.gameObject.SetActive(true);
    }

    if (_continueButton != null)
    {
      _continueButton.gameObject.SetActive(false);
    }
  }

  private void OnMashPerformed()
  {
    // Each press adds the step's velocity, capped at that velocity. For example, with a step
    // velocity of 1, a current velocity of -0.3 becomes 0.7, and the next press takes it to 1.0,
    // not 1.7.
    _progressCurrentVelocity = Mathf.Min(_progressSequenceVelocity, _progressCurrentVelocity + _progressSequenceVelocity);

    if (_progressTarget >= PROGRESS_MAX)
    {
      TryOpenTreasure();
    }

    if (_mashTweens != null)
    {
      foreach (var tween in _mashTweens)
      {
        tween.StopTween();
        tween.StartTween();
      }
    }

    if (_lockAnimator != null)
    {
      // Restarts the wiggle from time 0 on any layer, so rapid presses retrigger it.
      _lockAnimator.Play(LOCK_ANIMATION_NAME, -1, 0);
    }

    if (_mashVFX != null)
    {
      // The offset is scaled by the parent's local scale so the effect lands in the same relative
      // spot; z is fixed at 1.
      Vector3 spawnPosition = new Vector3(_spawnOffset.x * _linkedParent.localScale.x, _spawnOffset.y * _linkedParent.localScale.y, 1f);
      PooledObjects.Instance.AcquireObject(_mashVFX, new VFXContext(gameObject, spawnPosition, transform.rotation, _spawnScale, _linkedParent), VFXSpawned);
    }

    if (!_mashSFX.IsNull)
    {
      RuntimeManager.PlayOneShot(_mashSFX);
    }
  }

  private void VFXSpawned(ManuallyInitialized manuallyInitialized)
  {
    if (manuallyInitialized.TryGetComponent(out VFXObject vfx) && vfx.Loops)
    {
      vfx.SoftDestroy();
    }

    // The Contains check keeps a reused pooled object listed only once.
    if (!_spawnedVFXObjects.Contains(manuallyInitialized))
    {
      _spawnedVFXObjects.Add(manuallyInitialized);
    }
  }

  public void TryOpenTreasure()
  {
    // Starts a step if none is running. Otherwise it queues itself once, so a threshold crossed
    // mid-animation still opens a step afterwards. Further calls while one is queued change
    // nothing.
    if (_activeRoutine == null)
    {
      _activeRoutine = StartCoroutine(PlayAnimation(true));
      return;
    }

    if (_onRoutineComplete == null)
    {
      _onRoutineComplete = TryOpenTreasure;
    }
  }

  private void SkipMash(InputAction.CallbackContext context)
  {
    SkipMash();
  }

  private void SkipMash()
  {
    if (_mashTweens != null)
    {
      foreach (var tween in _mashTweens)
      {
        tween.StopTween();
      }
    }

    if (_inputDistributor != null)
    {
      _inputDistributor.OnChestMashPerformed -= OnMashPerformed;
      _uiCancelAction.performed -= SkipMash;
    }

    if (_skipButton != null)
    {
      _skipButton.OnPressed.RemoveListener(SkipMash);
      _skipButton.transform.parent.gameObject.SetActive(false);
    }

    if (_inputButton != null)
    {
      _inputButton.SetActive(false);
    }

    // Jumping to the final index makes the next PlayAnimation take its opening branch straight
    // away.
    _currentIndex = _targetIndex;

    if (_activeRoutine == null)
    {
      _activeRoutine = StartCoroutine(PlayAllAnimations());
    }
    else
    {
      // If a step is running, SkipMash runs again when that step reports completion.
      _onRoutineComplete = SkipMash;
    }
  }

  private IEnumerator DisplayAndApplyUpgrades()
  {
    _xpController = Hero.Instance.HeroXPController;
    // Requests FreeUpgrades choices and applies each one immediately. Each choice is shown in slot
    // i of the passive or active lists by type. Slots past a list's length are skipped.
    List<LevelChoice> choices = _xpController.GetUpgrades(_data.FreeUpgrades);

    _currencyObject.SetActive(true);
    for (int i = 0; i < choices.Count; i++)
    {
      LevelChoice choice = choices[i];

      _xpController.SelectChoice(choice);

      if (choice is PassiveUpgradeChoice passiveChoice)
      {
        if (_passiveImageUpgradeDisplays.Count > i)
        {
          _passiveImageUpgradeDisplays[i].sprite = passiveChoice.Passive.SkillSprite;
          _passiveImageUpgradeDisplays[i].transform.parent.gameObject.SetActive(true);
        }

        if (_passiveRarityUpgradeDisplays.Count > i)
        {
          _passiveRarityUpgradeDisplays[i].sprite = GameDataTouchpoint.Instance.GetImageForRarity(passiveChoice.Passive.Rarity);
        }
      }
      else if (choice is WeaponUpgradeChoice weaponChoice)
      {
        if (_activeImageUpgradeDisplays.Count > i)
        {
          _activeImageUpgradeDisplays[i].sprite = weaponChoice.Weapon.SkillSprite;
          _activeImageUpgradeDisplays[i].transform.parent.gameObject.SetActive(true);
        }

        if (_activeRarityUpgradeDisplays.Count > i)
        {
          _activeRarityUpgradeDisplays[i].sprite = GameDataTouchpoint.Instance.GetImageForRarity(weaponChoice.Weapon.Rarity, true);
        }
      }
    }

    // For example, with FreeUpgrades 3 and 1 choice returned, 2 × 50 currency is granted and shown
    // in bonus slots 1 and 2.
    if (choices.Count < _data.FreeUpgrades)
    {
      for (int i = 0, amount = _data.FreeUpgrades - choices.Count; i < amount; ++i)
      {
        _xpController.ChangeCurrency(FALLBACK_OPTION_CURRENCY_AMOUNT);
        if (_bonusCurrencyObjects.Count > i + choices.Count)
        {
          _bonusCurrencyObjects[i + choices.Count].SetActive(true);
          _bonusCurrencyText[i + choices.Count].text = FALLBACK_OPTION_CURRENCY_AMOUNT.ToString();
        }
      }
    }

    yield return new WaitForBeatSecondsRealtime(_timeForContinueButtonIn);
    if (_continueButton != null)
    {
      _continueButton.gameObject.SetActive(true);
    }

    yield return new WaitForBeatSecondsRealtime(_waitTimeAfterComplete);
    // The chest's currency is applied before Complete listeners are attached, so the window cannot
    // close before the currency is granted.
    _xpController.ChangeCurrency(_data.Currency);

    if (_inputDistributor != null)
    {
      _inputDistributor.OnChestMashPerformed += Complete;
      _uiCancelAction.performed += Complete;
    }

    if (_continueButton != null)
    {
      _continueButton.OnPressed.AddListener(Complete);
    }

    yield break;
  }

  private IEnumerator PlayAnimation(bool independent)
  {
    // Final branch. It stops all progress and pins the bar full. Raising the index past the target
    // ends the PlayAllAnimations loop.
    if (_currentIndex >= _targetIndex)
    {
      _progressSequenceVelocity = 0;
      _progressDecceleration = 0;
      _progressCurrentVelocity = 0;
      _progressTarget = 1f;
      _currentIndex++;

      if (_inputDistributor != null)
      {
        _inputDistributor.OnChestMashPerformed -= OnMashPerformed;
        _uiCancelAction.performed -= SkipMash;
      }

      if (_skipButton != null)
      {
        _skipButton.OnPressed.RemoveListener(SkipMash);
        _skipButton.gameObject.SetActive(false);
      }

      if (_inputButton != null)
      {
        _inputButton.SetActive(false);
      }

      yield return new WaitForBeatSecondsRealtime(_minimalTimeBeforeCompleteAnimation);

      _animator.Play(COMPLETE_ANIMATION_NAME + _data.Rarity.ToString());
      _lockAnimator.Play(COMPLETE_ANIMATION_NAME);
      _onOpen?.Invoke();

      if (!_openingSFX.IsNull)
      {
        RuntimeManager.PlayOneShot(_openingSFX);
      }

      if (_moneyRoutine != null)
      {
        StopCoroutine(_moneyRoutine);
      }
      // The counter runs to the full currency over the three waits combined, which matches the
      // time until Complete becomes available.
      float increaseDuration = (float)(_waitTimeBeforeShowingRewards.GetSeconds() + _timeForContinueButtonIn.GetSeconds() + _waitTimeAfterComplete.GetSeconds());
      _moneyRoutine = StartCoroutine(IncreaseMoney(increaseDuration, _data.Currency));

      yield return new WaitForSecondsRealtime((float)_waitTimeBeforeShowingRewards.GetSeconds());

      // Cleared here even when run from PlayAllAnimations, before upgrades start.
      _activeRoutine = null;

      StartCoroutine(DisplayAndApplyUpgrades());

      yield break;
    }

    if (_currentIndex < _fullSequence.Count)
    {
      TreasureSequence sequence = _fullSequence[_currentIndex];
      _animator.Play(sequence.AnimationName);

      _progressSequenceVelocity = sequence.ProgressVelocity;
      _progressDecceleration = sequence.ProgressDecceleration;
      _mashTerm = sequence.MashTerm;

      sequence.OnSequenceStart?.Invoke();

      if (!sequence.CrackEvent.IsNull)
      {
        RuntimeManager.PlayOneShot(sequence.CrackEvent);
      }

      // Reaching the tier's end index resets progress and moves to the next span. At index 3 in
      // Common (-1 to 3), previous becomes 3, rarity becomes Epic, and next becomes 5.
      if (_currentIndex >= _nextRarityIndex)
      {
        _progressTarget = 0;
        _previousRarityIndex = _nextRarityIndex;
        _currentRarity++;

        switch (_currentRarity)
        {
          case EChestRarity.Common:
            _nextRarityIndex = COMMON_INDEX;
            break;

          case EChestRarity.Epic:
            _nextRarityIndex = EPIC_INDEX;
            break;

          case EChestRarity.Legendary:
            _nextRarityIndex = LEGENDARY_INDEX;
            break;
        }
      }

      _currentIndex++;

      if (_moneyRoutine != null)
      {
        StopCoroutine(_moneyRoutine);
      }
      // For example, with Currency 1000 and a Common chest, when the index becomes 2 the target is
      // 1000 × (2/6 ± 0.02), which falls between 313 and 353.
      int targetCurrency = (int)(_data.Currency * ((_currentIndex) * _currencyPercentagePerIndex + Random.Range(-CURRENCY_VARIANCE, CURRENCY_VARIANCE)));
      _moneyRoutine = StartCoroutine(IncreaseMoney((float)sequence.CurrencyDuration.GetSeconds(), targetCurrency));

      yield return null;


      // Read after one frame so the state info belongs to the step's animation; the routine then
      // waits for the whole clip.
      var waitTime = _animator.GetCurrentAnimatorStateInfo(0).length;
      yield return new WaitForSecondsRealtime(waitTime);
    }

    // Only a step started by TryOpenTreasure clears _activeRoutine. Under PlayAllAnimations, the
    // outer routine keeps it set until its loop ends.
    if (independent)
    {
      _activeRoutine = null;
    }

    // The callback is copied and cleared before it runs, so it can queue a new follow-up without
    // that follow-up being wiped.
    UnityAction onRoutineComplete = _onRoutineComplete;
    _onRoutineComplete = null;
    onRoutineComplete?.Invoke();
  }

  private IEnumerator PlayAllAnimations()
  {
    // Plays steps back to back until the final branch pushes the index past the target.
    while (_currentIndex <= _targetIndex && _fullSequence.Count >= _currentIndex)
    {
      yield return PlayAnimation(false);
    }

    _activeRoutine = null;
  }

  private IEnumerator IncreaseMoney(float duration, int targetCurrency)
  {
    float remainingTime = duration;
    float totalTime = remainingTime;
    float oldCurrencyAmount = _currentDisplayedCurrency;

    while (remainingTime > 0)
    {
      // With t = remaining/total and the arguments in this order, the value moves from the old
      // amount at t = 1 toward the target as t approaches 0.
      _currentDisplayedCurrency = Mathf.Lerp(targetCurrency, oldCurrencyAmount, remainingTime / totalTime);
      _currencyDisplay.text = _currentDisplayedCurrency.ToString("F0");

      yield return null;
      remainingTime -= Time.unscaledDeltaTime;
    }

    _moneyRoutine = null;
  }

  private void Complete()
  {
    if (_inputDistributor != null)
    {
      _inputDistributor.OnChestMashPerformed -= Complete;
      _uiCancelAction.performed -= Complete;
    }

    if (_continueButton != null)
    {
      _continueButton.OnPressed.RemoveListener(Complete);
    }

    // Only effects still active are soft-destroyed. Inactive ones have presumably already gone
    // back to the pool.
    foreach (var vfx in _spawnedVFXObjects)
    {
      if (vfx != null && vfx.gameObject.activeSelf)
      {
        vfx.SoftDestroy();
      }
    }
    _spawnedVFXObjects = null;

    // Leaves the window first, then resumes the game paused for the chest.
    Back();
    PaceController.Instance.ResumeGame();
  }

  private void Complete(InputAction.CallbackContext context)
  {
    Complete();
  }
}
