/*
 * Runs a scripted tutorial as a list of sections. When the GameDataTouchpoint start event fires,
 * it freezes the hero, makes it immune, and starts the first section's TutorialCreator.
 * _currentTutorialSection is the only cursor into _tutorials, and it moves forward only through
 * OpenNext, which this class calls only at game start and in OpenNextOnResume. The public methods
 * toggle highlights, blockers, hero movement, immunity, spawning and the levelup sin pool. Each
 * objective method writes a "count/target" string into the shared "Objective" localization
 * parameter, counts a game event, and polls through WaitForRequirement until the target is met,
 * then calls ObjectiveComplete on the spawner's window.
 */
using Peldedex.Addressables;
using Peldedex.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

/// <summary>
/// Because of this attribute, the GetComponent call in Awake finds a GameDataTouchpoint on the same
/// object, so _linkedGamedataTouchpoint is set from Awake on.
/// </summary>
[RequireComponent(typeof(GameDataTouchpoint))]
public class Tutorial : MonoBehaviour
{
    [Header("Levelup")]
    [SerializeField] private List<SinSCO> _completeSinSCO = new List<SinSCO>();

    [Header("TutorialSequence")]
    [SerializeField] private List<TutorialSection> _tutorials = new List<TutorialSection>();

    [Header("ObjectiveParamters")]
    [SerializeField][Range(1, 5)] private int _requiredAmountOfDashes = 3;
    /// <summary>
    /// Target for SurviveGivenTime, compared against whole units of elapsed
    /// PaceController.TimeSinceStart.
    /// </summary>
    [SerializeField][Range(1,120)] private int _timeToSurvive = 30;

    /// <summary>
    /// When false, Awake does not preload the window and OnDestroy releases nothing, but Complete
    /// still opens the window from _completeWindowReference.
    /// </summary>
    [SerializeField] private bool _prepareCompleteWindow = true;

    /// <summary>
    /// Handle from the preload in PrepareCompleteWindow. OnDestroy releases its Result only if the
    /// load produced one.
    /// </summary>
    private AddressableWrapper<GameObject> _loadedCompleteWindow;

    [SerializeField] private GameObject _arena;
    [SerializeField] private GameObject _minimap;
    [SerializeField] private TutorialSpawner _tutorialSpawner;
    [SerializeField] private XPUIController _uixpController;

    [Space]
    [SerializeField] private TutorialCreator _weaponChoiceTutorialCreator;
    [SerializeField] private TutorialCreator _weaponGridTutorialCreator;
    [SerializeField] private SinSCO _weaponSinSCO;

    [Space]
    [SerializeField] private TutorialCreator _abilityChoiceTutorialCreator;
    [SerializeField] private TutorialCreator _abilityGridTutorialCreator;
    [SerializeField] private SinSCO _abilitySinSCO;

    [Space]
    [SerializeField] private TutorialCreator _passiveChoiceTutorialCreator;
    [SerializeField] private SinSCO _passiveSinSCO;

    [Header("Highlights")]
    [SerializeField] private GameObject _beatHighlight;
    [SerializeField] private GameObject _dashHighlight;
    [SerializeField] private GameObject _expHighlight;

    [Header("Blockers")]
    [SerializeField] private GameObject _weaponSlotsBlocker;
    [SerializeField] private GameObject _abilitySlotsBlocker;

    [Header("Complete Window")]
    [SerializeField] private AssetReferenceGameObject _completeWindowReference;
    [SerializeField] private bool _completeHidesOtherWindows;

    /// <summary>
    /// Set to -1 at game start so the first OpenNext lands on 0. After the last section it keeps
    /// growing and OpenNext does nothing.
    /// </summary>
    private int _currentTutorialSection;
    private GameDataTouchpoint _linkedGamedataTouchpoint;

    /// <summary>
    /// Subscribes to the game start event before anything else runs, turns the arena on and the
    /// minimap off, and starts preloading the complete window.
    /// </summary>
    private void Awake()
    {
        _linkedGamedataTouchpoint = GetComponent<GameDataTouchpoint>();
        _linkedGamedataTouchpoint.OnStartGame += OnGameStart;

        if (_arena != null)
        {
            _arena.SetActive(true);
        }


        if (_minimap != null)
        {
            _minimap.SetActive(false);
        }

        if(_prepareCompleteWindow)
        {
            StartCoroutine(PrepareCompleteWindow());
        }
    }

