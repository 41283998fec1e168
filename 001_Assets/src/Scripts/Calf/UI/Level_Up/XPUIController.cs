/*
 * Runs the level-up flow on top of the inherited window stack. Once the game pre-starts, it
 * follows the hero's XP controller: XP changes move a fast and a lagging slider, and a level-up
 * starts a fade coroutine. That coroutine opens either a sin dialogue window, whose callback later
 * opens the choice cards, or the cards directly. A chosen card, after a confirm window for new
 * weapons, is applied. Then either another level-up is chained, or all windows close and the
 * level-up visuals play before the game resumes. _activeRoutine acts as a lock that most steps
 * check, and _canLevel blocks level-ups until that flow ends.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.AddressableAssets;
using Peldedex.UI;
using Peldedex.Addressables;
using Peldedex.Logs;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

public class XPUIController : UIWindowStack
{
    [SerializeField] private Slider xpSlider = null;
    [SerializeField] private Slider _xpSliderLerped = null;
    [SerializeField] private TextMeshProUGUI levelText = null;
    /// <summary>
    /// Unscaled seconds the lagging slider takes to catch up with the main slider.
    /// </summary>
    [SerializeField] private float _lerpDuration = 0.1f;
    [SerializeField] private Image _background = null;

    [SerializeField] private AssetReferenceGameObject _sinAddressable = null;
    [SerializeField] private AssetReferenceGameObject _levelAddressable = null;
    [SerializeField] private AssetReferenceGameObject _confirmWindowReference = null;

    [SerializeField] private TutorialCreator _sinTutorial = null;
    [SerializeField] private TutorialCreator _choiceTutorial = null;
    [SerializeField] private TutorialCreator _gridTutorial = null;

    [SerializeField] private float _tutorialIntroDelay = 1.75f;
    [SerializeField] private float _postSelectionDelay = 1f;
    [SerializeField] private float _continueDelay = 1f;
    [SerializeField] private float _fadeDuration = 0.1f;

    /// <summary>
    /// The one-argument constructor makes this 0.4 seconds, not beats; it is waited after the final
    /// fade, before the level-up visuals.
    /// </summary>
    [SerializeField] private BeatSecondVariable _preExitFXTime = new BeatSecondVariable(0.4f);

    [SerializeField] private ParticleSystem _flameVFX = null;

    [Tooltip("This chance is set after getting a dialogue")]
    [SerializeField, Range(0f, 100f)] private float _baseDialogueChance = 1f;
    [Tooltip("Added to base on every level up that does not trigger dialogue")]
    [SerializeField, Range(0f, 100f)] private float _chanceIncreasePerLevel = 1f;
    [Tooltip("This reduces the increase per level every time a dialogue is triggered")]
    [SerializeField, Range(0f, 100f)] private float _chanceDecreacePerDialogue = 1f;

    [SerializeField] private InitialStats _stats = null;
    [SerializeField] private PoolableObjectReference _knockback  = null;

    [SerializeField] protected FMODUnity.EventReference _onSinAppearSFX = default;
    [SerializeField] protected FMODUnity.EventReference _onCardAppearSFX = default;
    [SerializeField] protected FMODUnity.EventReference _onRerollItemSFX = default;
    [SerializeField] protected FMODUnity.EventReference _onRerollSinSFX = default;
    [SerializeField] protected FMODUnity.EventReference _onCardSelectSFX = default;
    [SerializeField] protected FMODUnity.EventReference _onCardPlacedSFX = default;

    private List<LevelChoice> _levelChoices = null;
    private HeroXPController _heroXpController = null;
    
    /// <summary>
    /// Coroutine currently driving the flow. While it is non-null, no new flow coroutine starts,
    /// and selections, confirmations, window hiding and opening the cards are ignored.
    /// </summary>
    private Coroutine _activeRoutine = null;

    /// <summary>
    /// Index into _levelChoices of the picked card; -1 means none.
    /// </summary>
    private int _selectedIndex = -1;
    private ESin _currentSin = ESin.Invalid;
    private bool _isNew = false;
    
    private float _dialogueChance = 0f;
    /// <summary>
    /// Rerolls made during the current level-up, passed to each window and reset to 0 once a choice
    /// is confirmed.
    /// </summary>
    private int _costIncrease = 0;

    /// <summary>
    /// Lerp state for the lagging slider: target value, value when the lerp began, and unscaled
    /// seconds left.
    /// </summary>
    private float _xpTargetLerped = 0f;
    private float _initialLerpXP = 0f;
    private float _remainingLerp = 0f;

    private LevelUpWindow _currentWindow = null;
    private SinWindow _sinWindow = null;
    
    /// <summary>
    /// Pause before a chained level-up: half a second, since this constructor sets seconds.
    /// </summary>
    private BeatSecondVariable _chainedLevelupDelay = new(0.5f);
    /// <summary>
    /// Cleared when a level-up starts or the hero dies, and set again only in PostLevelupVisuals
    /// while the hero is alive, so OnLevelUp drops level-ups that fire mid-flow.
    /// </summary>
    private bool _canLevel = true;

    private void Start()
    {
        // Hero subscriptions wait for PreGameStart; only that event is hooked here.
        if (GameDataTouchpoint.Instance != null)
            GameDataTouchpoint.Instance.OnPreStartGame += PreGameStart;

        SetSliderValue(0f);
    }

    private void OnDestroy()
    {
        if (_heroXpController != null)
        {
            _heroXpController.OnLevelup -= OnLevelUp;
            _heroXpController.OnExpModified -= SetSliderValue;
        }

        if(_sinTutorial != null )
            _sinTutorial.OnTutorialStop -= OnSinTutorialClosed;
        if(_choiceTutorial != null )
            _choiceTutorial.OnTutorialStop -= OnChoiceTutorialClosed;        
        if(_gridTutorial != null )
            _gridTutorial.OnTutorialStop -= OnGridTutorialClosed;

        if (GameDataTouchpoint.Instance != null)
            GameDataTouchpoint.Instance.OnPreStartGame -= PreGameStart;

        if (Hero.Instance != null && Hero.Instance.HeroHealth != null)
            Hero.Instance.HeroHealth.OnDeath -= OnDeath;
    }

    private void Update()
    {
        // Uses unscaled time, so the animation does not depend on Time.timeScale.
        if (_remainingLerp > 0f && _lerpDuration != 0f)
        {
            _remainingLerp -= Time.unscaledDeltaTime;

            if (_remainingLerp < 0f)
            {
                _xpSliderLerped.value = _xpTargetLerped;
            }
            else
            {
                // The fraction falls from 1 to 0, moving from the start value to the target: a
                // duration of 0.1, start 0.2, target 0.6 and 0.05 s left give 0.4.
                _xpSliderLerped.value = Mathf.Lerp(_xpTargetLerped, _initialLerpXP, _remainingLerp / _lerpDuration);
            }
        }
    }

    public void SetChoiceTutorial(TutorialCreator tutorialCreator)
    {
        // Replaces the tutorial only when none is set or its window is not open, so a running
        // tutorial is not swapped out.
        if (_choiceTutorial == null || _choiceTutorial.CurrentWindow == null)
            _choiceTutorial = tutorialCreator;
    }

    /// <summary>
    /// Same rule as SetChoiceTutorial.
    /// </summary>
    public void SetGridTutorial(TutorialCreator tutorialCreator)
    {
        if (_gridTutorial == null || _gridTutorial.CurrentWindow == null)
            _gridTutorial = tutorialCreator;
    }

    private void PreGameStart()
    {
        if (Hero.Instance != null)
        {
            _heroXpController = Hero.Instance.HeroXPController;
            Hero.Instance.HeroHealth.OnDeath += OnDeath;
        }
        _background.gameObject.SetActive(false);
        // Resets the dialogue chance to its base for the new game.
        _dialogueChance = _baseDialogueChance;
        _heroXpController.OnLevelup += OnLevelUp;
        _heroXpController.OnExpModified += SetSliderValue;
        levelText.text = _heroXpController.CurrentLevel.ToString(StringHelper.Culture);
    }

    private void OnDeath(GameObject lastOrigin)
    {
        // Blocks any further level-up; PostLevelupVisuals re-enables it only while health is above
        // zero.
        _canLevel = false;

        // Stops a flow that was cut off midway, disabling its fade and resuming a paused game at
        // once.
        if (_activeRoutine != null)
        {
            StopCoroutine(_activeRoutine);
            _activeRoutine = null;
            Fader.Instance.DisableFade();
            if (PaceController.Instance.IsPaused)
                PaceController.Instance.ResumeInstantly();
        }

        // Any open sin or choice window is closed through the stack.
        if (_currentWindow != null || _sinWindow != null)
            StartCoroutine(CloseAllWindows());

        if (Hero.Instance != null)
            if (Hero.Instance.HeroHealth != null)
                Hero.Instance.HeroHealth.OnDeath -= OnDeath;
    }

    private void OnLevelUp()
    {
        if (_canLevel)
        {
            _canLevel = false;
            // GetLevelupChoices writes the sin, and whether it is new, into the fields by
            // reference, and those same values are passed on.
            ProcessNewLevel(_heroXpController.GetLevelupChoices(ref _currentSin, ref _isNew), _currentSin, _isNew);
        }
    }

    public void SetSliderValue(float value)
    {
        // The main slider jumps at once; the lagging one restarts its lerp from where it is now.
        xpSlider.value = value;
        _xpTargetLerped = value;
        
        _initialLerpXP = _xpSliderLerped.value;
        _remainingLerp = _lerpDuration;

        if (value <= _xpSliderLerped.value)
            _xpSliderLerped.value = value;
    }

    public void ProcessNewLevel(List<LevelChoice> levelChoices, ESin currentSin, bool isNew)
    {
        _levelChoices = levelChoices;
        _currentSin = currentSin;
        _isNew = isNew;

        // If a flow is already running, the new choices are stored but no second coroutine starts.
        if (_activeRoutine == null) _activeRoutine = StartCoroutine(LevelUpWithFade());
    }

    private IEnumerator LevelUpWithFade()
    {
        // Fades from 0 to 1 over _fadeDuration real seconds before showing the background.
        Fader.Instance.StartFading(0, 1, _fadeDuration, true);
        yield return new WaitForSecondsRealtime(_fadeDuration);

        _background.gameObject.SetActive(true);
        float random = UnityEngine.Random.Range(0, 100);

        // A sin dialogue needs a valid sin plus either a new sin or a roll under the chance; with
        // a chance of 4, rolls 0 to 3 show it.
        if (_currentSin != ESin.Invalid && (_isNew || random < _dialogueChance))
        {
            UIWindow.Open(_sinAddressable, null, SinOpenedCallback, ECanvasType.Main);
            PostEvent(_onSinAppearSFX);

            yield return null;
            
            Fader.Instance.StartFading(1, 0, _fadeDuration, true);
            yield return new WaitForSecondsRealtime(_fadeDuration);
            
            // The sin window's button stays disabled until OnSinTutorialClosed turns it back on.
            if (_sinTutorial != null)
            {
                if (_sinWindow != null)
                    _sinWindow.ToggleButton(false);

                yield return new WaitForSecondsRealtime(_tutorialIntroDelay);

                _sinTutorial.OnTutorialStop += OnSinTutorialClosed;
                _sinTutorial.StartTutorial();
                yield return null;
            }

            // A repeated sin's dialogue shrinks the per-level increase, never below 0, and resets
            // the chance; with increase 1 and decrease 1, the chance then stays at base.
            if(!_isNew)
            {
                _chanceIncreasePerLevel -= _chanceDecreacePerDialogue;
                _chanceIncreasePerLevel = Mathf.Max(_chanceIncreasePerLevel, 0);
                _dialogueChance = _baseDialogueChance;
            }
            
            // Ends without opening the cards; the sin window's callback does that through
            // OpenLevelOptionsIfReady, which needs _activeRoutine to be null.
            _activeRoutine = null;
            yield break;
        }

        yield return null;

        Fader.Instance.StartFading(1, 0, _fadeDuration, true);
        yield return new WaitForSecondsRealtime(_fadeDuration);

        _activeRoutine = null;

        // No dialogue this time, so the chance grows: base 1 and increase 1 give 2, then 3, on the
        // following plain level-ups.
        _dialogueChance += _chanceIncreasePerLevel;
        OpenLevelOptionsIfReady();
    }

    private void SinOpenedCallback(UIWindow window)
    {
        if(window is SinWindow sinWindow)
        {
            _sinWindow = sinWindow;
            // Hands the window OpenLevelOptionsIfReady as its callback.
            sinWindow.Initialize(_currentSin, OpenLevelOptionsIfReady, _isNew);
        }
    }

    private void OpenLevelOptions()
    {
        // PostLevelChoicesOpen starts the choice tutorial, and LevelChoicesOpen fills the cards.
        UIWindow.Open(_levelAddressable, PostLevelChoicesOpen, LevelChoicesOpen, ECanvasType.Main);
        PostEvent(_onCardAppearSFX);
    }

    private void PostLevelChoicesOpen(UIWindow uIWindow)
    {
        if (_choiceTutorial != null)
        {
            _choiceTutorial.OnTutorialStop += OnChoiceTutorialClosed;
            _choiceTutorial.StartTutorial();
        }
    }

    private void OpenLevelOptionsIfReady()
    {
        if (_activeRoutine == null)
        {
            // Clears the sin window reference, since the flow moves on to the cards.
            _sinWindow = null;
            PlayFlameVFX();
            OpenLevelOptions();
        }
    }

    private void LevelChoicesOpen(UIWindow window)
    {
        // Also called after each reroll to refresh the same window with the new choices, cost and
        // sin.
        if(window is LevelUpWindow levelUpWindow)
        {
            _currentWindow = levelUpWindow;
            levelUpWindow.Initialize(_levelChoices, SelectChoice, RerollSelection, RerollSinSelection, _costIncrease, _currentSin);
        }
    }
    
    private void RerollSelection(int baseCost)
    {
        PlayFlameVFX();

        var playerStats = Hero.Instance.PlayerStats;

        if (playerStats == null)
            return;

        // Needs at least one reroll; baseCost is then taken off the LevelUpRerolls stat through a
        // static buff.
        if (playerStats.GetBuffedStat(ECharacterStatType.LevelUpRerolls).GetAmount() <= 0)
            return;

        playerStats.UpdateStaticStatBuff(ECharacterStatType.LevelUpRerolls, new BaseStatUpgrade(-baseCost, 1, 0f));

        // This call passes true; RerollSinSelection passes false and also reads the new
        // CurrentSin.
        _levelChoices = Hero.Instance.HeroXPController.GetChoices(true, _levelChoices);
        _selectedIndex = -1;
        // Counts the reroll; the count goes to the window and resets on confirm.
        _costIncrease++;
        PostEvent(_onRerollItemSFX);

        if (_currentWindow != null)
            LevelChoicesOpen(_currentWindow);
    }

    private void RerollSinSelection(int baseCost)
    {
        PlayFlameVFX();

        var playerStats = Hero.Instance.PlayerStats;

        if (playerStats == null)
            return;

        if (playerStats.GetBuffedStat(ECharacterStatType.LevelUpRerolls).GetAmount() <= 0)
            return;
            
        playerStats.UpdateStaticStatBuff(ECharacterStatType.LevelUpRerolls, new BaseStatUpgrade(-baseCost, 1, 0f));

        _levelChoices = Hero.Instance.HeroXPController.GetChoices(false, _levelChoices);
        _currentSin = Hero.Instance.HeroXPController.CurrentSin;
        _selectedIndex = -1;
        _costIncrease++;
        PostEvent(_onRerollSinSFX);

        if (_currentWindow != null)
            LevelChoicesOpen(_currentWindow);
    }

    private void SelectChoice(int index)
    {
        // Ignored while a flow runs, so repeated clicks during the delay select only once.
        if (_activeRoutine == null)
            _activeRoutine = StartCoroutine(DelayedChoiceSelect(index));
    }

    private IEnumerator DelayedChoiceSelect(int index)
    {
        // Waits a frame, locks the current window, then plays the select sound.
        yield return null;

        if (_currentWindow != null)
            _currentWindow?.Lock();

        PostEvent(_onCardSelectSFX);

        yield return new WaitForSecondsRealtime(_postSelectionDelay);

        _selectedIndex = index;

        // New weapons need a confirm window; _activeRoutine stays set until OnConfirmWindowCreated
        // clears it, blocking other selections meanwhile.
        if (_levelChoices[_selectedIndex] is NewWeaponChoice)
        {
            UIWindow.Open(_confirmWindowReference, null, OnConfirmWindowCreated, ECanvasType.Main);

            if (_gridTutorial != null)
            {
                _gridTutorial.OnTutorialStop += OnGridTutorialClosed;
                _gridTutorial.StartTutorial();
            }
        }
        else
        {
            // Other choices apply at once with index -1, after the lock is released so that
            // OnConfirm's check passes.
            _activeRoutine = null;
            OnConfirm(-1);
        }
    }
    
    private void OnConfirmWindowCreated(UIWindow window)
    {
        _activeRoutine = null;

        if(window is LevelUpWindow levelUpWindow)
        {
            // The confirm window shows only the picked card, and its OnConfirm callback passes
            // back the index the window reports.
            List<LevelChoice> chosen = new List<LevelChoice>();
            chosen.Add(_levelChoices[_selectedIndex]);
            levelUpWindow.Initialize(chosen, OnConfirm, null, null, _costIncrease, _currentSin);
        }
    }

    private void OnConfirm(int index = -1)
    {
        if (_activeRoutine == null)
        {
            // Applies the choice, stores the index on a new weapon, and resets the reroll count
            // for the next level.
            _currentWindow = null;
            ChoiceSelected(_levelChoices[_selectedIndex], index);
            _costIncrease = 0;
            PostEvent(_onCardPlacedSFX);

            // When TryConsumeMultiLevel returns true, a chained level-up starts; otherwise the
            // windows close and play continues.
            if (_heroXpController.TryConsumeMultiLevel())
            {
                if (_activeRoutine == null)
                    _activeRoutine = StartCoroutine(DelayedLevelUp());
            }
            else
            {
                HideWindows();
            }
        }
    }

    private IEnumerator DelayedLevelUp()
    {
        // Waits half a second of real time by default, then fetches fresh choices with no previous
        // list.
        yield return new WaitForBeatSecondsRealtime(_chainedLevelupDelay);

        _isNew = false;
        _levelChoices = Hero.Instance.HeroXPController.GetChoices(
            false,
            null
        );
        _currentSin = Hero.Instance.HeroXPController.CurrentSin;
        _selectedIndex = -1;

        // The nested LevelUpWithFade clears _activeRoutine itself, before either opening the cards
        // or leaving that to the sin window.
        yield return LevelUpWithFade();

        _activeRoutine = null;
    }

    private void HideWindows()
    {
        if (_activeRoutine == null)
            _activeRoutine = StartCoroutine(CloseWindowsAndContinue());
    }

    private IEnumerator CloseAllWindows()
    {
        // The inherited _modifyingStack flag keeps two closers from popping the stack at once; the
        // second gives up with a warning.
        if(_modifyingStack)
        {
            this.PostWarning("Attempting to close a window while the window stack is being modified, aborting");
            yield break;
        }

        _modifyingStack = true;

        while (_windowStack.Count > 0)
        {
            var topWindow = _windowStack.Pop();
            yield return topWindow.CloseAnimation();

            OnWindowClosed?.Invoke(topWindow);
            // When the last window is popped, the stack-clearing events are unhooked and
            // OnLastWindowClosed fires before its instance is released.
            if (_windowStack.Count == 0)
            {
                UnassignStackClearingEvents();
                OnLastWindowClosed?.Invoke(topWindow);
            }
            AddressableLoadHelper.ReleaseAddressableInstance(topWindow.gameObject);
        }

        _modifyingStack = false;
    }

    private IEnumerator CloseWindowsAndContinue()
    {
        // Order: wait, fade out, close every window, hide the background, fade back, wait
        // _preExitFXTime, then play the hero's level-up visuals.
        yield return new WaitForSecondsRealtime(_continueDelay);

        Fader.Instance.StartFading(0, 1, _fadeDuration, true);
        yield return new WaitForSecondsRealtime(_fadeDuration);

        yield return CloseAllWindows();
        _background.gameObject.SetActive(false);

        Fader.Instance.StartFading(1, 0, _fadeDuration, true);
        yield return new WaitForSecondsRealtime(_fadeDuration);

        // GetSeconds converts a beat value to seconds, and the implicit float cast takes its
        // Duration.
        yield return new WaitForSecondsRealtime(_preExitFXTime.GetSeconds());

        if(Hero.Instance == null)
            yield break;

        // Passes PostLevelupVisuals, which resumes the game and re-enables leveling.
        yield return Hero.Instance.HeroXPController.PlayLevelupVisuals(null, PostLevelupVisuals);
        
        _activeRoutine = null;
    }

    private void PostLevelupVisuals()
    {
        if (PaceController.Instance != null)
            PaceController.Instance.ResumeGame();

        // When a knockback prefab is set, one is taken from the pool at the hero's position and
        // exploded through its AOE component.
        if (_knockback != default)
        {
            PooledObjects.Instance.AcquireObject(_knockback, 
                new DamageContext(this.gameObject, Hero.Instance.transform.position, Quaternion.identity, null, _stats), 
                (manuallyInitialized) => 
                {
                    if(manuallyInitialized.TryGetComponent<AOE>(out var knockback))
                    {
                        knockback.Explose();    
                    }
                });
        }

        levelText.text = _heroXpController.CurrentLevel.ToString(StringHelper.Culture);

        _isNew = false;

        // Leveling is re-enabled only for a living hero, so a death during the flow keeps
        // level-ups blocked.
        if (Hero.Instance != null
        && Hero.Instance.HeroHealth != null
        && Hero.Instance.HeroHealth.CurrentHealth > 0)
        {
            _canLevel = true;
            if(Hero.Instance.HeroXPController != null)
                Hero.Instance.HeroXPController.IsLevelingUp = false;
        }

        // Resets the sin, so the next level-up has none unless GetLevelupChoices supplies one.
        _currentSin = ESin.Invalid;
    }

    public void ChoiceSelected(LevelChoice levelChoice, int index = -1)
    {
        // The index from the confirm window, or -1, is stored on a new weapon before the XP
        // controller applies the choice.
        if(levelChoice is NewWeaponChoice newWeapon)
        {
            newWeapon.Index = index;
        }
        _heroXpController.SelectChoice(levelChoice);
        _selectedIndex = -1;
    }

    private void PlayFlameVFX()
    {
        _flameVFX.Play();
    }

    private void PostEvent(FMODUnity.EventReference sfxEvent)
    {
        // Empty event references are skipped instead of played.
        if (!sfxEvent.IsNull)
            FMODUnity.RuntimeManager.PlayOneShot(sfxEvent);
    }

    private void OnGridTutorialClosed()
    {
        // Each tutorial handler unhooks itself and records completion under its own statistics
        // key.
        _gridTutorial.OnTutorialStop -= OnGridTutorialClosed;
        StatisticsHelper.SetInt("GridTutorialComplete",1,true );
    }

    private void OnChoiceTutorialClosed()
    {
        _choiceTutorial.OnTutorialStop -= OnChoiceTutorialClosed;
        StatisticsHelper.SetInt("ChoiceTutorialComplete",1,true );
    }

    private void OnSinTutorialClosed()
    {
        _sinTutorial.OnTutorialStop -= OnSinTutorialClosed;
        // Re-enables the button that was turned off before the sin tutorial began.
        if (_sinWindow != null)
            _sinWindow.ToggleButton(true);
        StatisticsHelper.SetInt("SinTutorialComplete",1,true );
    }
}
