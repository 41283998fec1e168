/*
 * Keeps two on-screen counters, currency and rerolls, in step with game state. When
 * GameDataTouchpoint reports pre-game, setup waits for its OnPreStartGame event; otherwise it runs
 * at Start. Rerolls come from the hero's buffed LevelUpRerolls stat. Currency comes from the
 * hero's XP controller when _isRunCurrency is set, and from the tracked achievement stat
 * otherwise. First values use SetAmount and later changes use StartTween, and OnDestroy removes
 * every subscription.
 */
using UnityEngine;

public class AlwaysActiveResources : MonoBehaviour
{
    [SerializeField] private bool _isRunCurrency = true;
    [SerializeField] UIResourceShakeTween _currencyResource;
    [SerializeField] UIResourceShakeTween _rerollResource;

    private PlayerCharacterStats _playerStats;
    private HeroXPController _xpController;
    private Peldedex.Achievements.TrackedStat _currencyStat;

    void Start()
    {
        // With no touchpoint instance, setup runs at once.
        if (GameDataTouchpoint.Instance != null
            && GameDataTouchpoint.Instance.IsPreGame)
        {
            GameDataTouchpoint.Instance.OnPreStartGame += PreGameStart;
        }
        else
        {
            PreGameStart();
        }
    }

    private void PreGameStart()
    {
        if (Hero.Instance != null)
        {
            _playerStats = Hero.Instance.PlayerStats;

            if (_playerStats != null)
            {
                _playerStats.OnStatChanged += OnRerollChanged;
                _rerollResource.SetAmount((int)_playerStats.GetBuffedStat(ECharacterStatType.LevelUpRerolls).GetAmount());
            }

            // Run currency depends on the hero existing. Without a hero, the currency counter is
            // not set on this path.
            if (_isRunCurrency)
            {
                _xpController = Hero.Instance.HeroXPController;
                _xpController.OnRunCurrenyChanged += OnCurrencyChanged;
                _currencyResource.SetAmount(_xpController.GetNewCurrency(ECurrencyType.Currency));
            }
        }

        // The stat-based currency path does not need the hero.
        if (!_isRunCurrency)
        {
            if (Peldedex.Achievements.Stats.Instance.TryGetStat("Currency", out _currencyStat))
            {
                _currencyStat.OnStatChanged += OnCurrencyChanged;
            }

            _currencyResource.SetAmount(_currencyStat.ValueReached);
        }        
    }

    private void OnDestroy()
    {
        if (_playerStats != null)
        {
            _playerStats.OnStatChanged -= OnRerollChanged;
            _playerStats = null;
        }

        if (_xpController != null)
        {
            _xpController.OnRunCurrenyChanged -= OnCurrencyChanged;
        }

        if (_currencyStat != null)
        {
            _currencyStat.OnStatChanged -= OnCurrencyChanged;
        }

        // Removing a handler that was never added does nothing in C#, so this is fine even when
        // PreGameStart ran directly.
        if (GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnPreStartGame -= PreGameStart;
        }        
    }

    /// <summary>
    /// OnStatChanged fires for any stat type, so only reroll changes update this counter.
    /// </summary>
    void OnRerollChanged(ECharacterStatType type)
    {
        if(type == ECharacterStatType.LevelUpRerolls)
        {
            _rerollResource.StartTween((int)_playerStats.GetBuffedStat(ECharacterStatType.LevelUpRerolls).GetAmount());
        }
    }

    void OnCurrencyChanged(int value)
    {
        _currencyResource.StartTween(value);
    }
}