    /// <summary>
    /// Turns enemy spawning off for the tutorial. Only ActivateSpawner turns it back on.
    /// </summary>
    private void Start()
    {
        if(EnemySpawner.Instance != null)
        {
            EnemySpawner.Instance.SpawningEnabled = false;
        }
    }

    /// <summary>
    /// Unsubscribing here covers the case where the game never started, because OnGameStart
    /// otherwise removes its own subscription.
    /// </summary>
    private void OnDestroy()
    {
        if(_linkedGamedataTouchpoint != null)
        {
            _linkedGamedataTouchpoint.OnStartGame -= OnGameStart;
        }

        if (_prepareCompleteWindow && _loadedCompleteWindow != null && _loadedCompleteWindow.Result != null)
        {
            AddressableLoadHelper.ReleaseAddressable(_loadedCompleteWindow.Result);
        }
    }

    /// <summary>
    /// Removes its own subscription first, so the sequence starts at most once per touchpoint event
    /// stream.
    /// </summary>
    private void OnGameStart()
    {
        _linkedGamedataTouchpoint.OnStartGame -= OnGameStart;

        // Debug Hero stuff for safety
        if (Hero.Instance != null)
        {
            if (Hero.Instance.HeroHealth != null)
            {
                Hero.Instance.HeroHealth.IsImmune = true;
            }

            if (Hero.Instance.HeroMovement != null)
            {
                Hero.Instance.HeroMovement.Freeze();
            }
        }

        // -1 because OpenNext increments before it indexes, so the first call opens section 0.
        _currentTutorialSection = -1;
        OpenNext();
    }

    /// <summary>
    /// Unsubscribes before invoking OnComplete. If OnComplete leads to a later section that reuses
    /// the same TutorialCreator, the new subscription is made after this removal and is not lost.
    /// </summary>
    private void OnTutorialComplete()
    {
        // Relies on _currentTutorialSection still pointing at the section that was started, so
        // nothing may advance the index while a section is running.
        _tutorials[_currentTutorialSection].TutorialCreator.OnTutorialStop -= OnTutorialComplete;
        _tutorials[_currentTutorialSection].OnComplete?.Invoke();
    }

    public void OpenNext()
    {
        // Advances before the bounds check, so a call past the end still increments the index, for
        // example from 3 to 4 with three sections.
        _currentTutorialSection++;

        if (_tutorials!= null && _tutorials.Count > _currentTutorialSection)
        {
            // Subscribes before StartTutorial so that a stop raised during StartTutorial itself
            // still reaches OnTutorialComplete.
            _tutorials[_currentTutorialSection].TutorialCreator.OnTutorialStop += OnTutorialComplete;
            // Passes the x and y components of the section's PagesToShow as the two page
            // arguments.
            _tutorials[_currentTutorialSection].TutorialCreator.StartTutorial(_tutorials[_currentTutorialSection].PagesToShow.x, _tutorials[_currentTutorialSection].PagesToShow.y);
            _tutorials[_currentTutorialSection].OnActivate?.Invoke();
        }
    }

    /// <summary>
    /// The highlight pairs below only set their object active or inactive and do nothing when the
    /// object is unassigned.
    /// </summary>
    public void HighlightBeat()
    {
        if (_beatHighlight != null)
        {
            _beatHighlight.SetActive(true);
        }
    }

    public void HideBeatHighlight()
    {
        if (_beatHighlight != null)
        {
            _beatHighlight.SetActive(false);
        }
    }

    public void HighlightExp()
    {
        if (_expHighlight != null)
        {
            _expHighlight.SetActive(true);
        }
    }

    public void HideExpHighlight()
    {
        if (_expHighlight != null)
        {
            _expHighlight.SetActive(false);
        }
    }

    public void HighlightDash()
    {
        if (_dashHighlight != null)
        {
            _dashHighlight.SetActive(true);
        }
    }

    public void HideDashHighlight()
    {
        if (_dashHighlight != null)
        {
            _dashHighlight.SetActive(false);
        }
    }

