/*
 * Opens the gameplay overlay windows (tab, pause, game over, game complete and treasure) in
 * response to input, hero, boss-spawner and overlay events. Awake starts coroutines that load each
 * enabled window's addressable, and OnDestroy releases them. Subscriptions happen in two stages:
 * Start hooks the pre-start event, and PreGameStart links each source at once or defers it to the
 * start event if its singleton doesn't exist yet. Each opener checks the shared _is* flags, pauses
 * the game for all but game over, and adds an OnWindowClosed handler that clears its flag and
 * removes itself.
 */
using System;
using System.Collections;
using QFSW.QC;
using Peldedex;
using Peldedex.Addressables;
using Peldedex.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

public class OpenGameplayWindow : MonoBehaviour
{
    [Header("General")]
    [SerializeField]
    private UIWindowStack _windowStack;

    [SerializeField]
    private bool _prepareTab = true;

    [SerializeField]
    private bool _prepareGameOver = true;

    [SerializeField]
    private bool _prepareGameComplete = true;

    [SerializeField]
    private bool _preparePause = true;

    [SerializeField]
    private bool _prepareTreasure = true;

    [Header("Tab Window")]
    [SerializeField]
    private AssetReferenceGameObject _tabWindowReference;

    [SerializeField]
    private bool _tabHidesOtherWindows;

    [Header("GameOver Window")]
    [SerializeField]
    private AssetReferenceGameObject _gameOverWindowReference;

    [SerializeField]
    private bool _gameOverHidesOtherWindows;

    [Header("GameComplete Window")]
    [SerializeField]
    private AssetReferenceGameObject _gameCompleteWindowReference;

    [SerializeField]
    private bool _gameCompleteHidesOtherWindows;

    [Header("Pause Window")]
    [SerializeField]
    private AssetReferenceGameObject _pauseWindowReference;

    [SerializeField]
    private bool _pauseHidesOtherWindows;

    [Header("Treasure Window")]
    [SerializeField]
    private AssetReferenceGameObject _treasureWindowReference;

    [SerializeField]
    private bool _treasureHidesOtherWindows;

    /// <summary>
    /// Handles filled by the preparation coroutines; they stay null for windows whose _prepare flag
    /// is off, which OnDestroy checks before releasing.
    /// </summary>
    private AddressableWrapper<GameObject> _loadedTabWindow;

    private AddressableWrapper<GameObject> _loadedGameOverWindow;

    private AddressableWrapper<GameObject> _loadedGameCompleteWindow;

    private AddressableWrapper<GameObject> _loadedPauseWindow;

    private AddressableWrapper<GameObject> _loadedTreasureWindow;

    /// <summary>
    /// Flags that stop a window opening twice and let open windows block others; each is cleared by
    /// its window-closed handler.
    /// </summary>
    private bool _isTabbed;

    private bool _isGameOver;

    private bool _isGameComplete;

    private bool _isEscaping;

    private bool _isLooting;

    /// <summary>
    /// Latest XP fill fraction from the hero; at 1 or more the tab, treasure and pause windows
    /// refuse to open (0.75 allows them, 1.0 blocks them).
    /// </summary>
    private float _expPercentage;

    /// <summary>
    /// Starts one loading coroutine per enabled window, and the coroutines run independently of
    /// each other.
    /// </summary>
    protected virtual void Awake()
    {
        if (_prepareTab)
        {
            StartCoroutine(PrepareTabWindow());
        }
        if (_preparePause)
        {
            StartCoroutine(PreparePauseWindow());
        }
        if (_prepareGameOver)
        {
            StartCoroutine(PrepareGameOverWindow());
        }
        if (_prepareGameComplete)
        {
            StartCoroutine(PrepareGameCompleteWindow());
        }
        if (_prepareTreasure)
        {
            StartCoroutine(PrepareTreasureWindow());
        }
    }

    /// <summary>
    /// Subscribes only if GameDataTouchpoint exists at Start; otherwise PreGameStart never runs and
    /// none of the gameplay sources are linked by this component.
    /// </summary>
    private void Start()
    {
        if (GameDataTouchpoint.Instance)
        {
            GameDataTouchpoint.Instance.OnPreStartGame += PreGameStart;
        }
    }

