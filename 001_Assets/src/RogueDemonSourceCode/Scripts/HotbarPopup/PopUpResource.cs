/*
 * Shows four meta-currency counters in a popup that slides open when one of them changes, shakes
 * the changed counter, and slides shut once no counter is shaking. Setup waits for the pre-game
 * event if the game is still in pre-game. It then binds either to the hero's per-run currency
 * changes, with counters starting at zero, or to persistent stats looked up by key, with counters
 * starting at their stored value. Changes that arrive while the popup is closed, opening or
 * closing are queued in _delayedShakes and replayed by OnOpenCompleted, and CloseCompleted reopens
 * the popup if anything was queued during closing.
 */
using System.Collections.Generic;
using Peldedex.Achievements;
using UnityEngine;

public class PopUpResource : MonoBehaviour
{
    [SerializeField] private UIMoveTween _openUpTween = null;
    [SerializeField] private UIMoveTween _closeDownTween = null;
    /// <summary>
    /// When set, the popup opens at setup and TryClosePopUp never closes it.
    /// </summary>
    [SerializeField] private bool _stayOpen = false;
    
    [SerializeField] private UIResourceShakeTween _shreddingResource = null;
    [SerializeField] private UIResourceShakeTween _screamResource = null;
    [SerializeField] private UIResourceShakeTween _bassResource = null;
    [SerializeField] private UIResourceShakeTween _rhythmResource = null;
    
    /// <summary>
    /// Picks the data source in PreGameStart: true binds to the current run's currency, false binds
    /// to persistent stats.
    /// </summary>
    [SerializeField] private bool _isRunStats = true;

    private TrackedStat _shreddingStat = null;
    private TrackedStat _screamStat = null;
    private TrackedStat _bassStat = null;
    private TrackedStat _rhythmStat = null;
    
    private HeroXPController _xpController = null;

    /// <summary>
    /// Pending shakes keyed by resource; each key keeps only the newest value, so changes to 5 and
    /// then 8 for one resource while closed replay as a single shake to 8.
    /// </summary>
    private Dictionary<EStatistic, int> _delayedShakes = new Dictionary<EStatistic, int>();

    /// <summary>
    /// _popUpOpen is set only when the open tween completes, and _popUpClosing covers the whole
    /// close tween; together they choose the branch in TryShakeResource.
    /// </summary>
    private bool _popUpOpen = false;
    private bool _popUpClosing = false;

    private void Start()
    {
        // During pre-game, binding is postponed until OnPreStartGame fires; otherwise it happens
        // at once.
        if(GameDataTouchpoint.Instance != null && GameDataTouchpoint.Instance.IsPreGame)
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
        if (_isRunStats)
        {
            if (Hero.Instance != null)
            {
                _xpController = Hero.Instance.HeroXPController;

                _xpController.OnRunMetaItemChanged += RunMetaItemChanged;
            }

            _shreddingResource.SetAmount(0);
            _screamResource.SetAmount(0);
            _bassResource.SetAmount(0);
            _rhythmResource.SetAmount(0);
        }
        else
        {
            // Stats are found by string key, and each stat that is found forwards its changes to
            // the matching handler.
            if (Stats.Instance.TryGetStat("ShreddingOil", out _shreddingStat))
                _shreddingStat.OnStatChanged += OnMetaShreddingChanged;
            if (Stats.Instance.TryGetStat("ScreamEssence", out _screamStat))
                _screamStat.OnStatChanged += OnMetaScreamChanged;
            if (Stats.Instance.TryGetStat("BassExtract", out _bassStat))
                _bassStat.OnStatChanged += OnMetaBassChanged;
            if (Stats.Instance.TryGetStat("RhythmPowder", out _rhythmStat))
                _rhythmStat.OnStatChanged += OnMetaRhythmChanged;
            
            _shreddingResource.SetAmount(_shreddingStat.ValueReached);
            _screamResource.SetAmount(_screamStat.ValueReached);
            _bassResource.SetAmount(_bassStat.ValueReached);
            _rhythmResource.SetAmount(_rhythmStat.ValueReached);
        }
        
        _openUpTween.OnTweenComplete += OnOpenCompleted;
        _closeDownTween.OnTweenComplete += CloseCompleted;
        
        // Every counter's shake completion attempts a close, but the close only starts after the
        // last shaking counter finishes.
        _shreddingResource.OnTweenComplete += TryClosePopUp;
        _screamResource.OnTweenComplete += TryClosePopUp;
        _bassResource.OnTweenComplete += TryClosePopUp;
        _rhythmResource.OnTweenComplete += TryClosePopUp;

        if (_stayOpen)
        {
            _openUpTween.StartTween();
        }
    }