    /// <summary>
    /// Turns off the main skill's activation area for four beats and then restores it. For example,
    /// starting at TimeSinceStart 10 with TimeBetweenBeats 0.5, it restores once TimeSinceStart
    /// passes 12.
    /// </summary>
    public void PreviewBeat()
    {
        if (Hero.Instance != null
            && Hero.Instance.PlayerSkills != null
            && PaceController.Instance != null)
        {
            Hero.Instance.PlayerSkills.MainUsesActivationArea = false;

            // Captured once so that the predicate measures elapsed time from this call.
            float time = PaceController.Instance.TimeSinceStart;

            StartCoroutine(WaitForRequirement(
                () =>
                {
                    // Also ends the wait if the PaceController disappears, so the restore still
                    // runs.
                    return PaceController.Instance == null || PaceController.Instance.TimeSinceStart > time + PaceController.Instance.TimeBetweenBeats * 4;
                },
                onComplete));
        }

        // Checks the hero again, because it may have been destroyed during the wait.
        void onComplete()
        {
            if (Hero.Instance != null && Hero.Instance.PlayerSkills != null)
            {
                Hero.Instance.PlayerSkills.MainUsesActivationArea = true;
            }
        }
    }

    /// <summary>
    /// Counts a missing PaceController as not paused, so waits on this predicate do not block when
    /// no PaceController exists.
    /// </summary>
    public static bool IsNotPaused() 
    {
        return PaceController.Instance == null || !PaceController.Instance.IsPaused;
    }

    /// <summary>
    /// Delays advancing to the next section until the game is unpaused.
    /// </summary>
    public void OpenNextOnResume()
    {
        StartCoroutine(WaitForRequirement(IsNotPaused, OpenNext));
    }

    public void EnableMovement()
    {
        if(Hero.Instance != null && Hero.Instance.HeroMovement != null)
        {
            Hero.Instance.HeroMovement.Unfreeze();
        }
    }

    public void DisableMovement()
    {
        if (Hero.Instance != null && Hero.Instance.HeroMovement != null)
        {
            Hero.Instance.HeroMovement.Freeze();
        }
    }

    public void SetInvincible(bool invincible)
    {
        if (Hero.Instance != null && Hero.Instance.HeroHealth != null)
        {
            Hero.Instance.HeroHealth.IsImmune = invincible;
        }
    }

    /// <summary>
    /// Grants exactly one level through the hero's XP controller.
    /// </summary>
    public void Levelup()
    {
        if (Hero.Instance && Hero.Instance.HeroXPController != null)
        {
            Hero.Instance.HeroXPController.LevelUp(1);
        }
    }

    /// <summary>
    /// Puts the full sin pool back and removes both tutorial overlays from the XP UI by passing
    /// null.
    /// </summary>
    public void DisableLevelupTutorial()
    {
        List<SinSCO> newSinList = new List<SinSCO>();

        foreach (SinSCO sinSCO in _completeSinSCO)
        {
            // Each pool entry is a new ScriptableObject initialized from the configured asset, not
            // the asset object itself.
            SinSCO newSinSCO = ScriptableObject.CreateInstance<SinSCO>();
            newSinSCO.Initialize(sinSCO);
            newSinList.Add(newSinSCO);
        }

        _linkedGamedataTouchpoint.GameData.SinPool = newSinList;

        if (_uixpController != null)
        {
            _uixpController.SetChoiceTutorial(null);
            _uixpController.SetGridTutorial(null);
        }
    }

    public void SetLevelupTutorialWeapon()
    {
        SetLevelupTutorial(_weaponSinSCO, _weaponChoiceTutorialCreator, _weaponGridTutorialCreator);
    }

    public void SetLevelupTutorialAbility()
    {
        SetLevelupTutorial(_abilitySinSCO, _abilityChoiceTutorialCreator, _abilityGridTutorialCreator);
    }

    public void SetLevelupTutorialPassive()
    {
        SetLevelupTutorial(_passiveSinSCO, _passiveChoiceTutorialCreator, null);
    }

