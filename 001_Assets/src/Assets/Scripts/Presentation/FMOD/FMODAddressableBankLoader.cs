/*
 * Loads FMOD sound banks through Addressables from a single persistent instance. With the load-all
 * setting, Start runs a coroutine that requests both master banks and every listed bank. It waits
 * until FMOD reports all banks and their sample data loaded, then sets AreMasterBanksLoaded and
 * raises OnMasterBanksLoaded. Other code can load or unload one listed bank at a time by passing
 * an FMODBank value, which also serves as its index in the bank list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using FMODUnity;
using System.Collections;
using Peldedex.Logs;

public class FMODAddressableBankLoader : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later instances destroy their own game object, and
    /// OnDestroy clears this only if it still points to the instance being destroyed.
    /// </summary>
    public static FMODAddressableBankLoader Instance;

    public delegate void MasterBanksLoadedEvent();
    public MasterBanksLoadedEvent OnMasterBanksLoaded;
    public bool AreMasterBanksLoaded { get; private set; }

    [TooltipAttribute("Enum that should have the same order as the assetreferences in the Banks List")]
    public enum FMODBank
    {
        /// <summary>
        /// Invalid is -3, so Master and MasterStrings become -2 and -1, and Boss_Conquest restarts
        /// at 0. The listed banks therefore take indices 0 to 19 (Music is 6, VO_Hub is 19), which
        /// must match the order of _banks.
        /// </summary>
        Invalid = -3,
        Master,
        MasterStrings,
        Boss_Conquest = 0,
        Boss_Death,
        Boss_Famine,
        Boss_War,
        Enemies_General,
        General_Gameplay,
        Music,
        Player,
        Sin_Envy,
        Sin_Gluttony,
        Sin_Greed,
        Sin_Lust,
        Sin_Pride,
        Sin_Sloth,
        Sin_Wrath,
        Sin_Devil,
        UI_Gameplay,
        UI_General,
        UI_Hub,
        VO_Hub
    }

    [Header("Banks")]
    [SerializeField]
    private AssetReference _masterBank;
    [SerializeField]
    private AssetReference _masterStringBank;
    [SerializeField]
    private List<AssetReference> _banks = new List<AssetReference>();
    [Header("Settings")]
    [SerializeField]
    private bool _loadAllBanksImmediately;
    private Coroutine _coroutine = null;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Log.PostWarning($"Attempted to create a second instance of FMODAddressableBankLoader");

            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // The null check keeps a second load coroutine from starting while one is already running.
        if (_loadAllBanksImmediately && _coroutine == null)
        {
            _coroutine = StartCoroutine(LoadAllBankAsync());
        }
    }

    private void OnDestroy()
    {
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }
        if(Instance == this)
        {
            Instance = null;
        }
    }

    private IEnumerator LoadMasterBanks()
    {
        Log.PostLog("Started loading Master banks");
        FMODUnity.RuntimeManager.LoadBank(_masterBank, true);
        FMODUnity.RuntimeManager.LoadBank(_masterStringBank, true);
        // HaveAllBanksLoaded covers every bank FMOD is loading, not just these two, so a bank
        // requested elsewhere also delays completion.
        while (!FMODUnity.RuntimeManager.HaveAllBanksLoaded)
        {
            yield return null;
        }
        // Sample data is waited for separately because each bank was requested with sample loading
        // turned on.
        while (RuntimeManager.AnySampleDataLoading())
        {
            yield return null;
        }
        AreMasterBanksLoaded = true;
        OnMasterBanksLoaded?.Invoke();

        _coroutine = null;
        Log.PostLog("Completed loading Master banks");
    }

    private IEnumerator LoadAllBankAsync()
    {
        Log.PostLog("Started loading all FMOD banks");

        FMODUnity.RuntimeManager.LoadBank(_masterBank, true);
        FMODUnity.RuntimeManager.LoadBank(_masterStringBank, true);

        foreach (AssetReference bank in _banks)
        {
            FMODUnity.RuntimeManager.LoadBank(bank, true);
        }

        while (!FMODUnity.RuntimeManager.HaveAllBanksLoaded)
        {
            yield return null;
        }
        while (RuntimeManager.AnySampleDataLoading())
        {
            yield return null;
        }
        // Loading everything also satisfies the master-bank flag, so OnMasterBanksLoaded
        // subscribers are notified here too.
        AreMasterBanksLoaded = true;
        OnMasterBanksLoaded?.Invoke();
        _coroutine = null;
        Log.PostLog("Completed loading all FMOD banks");
    }

    public void LoadBank(FMODBank bank)
    {
        switch ((int)bank)
        {
            case (int)FMODBank.Invalid:
                Log.PostWarning($"Attempted to load invalid bank");
                return;
            case (int)FMODBank.Master:
            case (int)FMODBank.MasterStrings:
                Log.PostWarning($"Attempted to load Master banks, these should get loaded in at the start and stay loaded!");
                return;
            default:
                // The enum value is used directly as a list index; a value past the end of _banks
                // throws ArgumentOutOfRangeException.
                FMODUnity.RuntimeManager.LoadBank(_banks[(int)bank], true, OnBankLoadCallback($"Bank at index {(int)bank}"));
                break;
        }
    }

    private System.Action OnBankLoadCallback(string bankname)
    {
        Log.PostLog($"Bank has finished loading: {bankname}");
        return default;
    }

    public void UnloadBank(FMODBank bank)
    {
        switch ((int)bank)
        {
            case (int)FMODBank.Invalid:
                Log.PostWarning($"Attempted to unload invalid bank");
                return;
            case (int)FMODBank.Master:
            case (int)FMODBank.MasterStrings:
            // Music is refused here even though LoadBank accepts it, so this method never unloads
            // it once loaded.
            case (int)FMODBank.Music:
                Log.PostWarning($"Attempted to unload Master/Music banks, these should always stay loaded!");
                return;
            default:
                FMODUnity.RuntimeManager.UnloadBank(_banks[(int)bank]);
                break;
        }
    }
}