    private void OnDestroy()
    {
        if(_shreddingStat != null) _shreddingStat.OnStatChanged -= OnMetaShreddingChanged;
        if(_screamStat != null) _screamStat.OnStatChanged -= OnMetaScreamChanged;
        if(_bassStat != null) _bassStat.OnStatChanged -= OnMetaBassChanged;
        if(_rhythmStat != null) _rhythmStat.OnStatChanged -= OnMetaRhythmChanged;

        _openUpTween.OnTweenComplete -= OnOpenCompleted;
        _closeDownTween.OnTweenComplete -= CloseCompleted;
        
        _shreddingResource.OnTweenComplete -= TryClosePopUp;
        _screamResource.OnTweenComplete -= TryClosePopUp;
        _bassResource.OnTweenComplete -= TryClosePopUp;
        _rhythmResource.OnTweenComplete -= TryClosePopUp;
        
        if(_xpController != null) _xpController.OnRunMetaItemChanged -= RunMetaItemChanged;
    }

    /// <summary>
    /// Currency types other than the four meta types are ignored.
    /// </summary>
    private void RunMetaItemChanged(ECurrencyType currencyType, int amount)
    {
        switch (currencyType)
        {
            case ECurrencyType.MetaShreddingOil:
                OnMetaShreddingChanged(amount);
                break;
            case ECurrencyType.MetaScreamEssence:
                OnMetaScreamChanged(amount);
                break;
            case ECurrencyType.MetaBassExtract:
                OnMetaBassChanged(amount);
                break;
            case ECurrencyType.MetaRhythmPowder:
                OnMetaRhythmChanged(amount);
                break;
        }
    }
    
    private void OnMetaShreddingChanged(int value)
    {
        TryShakeResource(EStatistic.MetaShredding, value);
    }
    
    private void OnMetaScreamChanged(int value)
    {
        TryShakeResource(EStatistic.MetaScream, value);
    }
    
    private void OnMetaBassChanged(int value)
    {
        TryShakeResource(EStatistic.MetaBass, value);
    }
    
    private void OnMetaRhythmChanged(int value)
    {
        TryShakeResource(EStatistic.MetaRhytm, value);
    }

    /// <summary>
    /// Open and not closing: shake now. Not open and not closing, which includes while the open
    /// tween runs: start opening and queue the value. Closing: only queue it, because
    /// CloseCompleted reopens the popup when the queue is not empty.
    /// </summary>
    private void TryShakeResource(EStatistic metaResource, int value)
    {
        if (_popUpOpen && !_popUpClosing)
        {
            ShakeResource(metaResource, value);
        }
        else if (!_popUpOpen && !_popUpClosing)
        {
            _openUpTween.StartTween();
            
            if (_delayedShakes.ContainsKey(metaResource))
            {
                _delayedShakes[metaResource] = value;
            }
            else
            {
                _delayedShakes.Add(metaResource, value);
            }
        }
        else if (_popUpClosing)
        {
            if (_delayedShakes.ContainsKey(metaResource))
            {
                _delayedShakes[metaResource] = value;
            }
            else
            {
                _delayedShakes.Add(metaResource, value);
            }
        }
    }

    private void OnOpenCompleted()
    {
        _popUpOpen = true;
        
        // Replays the queued shakes; the dictionary is cleared after the loop because changing it
        // during enumeration would throw.
        foreach (var keyPair in _delayedShakes)
        {
            ShakeResource(keyPair.Key, keyPair.Value);
        }
        
        _delayedShakes.Clear();
    }

    private void ShakeResource(EStatistic metaResource, int value)
    {
        switch (metaResource)
        {
            case EStatistic.MetaShredding:
                _shreddingResource.StartTween(value);
                break;
            case EStatistic.MetaScream:
                _screamResource.StartTween(value);
                break;
            case EStatistic.MetaBass:
                _bassResource.StartTween(value);
                break;
            case EStatistic.MetaRhytm:
                _rhythmResource.StartTween(value);
                break;
        }
    }

    private void TryClosePopUp()
    {
        // Closing requires all four counters to be idle and _stayOpen to be false.
        if (!_shreddingResource.IsTweening() && !_screamResource.IsTweening() && !_bassResource.IsTweening() && !_rhythmResource.IsTweening()
            && !_stayOpen)
        {
            _popUpClosing = true;
            _closeDownTween.StartTween();
        }
    }

    private void CloseCompleted()
    {
        _popUpClosing = false;
        _popUpOpen = false;
        
        // Values queued while closing trigger another open, and OnOpenCompleted then replays them.
        if (_delayedShakes.Count > 0)
        {
            _openUpTween.StartTween();
        }
    }
}