    /// <summary>
    /// Narrows the sin pool to exactly one fresh instance of the given sin and sets the choice and
    /// grid tutorial creators on the XP UI. The passive variant passes null for the grid creator.
    /// </summary>
    private void SetLevelupTutorial(SinSCO sin, TutorialCreator choiceTutorial, TutorialCreator gridTutorial)
    {
        SinSCO newSinSCO = ScriptableObject.CreateInstance<SinSCO>();
        newSinSCO.Initialize(sin);
        GameData gameData = _linkedGamedataTouchpoint.GameData;
        gameData.SinPool = new List<SinSCO>() { newSinSCO };
        
        if (_uixpController != null)
        {
            _uixpController.SetChoiceTutorial(choiceTutorial);
            _uixpController.SetGridTutorial(gridTutorial);
        }
    }

    /// <summary>
    /// Reverses the spawning lock set in Start.
    /// </summary>
    public void ActivateSpawner()
    {
        if(EnemySpawner.Instance  != null)
        {
            EnemySpawner.Instance.SpawningEnabled = true;
        }
    }

    // UI
    public void Complete()
    {
        // Does nothing unless the hero exists and has health above 0, so a hero at 0 health never
        // gets the complete window.
        if (Hero.Instance != null
            && Hero.Instance.HeroHealth != null
            && Hero.Instance.HeroHealth.CurrentHealth > 0f
            && PaceController.Instance != null)
        {
            // Pauses before the window opens.
            PaceController.Instance.PauseGame(true);

            OpenCompleteWindow();
        }
    }

    /// <summary>
    /// Finds every TutorialForcedSelected under the XP UI's top window whose RelatedTag contains
    /// all bits of the given tag and forces its selection. For example, a RelatedTag of
    /// Weapon|Ability matches both a Weapon and an Ability request.
    /// </summary>
    private void ForceSelectSlot(EPlayerWeaponTags tag)
    {
        if (_uixpController != null && _uixpController.TopWindow != null)
        {
            TutorialForcedSelected[] forcedComps = _uixpController.TopWindow.GetComponentsInChildren<TutorialForcedSelected>();

            foreach (TutorialForcedSelected comp in forcedComps)
            {
                if (comp.RelatedTag.HasFlag(tag))
                {
                    comp.ForceSelection();
                }
            }
        }
    }

    public void ActivateSlotWeaponBlocker()
    {
        if (_weaponSlotsBlocker != null)
        {
            _weaponSlotsBlocker.SetActive(true);
        }
    }

    public void DeactivateSlotWeaponBlocker()
    {
        if (_weaponSlotsBlocker != null)
        {
            _weaponSlotsBlocker.SetActive(false);
        }
    }

    public void ForceSelectWeaponSlot()
    {
        ForceSelectSlot(EPlayerWeaponTags.Weapon);
    }

    public void ActivateSlotAbilityBlocker()
    {
        if (_abilitySlotsBlocker != null)
        {
            _abilitySlotsBlocker.SetActive(true);
        }
    }

    public void DeactivateSlotAbilityBlocker()
    {
        if (_abilitySlotsBlocker != null)
        {
            _abilitySlotsBlocker.SetActive(false);
        }
    }

    public void ForceSelectAbilitySlot()
    {
        ForceSelectSlot(EPlayerWeaponTags.Ability);
    }

    private IEnumerator PrepareCompleteWindow()
    {
        // The wrapper is assigned before the yield, so it exists even if this object is destroyed
        // mid-load. That is why OnDestroy also checks Result.
        _loadedCompleteWindow = new AddressableWrapper<GameObject>(_completeWindowReference);
        yield return AddressableLoadHelper.LoadAddressable(_loadedCompleteWindow);
    }

    /// <summary>
    /// Opens on the root canvas from the reference with no extra data. _completeHidesOtherWindows
    /// is forwarded to UIWindow.Open.
    /// </summary>
    private void OpenCompleteWindow()
    {
        UIWindow.Open(_completeWindowReference, null, ECanvasType.Root, _completeHidesOtherWindows);
    }

    public void KillOneEnemy(GameObject windowSpawner)
    {
        KillEnemies(windowSpawner, 1);
    }

    public void KillFiveEnemies(GameObject windowSpawner)
    {
        KillEnemies(windowSpawner, 5);
    }

