/*
 * Provides one scene-wide health bar that a single Health at a time can claim. Awake registers the
 * singleton and hides the bar, with a zero-length fade when a CanvasGroup exists or by
 * deactivation otherwise. TryClaimHealthBar links a Health, an optional display name and an
 * optional Boss. It subscribes to damage and heal events that refresh the slider, and to the
 * boss's enraged event that lights icons. ReleaseHealthBar removes these subscriptions and hides
 * the bar again. Fades ignore the time scale, so they still run while the game is paused.
 */
using System;
using DG.Tweening;
using I2.Loc;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A single pooled health bar which can be claimed at any given time releasing it to another.
///
/// Multiple can't be active at the same time.
/// </summary>
public class ClaimableHealthBar : MonoBehaviour
{
    public static ClaimableHealthBar Instance
    {
        get;
        private set;
    }

    [SerializeField]
    private float _fadeDuration = 0.2f;
    [SerializeField]
    private I2.Loc.Localize _nameDisplay;
    [SerializeField]
    private Slider _healthBar;
    [SerializeField]
    private CanvasGroup _canvasGroup;
    // Enraged icons
    [SerializeField]
    private System.Collections.Generic.List<GameObject> _enragedIcons = new();

    private Health _linkedHealth;
    private Boss _linkedBoss;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Log.PostWarning("Multiple Claimable healthbars found destroying the latter.");
            // Destroys only this component, leaving the GameObject in place.
            Destroy(this);
            return;
        }

        if (_healthBar == null)
        {
            Log.PostWarning("No slider provided for healthbar, destoying the health bar.");
            Destroy(this);
            return;
        }

        // We disable the healthbar when not in usage
        if (_canvasGroup)
        {
            // A zero-duration fade hides the bar at once while keeping the object active.
            _canvasGroup.DOFade(0, 0).SetUpdate(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        if (_linkedHealth != null)
        {
            _linkedHealth.OnDamaged -= HealthChanged;
            _linkedHealth.OnHealed -= HealthChanged;
        }

        // Clear out singleton reference
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public bool TryClaimHealthBar(Health health, LocalizedString name, bool force = false, Boss boss = null)
    {
        // A bar already held by a Health is taken over only when force is true; otherwise the
        // caller gets false and nothing changes.
        if (_linkedHealth == null || force)
        {
            // A null boss leaves any previously linked boss and its enraged subscription as they
            // are.
            if(boss != null)
            {
                if (_linkedBoss != null)
                {
                    _linkedBoss.OnEnragedStatGained -= AddStack;
                }
                _linkedBoss = boss;
                _linkedBoss.OnEnragedStatGained += AddStack;
            }

            // Claim it
            _linkedHealth = health;

            // Refreshes the slider at once; with a null health it returns early and the slider
            // keeps its last value.
            HealthChanged();

            // Setup listeners if we have a health
            if(health != null)
            {
                _linkedHealth.OnDamaged += HealthChanged;
                _linkedHealth.OnHealed += HealthChanged;
            }

            // Setup name
            if (_nameDisplay != null && name != null)
            {
                _nameDisplay.SetTerm(name.mTerm);
            }

            // Make it active
            if (_canvasGroup)
            {
                _canvasGroup.DOFade(1, _fadeDuration).SetUpdate(true);
            }
            else
            {
                gameObject.SetActive(true);
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    public void ReleaseHealthBar()
    {
        if(_linkedHealth != null)
        {
            // Remove Listener
            _linkedHealth.OnDamaged -= HealthChanged;
            _linkedHealth.OnHealed -= HealthChanged;

            // Remove ref
            _linkedHealth = null;

            // Make it invisible, keeping it's state until next time
            if (_canvasGroup)
            {
                _canvasGroup.DOFade(0, _fadeDuration).SetUpdate(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        // Handled separately from the health link, so a boss is unhooked and the enraged icons are
        // hidden even when no Health was linked.
        if (_linkedBoss != null)
        {
            _linkedBoss.OnEnragedStatGained -= AddStack;
            _linkedBoss = null;

            // hide the enraged icons
            foreach(var icon in _enragedIcons)
            {
                icon.SetActive(false);
            }
        }
    }

    private void HealthChanged()
    {
        // A zero maximum would make the ratio divide by zero, so the slider is left unchanged.
        if(_linkedHealth == null || _linkedHealth.MaxHealth == 0)
        {
            return;
        }

        float normalizedHealth = _linkedHealth.CurrentHealth / _linkedHealth.MaxHealth;
        _healthBar.value = normalizedHealth;
    }

    /// <summary>
    /// These overloads match the parameter lists of the subscribed Health events, and each forwards
    /// to the parameterless refresh.
    /// </summary>
    private void HealthChanged(float _)
    {
        HealthChanged();
    }
    private void HealthChanged(float amount, bool crit, EStatusType status, GameObject a)
    {
        HealthChanged();
    }

    private void AddStack(int stacks)
    {
        // Stack counts start at 1, so stacks 1 lights icon 0 and stacks 3 lights icon 2. A count
        // of 0, or one beyond the icon list, is ignored. Icons stay lit until ReleaseHealthBar.
        int trueStack = stacks - 1;
        if(trueStack >= 0 && trueStack < _enragedIcons.Count)
        {
            _enragedIcons[trueStack].SetActive(true);
        }
    }
}