    /// <summary>
    /// Undoes every subscription this component can make, including deferred OnStartGame links and
    /// the close handlers; removing a handler that was never added leaves the delegate unchanged.
    /// It then releases each prepared window whose load produced a result.
    /// </summary>
    private void OnDestroy()
    {
        if (InputDistributor.Instance)
        {
            InputDistributor.Instance.OnTabPerformed -= OnTabPerformed;
            InputDistributor.Instance.OnPausePerformed -= OnPausePerformed;
            InputDistributor.Instance.OnGamepadDeviceLost -= OnPausePerformed;
        }
        if (Hero.Instance)
        {
            Hero.Instance.HeroHealth.OnDeath -= OnGameOverPerformed;
            Hero.Instance.HeroXPController.OnTreasureAquired -= OnLootingInitiated;
            Hero.Instance.HeroXPController.OnExpModified -= OnXPModified;
        }
        if (BossSpawner.Instance)
        {
            BossSpawner.Instance.OnFinalBossFightDeactivated -= OnGameCompletePerformed;
        }
        if (PauseOnOverlayOpened.Instance)
        {
            PauseOnOverlayOpened pauseOnOverlayOpened = PauseOnOverlayOpened.Instance;
            // OnOverlayOpened is a delegate field, so removal goes through Delegate.Remove; a new
            // delegate with the same target and method compares equal and removes the earlier one.
            pauseOnOverlayOpened.OnOverlayOpened = (UnityAction)Delegate.Remove(pauseOnOverlayOpened.OnOverlayOpened, new UnityAction(OnPausePerformed));
        }
        if (_windowStack)
        {
            UIWindowStack windowStack = _windowStack;
            windowStack.OnWindowClosed = (UIWindowStack.WindowStackEvent)Delegate.Remove(windowStack.OnWindowClosed, new UIWindowStack.WindowStackEvent(OnTabWindowClosed));
            UIWindowStack windowStack2 = _windowStack;
            windowStack2.OnWindowClosed = (UIWindowStack.WindowStackEvent)Delegate.Remove(windowStack2.OnWindowClosed, new UIWindowStack.WindowStackEvent(OnPauseWindowClosed));
            UIWindowStack windowStack3 = _windowStack;
            windowStack3.OnLastWindowClosed = (UIWindowStack.WindowStackEvent)Delegate.Remove(windowStack3.OnLastWindowClosed, new UIWindowStack.WindowStackEvent(OpenPauseDelayed));
        }
        if (_prepareTab && _loadedTabWindow != null && _loadedTabWindow.Result)
        {
            AddressableLoadHelper.ReleaseAddressable(_loadedTabWindow.Result);
        }
        if (_preparePause && _loadedPauseWindow != null && _loadedPauseWindow.Result)
        {
            AddressableLoadHelper.ReleaseAddressable(_loadedPauseWindow.Result);
        }
        if (_prepareGameOver && _loadedGameOverWindow != null && _loadedGameOverWindow.Result)
        {
            AddressableLoadHelper.ReleaseAddressable(_loadedGameOverWindow.Result);
        }
        if (_prepareGameComplete && _loadedGameCompleteWindow != null && _loadedGameCompleteWindow.Result)
        {
            AddressableLoadHelper.ReleaseAddressable(_loadedGameCompleteWindow.Result);
        }
        if (_prepareTreasure && _loadedTreasureWindow != null && _loadedTreasureWindow.Result)
        {
            AddressableLoadHelper.ReleaseAddressable(_loadedTreasureWindow.Result);
        }
        if (GameDataTouchpoint.Instance)
        {
            GameDataTouchpoint.Instance.OnPreStartGame -= PreGameStart;
            GameDataTouchpoint.Instance.OnStartGame -= LinkInputDistributorSubscribes;
            GameDataTouchpoint.Instance.OnStartGame -= LinkHeroSubscribes;
            GameDataTouchpoint.Instance.OnStartGame -= LinkBossspawnerSubscribes;
            GameDataTouchpoint.Instance.OnStartGame -= LinkOverlaySubscribes;
        }
    }