    /// <summary>
    /// The window stays null when the spawner has no TutorialCreator, no current window, or one
    /// that is not a TutorialObjectiveWindow. In that case only the counting and localization run.
    /// Each call has its own enemiesKilled, shared by the handler and predicate through closure
    /// capture.
    /// </summary>
    private void KillEnemies(GameObject windowSpawner, int requiredKillCount)
    {
        TutorialObjectiveWindow window = null;
        if (windowSpawner.TryGetComponent(out TutorialCreator creator) && creator.CurrentWindow != null)
        {
            window = creator.CurrentWindow as TutorialObjectiveWindow;
        }

        int enemiesKilled = 0;
        I2.Loc.LocalizationParamsManager paramsManager = null;
        if (GameDataTouchpoint.Instance != null && GameDataTouchpoint.Instance.LocalizationParameterManager != null)
        {
            paramsManager = GameDataTouchpoint.Instance.LocalizationParameterManager;
            // Shows the starting text before any kill, for example "0/5" from KillFiveEnemies.
            paramsManager.SetParameterValue("Objective", enemiesKilled.ToString() + "/" + requiredKillCount.ToString());
            if (window != null)
            {
                window.DescriptionDisplay.OnLocalize(true);
            }
        }

        if (EnemySpawner.Instance != null)
        {
            // Kills are counted only through this subscription, so without an EnemySpawner the
            // counter stays at 0.
            EnemySpawner.Instance.OnEnemyKilled += OnEnemyKilled;
        }

        // WaitUntil re-checks OnObjectiveDone each frame, so completion follows the kill that
        // reaches the target by at most a frame.
        StartCoroutine(WaitForRequirement(OnObjectiveDone, OnObjectiveComplete));

        void OnEnemyKilled(Enemy enemy)
        {
            enemiesKilled++;
            if(paramsManager != null)
            {
                paramsManager.SetParameterValue("Objective", enemiesKilled.ToString() + "/" + requiredKillCount.ToString());
            }

            if(window != null && window.DescriptionDisplay != null)
            {
                window.DescriptionDisplay.OnLocalize(true);
            }

            // Unsubscribes once the target is reached, so later kills no longer change the shared
            // "Objective" text.
            if (EnemySpawner.Instance != null && enemiesKilled >= requiredKillCount)
            {
                EnemySpawner.Instance.OnEnemyKilled -= OnEnemyKilled;
            }
        }

        bool OnObjectiveDone()
        {
            return enemiesKilled >= requiredKillCount;
        }

        void OnObjectiveComplete()
        {
            if (window != null)
            {
                window.ObjectiveComplete();
            }
        }
    }

    /// <summary>
    /// Counts OnExpModified events, not the amount of experience. With a target of 1, the first
    /// change of any size completes the objective.
    /// </summary>
    public void CollectExp(GameObject windowSpawner)
    {
        TutorialObjectiveWindow window = null;
        if (windowSpawner.TryGetComponent(out TutorialCreator creator) && creator.CurrentWindow != null)
        {
            window = creator.CurrentWindow as TutorialObjectiveWindow;
        }

        int expCollected = 0;
        int expToCollect = 1;
        I2.Loc.LocalizationParamsManager paramsManager = null;
        if (GameDataTouchpoint.Instance != null && GameDataTouchpoint.Instance.LocalizationParameterManager != null)
        {
            paramsManager = GameDataTouchpoint.Instance.LocalizationParameterManager;
            paramsManager.SetParameterValue("Objective", expCollected.ToString() + "/" + expToCollect.ToString());
            if (window != null)
            {
                window.DescriptionDisplay.OnLocalize(true);
            }
        }

        if (Hero.Instance != null && Hero.Instance.HeroXPController != null)
        {
            Hero.Instance.HeroXPController.OnExpModified += OnExpModified;
        }

        StartCoroutine(WaitForRequirement(OnObjectiveDone, OnObjectiveComplete));

        void OnExpModified(float percentageFill)
        {
            expCollected++;
            if (paramsManager != null)
            {
                paramsManager.SetParameterValue("Objective", expCollected.ToString() + "/" + expToCollect.ToString());
            }

            if (window != null)
            {
                window.DescriptionDisplay.OnLocalize(true);
            }

            // After the first counted change the handler detaches, so the text stays at "1/1".
            if (Hero.Instance != null && Hero.Instance.HeroXPController != null && expCollected >= expToCollect)
            {
                Hero.Instance.HeroXPController.OnExpModified -= OnExpModified;
            }
        }

        bool OnObjectiveDone()
        {
            return expCollected >= expToCollect;
        }

        void OnObjectiveComplete()
        {
            if (window != null)
            {
                window.ObjectiveComplete();
            }
        }
    }

    /// <summary>
    /// Counts passive and weapon additions through one handler, so adding either kind of skill
    /// completes the target of 1.
    /// </summary>
    public void EquipASkill(GameObject windowSpawner)
    {
        TutorialObjectiveWindow window = null;
        if (windowSpawner.TryGetComponent(out TutorialCreator creator) && creator.CurrentWindow != null)
        {
            window = creator.CurrentWindow as TutorialObjectiveWindow;
        }

        int skillsEquiped = 0;
        int skillsToEquip = 1;
        I2.Loc.LocalizationParamsManager paramsManager = null;
        if (GameDataTouchpoint.Instance != null && GameDataTouchpoint.Instance.LocalizationParameterManager != null)
        {
            paramsManager = GameDataTouchpoint.Instance.LocalizationParameterManager;
            paramsManager.SetParameterValue("Objective", skillsEquiped.ToString() + "/" + skillsToEquip.ToString());
            if (window != null)
            {
                window.DescriptionDisplay.OnLocalize(true);
            }
        }

        if (Hero.Instance != null && Hero.Instance.PlayerSkills != null)
        {
            Hero.Instance.PlayerSkills.OnPassiveAdded += OnPassiveWeaponAdded;
            Hero.Instance.PlayerSkills.OnWeaponAdded += OnPassiveWeaponAdded;
        }

        StartCoroutine(WaitForRequirement(OnObjectiveDone, OnObjectiveComplete));

        void OnPassiveWeaponAdded(int index)
        {
            skillsEquiped++;
            if (paramsManager != null)
            {
                paramsManager.SetParameterValue("Objective", skillsEquiped.ToString() + "/" + skillsToEquip.ToString());
            }

            if (window != null)
            {
                window.DescriptionDisplay.OnLocalize(true);
            }

            if (Hero.Instance != null && Hero.Instance.HeroXPController != null && skillsEquiped >= skillsToEquip)
            {
                Hero.Instance.PlayerSkills.OnPassiveAdded -= OnPassiveWeaponAdded;
                Hero.Instance.PlayerSkills.OnWeaponAdded -= OnPassiveWeaponAdded;
            }
        }

        bool OnObjectiveDone()
        {
            return skillsEquiped >= skillsToEquip;
        }

        void OnObjectiveComplete()
        {
            if (window != null)
            {
                window.ObjectiveComplete();
            }
        }
    }

    /// <summary>
    /// Completes when any window opens on the popup canvas stack. No count text is shown, and
    /// without a stack the flag never becomes true.
    /// </summary>
    public void OpenALevelupWindow(GameObject windowSpawner)
    {
        TutorialObjectiveWindow window = null;
        if (windowSpawner.TryGetComponent(out TutorialCreator creator) && creator.CurrentWindow != null)
        {
            window = creator.CurrentWindow as TutorialObjectiveWindow;
        }

        bool windowOpened = false;

        UIWindowStack stack = UICanvas.GetCanvasWindowStack(ECanvasType.Popup);
        if(stack != null)
        {
            stack.OnWindowOpened += OnWindowOpened;
        }

        StartCoroutine(WaitForRequirement(OnObjectiveDone, OnObjectiveComplete));

        // Detaches on the first opened window, so only one window is ever counted.
        void OnWindowOpened(UIWindow window)
        {
            windowOpened = true;
            if (stack != null)
            {
                stack.OnWindowOpened -= OnWindowOpened;
            }
        }

        bool OnObjectiveDone()
        {
            return windowOpened;
        }

        void OnObjectiveComplete()
        {
            if (window != null)
            {
                window.ObjectiveComplete();
            }
        }
    }