    /// <summary>
    /// Links each event source immediately if its singleton exists, or defers that link to
    /// OnStartGame; GameDataTouchpoint.Instance is used unchecked because only its OnPreStartGame
    /// calls this method.
    /// </summary>
    private void PreGameStart()
    {
        if (InputDistributor.Instance)
        {
            LinkInputDistributorSubscribes();
        }
        else
        {
            GameDataTouchpoint.Instance.OnStartGame += LinkInputDistributorSubscribes;
        }
        if (Hero.Instance)
        {
            LinkHeroSubscribes();
        }
        else
        {
            GameDataTouchpoint.Instance.OnStartGame += LinkHeroSubscribes;
        }
        if (BossSpawner.Instance)
        {
            LinkBossspawnerSubscribes();
        }
        else
        {
            GameDataTouchpoint.Instance.OnStartGame += LinkBossspawnerSubscribes;
        }
        if (PauseOnOverlayOpened.Instance)
        {
            LinkOverlaySubscribes();
        }
        else
        {
            GameDataTouchpoint.Instance.OnStartGame += LinkOverlaySubscribes;
        }
    }

    private void LinkInputDistributorSubscribes()
    {
        if (InputDistributor.Instance)
        {
            InputDistributor.Instance.OnTabPerformed += OnTabPerformed;
            InputDistributor.Instance.OnPausePerformed += OnPausePerformed;
            // Losing a gamepad takes the same path as the pause input, so it opens the pause
            // window under the same conditions.
            InputDistributor.Instance.OnGamepadDeviceLost += OnPausePerformed;
        }
    }

    private void LinkHeroSubscribes()
    {
        if (Hero.Instance)
        {
            Hero.Instance.HeroHealth.OnDeath += OnGameOverPerformed;
            Hero.Instance.HeroXPController.OnTreasureAquired += OnLootingInitiated;
            Hero.Instance.HeroXPController.OnExpModified += OnXPModified;
        }
    }

    private void LinkBossspawnerSubscribes()
    {
        if (BossSpawner.Instance)
        {
            BossSpawner.Instance.OnFinalBossFightDeactivated += OnGameCompletePerformed;
        }
    }

    private void LinkOverlaySubscribes()
    {
        if (PauseOnOverlayOpened.Instance)
        {
            PauseOnOverlayOpened pauseOnOverlayOpened = PauseOnOverlayOpened.Instance;
            // Opening an overlay is also routed to the pause handler.
            pauseOnOverlayOpened.OnOverlayOpened = (UnityAction)Delegate.Combine(pauseOnOverlayOpened.OnOverlayOpened, new UnityAction(OnPausePerformed));
        }
    }

    private void OnXPModified(float percentageFill)
    {
        _expPercentage = percentageFill;
    }

    /// <summary>
    /// Loads the tab window addressable and keeps the wrapper so OnDestroy can release its result.
    /// </summary>
    private IEnumerator PrepareTabWindow()
    {
        _loadedTabWindow = new AddressableWrapper<GameObject>(_tabWindowReference);
        yield return AddressableLoadHelper.LoadAddressable(_loadedTabWindow);
    }

    private void OnTabPerformed()
    {
        // Opens only if none of the game-over, escape or tab flags is set and the console is
        // absent or inactive. The pace controller must also exist and not be paused, XP fill must
        // be below 1, and the scene must not be the hub.
        if (!_isGameOver && !_isEscaping && !_isTabbed && (!QuantumConsole.Instance || !QuantumConsole.Instance.IsActive) && PaceController.Instance && !PaceController.Instance.IsPaused && _expPercentage < 1f && SceneLoader.SceneType != ESceneType.HUB)
        {
            UIWindowStack windowStack = _windowStack;
            // The close handler is added before opening; it doesn't check which window closed, so
            // the next close of any window on the stack clears _isTabbed.
            windowStack.OnWindowClosed = (UIWindowStack.WindowStackEvent)Delegate.Combine(windowStack.OnWindowClosed, new UIWindowStack.WindowStackEvent(OnTabWindowClosed));
            _isTabbed = true;
            // Tabbing pauses the game, so OnPausePerformed makes an exception for _isTabbed even
            // though IsPaused is then true.
            PaceController.Instance.PauseGame(true);
            UIWindow.Open(_tabWindowReference, _tabHidesOtherWindows);
        }
    }