    /// <summary>
    /// Counts completed dashes against _requiredAmountOfDashes, read at each check, so an inspector
    /// change during play moves the target.
    /// </summary>
    public void PerformMultipleDashes(GameObject windowSpawner)
    {
        TutorialObjectiveWindow window = null;
        if (windowSpawner.TryGetComponent(out TutorialCreator creator) && creator.CurrentWindow != null)
        {
            window = creator.CurrentWindow as TutorialObjectiveWindow;
        }

        int dashesPerformed = 0;

        I2.Loc.LocalizationParamsManager paramsManager = null;
        if (GameDataTouchpoint.Instance != null && GameDataTouchpoint.Instance.LocalizationParameterManager != null)
        {
            paramsManager = GameDataTouchpoint.Instance.LocalizationParameterManager;
            paramsManager.SetParameterValue("Objective", dashesPerformed.ToString() + "/" + _requiredAmountOfDashes.ToString());
            if (window != null)
            {
                window.DescriptionDisplay.OnLocalize(true);
            }
        }

        if (Hero.Instance != null && Hero.Instance.HeroMovement != null)
        {
            Hero.Instance.HeroMovement.OnDashCompleted += OnDashed;
        }

        StartCoroutine(WaitForRequirement(OnObjectiveDone, OnObjectiveComplete));

        void OnDashed()
        {
            dashesPerformed++;
            if (paramsManager != null)
            {
                paramsManager.SetParameterValue("Objective", dashesPerformed.ToString() + "/" + _requiredAmountOfDashes.ToString());
            }

            if (window != null)
            {
                window.DescriptionDisplay.OnLocalize(true);
            }

            if (Hero.Instance != null && Hero.Instance.HeroMovement != null && dashesPerformed >= _requiredAmountOfDashes)
            {
                Hero.Instance.HeroMovement.OnDashCompleted -= OnDashed;
            }
        }

        bool OnObjectiveDone()
        {
            return dashesPerformed >= _requiredAmountOfDashes;
        }

        void OnObjectiveComplete()
        {
            if (window != null)
            {
                window.ObjectiveComplete();
            }
        }
    }

    /// <summary>
    /// Measures time from this call and updates the text on every poll rather than on an event. For
    /// example, a start of 12.4 and a current time of 42.5 give (int)30.1 = 30, which meets a
    /// target of 30.
    /// </summary>
    public void SurviveGivenTime(GameObject windowSpawner)
    {
        // Stays 0 without a PaceController, and the predicate then leaves timeSurvived at 0 too.
        float startTime = 0;
        if (PaceController.Instance != null)
        {
            startTime = PaceController.Instance.TimeSinceStart;
        }
        
        int timeSurvived = 0;
        TutorialObjectiveWindow window = null;
        if (windowSpawner.TryGetComponent(out TutorialCreator creator) && creator.CurrentWindow != null)
        {
            window = creator.CurrentWindow as TutorialObjectiveWindow;
        }

        I2.Loc.LocalizationParamsManager paramsManager = null;
        if (GameDataTouchpoint.Instance != null && GameDataTouchpoint.Instance.LocalizationParameterManager != null)
        {
            paramsManager = GameDataTouchpoint.Instance.LocalizationParameterManager;
            paramsManager.SetParameterValue("Objective", timeSurvived.ToString() + "/" + _timeToSurvive.ToString());
            if (window != null)
            {
                window.DescriptionDisplay.OnLocalize(true);
            }
        }

        StartCoroutine(WaitForRequirement(OnObjectiveDone, OnObjectiveComplete));

        bool OnObjectiveDone()
        {
            if(PaceController.Instance != null)
            {
                // The cast truncates, so the shown count rises only on whole units.
                timeSurvived = (int)(PaceController.Instance.TimeSinceStart - startTime);
            }
            
            if (paramsManager != null)
            {
                paramsManager.SetParameterValue("Objective", timeSurvived.ToString() + "/" + _timeToSurvive.ToString());
            }
            if (window != null)
            {
                window.DescriptionDisplay.OnLocalize(true);
            }

            return timeSurvived >= _timeToSurvive;
        }

        void OnObjectiveComplete()
        {
            if (window != null)
            {
                window.ObjectiveComplete();
            }
        }
    }

    /// <summary>
    /// Runs as a coroutine on this MonoBehaviour, so if this object is destroyed or deactivated
    /// before the predicate holds, the callback never runs. Event subscriptions made by the callers
    /// are not removed in that case.
    /// </summary>
    private IEnumerator WaitForRequirement(Func<bool> resumeRequirement, UnityAction callback)
    {
        // WaitUntil evaluates the predicate once per frame, so side effects inside it, like
        // SurviveGivenTime's text update, also happen once per frame.
        yield return new WaitUntil(resumeRequirement);
        callback?.Invoke();
    }
}