    private void OnTabWindowClosed(UIWindow window)
    {
        _isTabbed = false;
        UIWindowStack windowStack = _windowStack;
        // Removes itself so the reset happens once per open.
        windowStack.OnWindowClosed = (UIWindowStack.WindowStackEvent)Delegate.Remove(windowStack.OnWindowClosed, new UIWindowStack.WindowStackEvent(OnTabWindowClosed));
    }

    private IEnumerator PrepareGameOverWindow()
    {
        _loadedGameOverWindow = new AddressableWrapper<GameObject>(_gameOverWindowReference);
        yield return AddressableLoadHelper.LoadAddressable(_loadedGameOverWindow);
    }

    private void OnGameOverPerformed(GameObject lastOrigin)
    {
        // The stack counts as busy when it has a top window or a pending operation; a missing
        // stack counts as free.
        bool windowStackBusy = _windowStack && (_windowStack.TopWindow || _windowStack.HasOperation());
        if (!_isGameOver && PaceController.Instance && !windowStackBusy)
        {
            UIWindowStack windowStack = _windowStack;
            windowStack.OnWindowClosed = (UIWindowStack.WindowStackEvent)Delegate.Combine(windowStack.OnWindowClosed, new UIWindowStack.WindowStackEvent(OnGameOverWindowClosed));
            _isGameOver = true;
            UIWindow.Open(_gameOverWindowReference, _gameOverHidesOtherWindows);
        }
        else if (windowStackBusy)
        {
            // When the stack is busy, the open is retried by a coroutine instead of being dropped.
            StartCoroutine(DelayedOpenGameOverWindow());
        }
    }

    private void OnGameOverWindowClosed(UIWindow window)
    {
        _isGameOver = false;
        UIWindowStack windowStack = _windowStack;
        windowStack.OnWindowClosed = (UIWindowStack.WindowStackEvent)Delegate.Remove(windowStack.OnWindowClosed, new UIWindowStack.WindowStackEvent(OnGameOverWindowClosed));
    }

    private IEnumerator DelayedOpenGameOverWindow()
    {
        // Waits until the stack is gone, or empty with no pending operation, then reruns the
        // handler with a null origin, which the handler doesn't read.
        yield return new WaitUntil(() => !_windowStack || (!_windowStack.TopWindow && !_windowStack.HasOperation()));
        OnGameOverPerformed(null);
    }

    private IEnumerator PrepareGameCompleteWindow()
    {
        _loadedGameCompleteWindow = new AddressableWrapper<GameObject>(_gameCompleteWindowReference);
        yield return AddressableLoadHelper.LoadAddressable(_loadedGameCompleteWindow);
    }

    /// <summary>
    /// bossIndex is not read, so ForceGameCompletion can pass -1; opening is refused while the
    /// escape or game-over flag is set.
    /// </summary>
    private void OnGameCompletePerformed(int bossIndex)
    {
        if (!_isGameComplete && !_isEscaping && !_isGameOver && PaceController.Instance)
        {
            UIWindowStack windowStack = _windowStack;
            windowStack.OnWindowClosed = (UIWindowStack.WindowStackEvent)Delegate.Combine(windowStack.OnWindowClosed, new UIWindowStack.WindowStackEvent(OnGameCompleteWindowClosed));
            _isGameComplete = true;
            PaceController.Instance.PauseGame(true);
            UIWindow.Open(_gameCompleteWindowReference, _gameCompleteHidesOtherWindows);
        }
    }

    public void ForceGameCompletion()
    {
        OnGameCompletePerformed(-1);
    }

    private void OnGameCompleteWindowClosed(UIWindow window)
    {
        _isGameComplete = false;
        UIWindowStack windowStack = _windowStack;
        windowStack.OnWindowClosed = (UIWindowStack.WindowStackEvent)Delegate.Remove(windowStack.OnWindowClosed, new UIWindowStack.WindowStackEvent(OnGameCompleteWindowClosed));
    }

    private IEnumerator PrepareTreasureWindow()
    {
        _loadedTreasureWindow = new AddressableWrapper<GameObject>(_treasureWindowReference);
        yield return AddressableLoadHelper.LoadAddressable(_loadedTreasureWindow);
    }

    private void OnLootingInitiated(ChestData data)
    {
        // Needs an unpaused game and XP fill below 1, and refuses while game over or another
        // treasure window is flagged.
        if (!_isGameOver && !_isLooting && PaceController.Instance && !PaceController.Instance.IsPaused && _expPercentage < 1f)
        {
            UIWindowStack windowStack = _windowStack;
            windowStack.OnWindowClosed = (UIWindowStack.WindowStackEvent)Delegate.Combine(windowStack.OnWindowClosed, new UIWindowStack.WindowStackEvent(OnTreasureWindowClosed));
            _isLooting = true;
            PaceController.Instance.PauseGame(true);
            // The callback gets the opened window and, if it is a TreasureWindow, hands it the
            // chest data that triggered this open.
            UIWindow.Open(_treasureWindowReference, delegate (UIWindow window)
            {
                if (window is TreasureWindow treasureWindow)
                {
                    treasureWindow.Initialize(data);
                }
            } , ECanvasType.Popup, _treasureHidesOtherWindows);
        }
    }

    private void OnTreasureWindowClosed(UIWindow window)
    {
        // Clears the hero's treasure flag; Hero.Instance is dereferenced without a check, so it
        // must exist when this handler fires.
        Hero.Instance.HeroXPController.IsTreasureChesting = false;
        _isLooting = false;
        UIWindowStack windowStack = _windowStack;
        windowStack.OnWindowClosed = (UIWindowStack.WindowStackEvent)Delegate.Remove(windowStack.OnWindowClosed, new UIWindowStack.WindowStackEvent(OnTreasureWindowClosed));
    }

    private void OpenPauseDelayed(UIWindow window)
    {
        StartCoroutine(DelayedOpenPauseWindow());
    }

    private IEnumerator PreparePauseWindow()
    {
        _loadedPauseWindow = new AddressableWrapper<GameObject>(_pauseWindowReference);
        yield return AddressableLoadHelper.LoadAddressable(_loadedPauseWindow);
    }

    private void OnPausePerformed()
    {
        // Pause is ignored during game over, while already escaping, or at full XP fill.
        if (_isGameOver || _isEscaping || _expPercentage >= 1f)
        {
            return;
        }
        bool windowStackBusy = _windowStack && (_windowStack.TopWindow || _windowStack.HasOperation());
        if (!QuantumConsole.Instance || !QuantumConsole.Instance.IsActive)
        {
            // Opens if the game is unpaused or paused by the tab window, and only while the window
            // stack isn't busy.
            if (PaceController.Instance && (!PaceController.Instance.IsPaused || _isTabbed) && !windowStackBusy)
            {
                _isEscaping = true;
                OpenEscapeWindow();
            }
        }
    }

    private IEnumerator DelayedOpenPauseWindow()
    {
        UIWindowStack windowStack = _windowStack;
        // Removes its own OnLastWindowClosed hook first so the delayed open runs once, then waits
        // one frame before opening.
        windowStack.OnLastWindowClosed = (UIWindowStack.WindowStackEvent)Delegate.Remove(windowStack.OnLastWindowClosed, new UIWindowStack.WindowStackEvent(OpenPauseDelayed));
        yield return null;
        OpenEscapeWindow();
    }

    /// <summary>
    /// Shared by the direct and delayed pause paths; it assumes PaceController.Instance exists,
    /// which only the direct path checks.
    /// </summary>
    private void OpenEscapeWindow()
    {
        UIWindowStack windowStack = _windowStack;
        windowStack.OnWindowClosed = (UIWindowStack.WindowStackEvent)Delegate.Combine(windowStack.OnWindowClosed, new UIWindowStack.WindowStackEvent(OnPauseWindowClosed));
        PaceController.Instance.PauseGame(true);
        UIWindow.Open(_pauseWindowReference, _pauseHidesOtherWindows);
    }

    private void OnPauseWindowClosed(UIWindow window)
    {
        // Clears the escape flag when any window on the stack closes, then unhooks itself.
        _isEscaping = false;
        UIWindowStack windowStack = _windowStack;
        windowStack.OnWindowClosed = (UIWindowStack.WindowStackEvent)Delegate.Remove(windowStack.OnWindowClosed, new UIWindowStack.WindowStackEvent(OnPauseWindowClosed));
    }
}
