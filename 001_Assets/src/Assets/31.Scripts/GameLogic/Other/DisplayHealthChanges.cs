/*
 * Shows floating numbers for the Health component on the same object. Awake hooks one
 * DisplayChange overload to damage and the other to healing, according to the two inspector flags,
 * and OnDestroy unhooks them. Each overload first checks the game's settings, then formats the
 * amount and picks a colour. The text goes either to a linked world-space TextDisplayer or,
 * converted to screen pixels, to the shared TextDisplayer instance. Healing accumulates fractions
 * between calls, while damage is shown for each hit.
 */
using QFSW.QC;
using UnityEngine;

/// <summary>
/// A custom version of DamagePopup script
/// </summary>
[RequireComponent(typeof(Health))]
public class DisplayHealthChanges : MonoBehaviour
{
    [SerializeField] private bool _showDamage = true;
    [SerializeField] private bool _showHealing = true;

    [SerializeField] private Gradient _gradient;
    [SerializeField] private TextDisplayer _linkedDisplayer;
    [SerializeField] private Transform _positionToSpawn;

    /// <summary>
    /// Overwritten in Awake with a colour parsed from an HTML colour string.
    /// </summary>
    private Color _healingColour = Color.green;

    private Health _health;

    private const float MIN_GRADIENT_VALUE = 0;
    /// <summary>
    /// Damage from 0 to 300 spreads across the whole gradient; larger hits use its end colour.
    /// </summary>
    private const float MAX_GRADIENT_VALUE = 300;
    /// <summary>
    /// Healing not yet shown, carried between calls.
    /// </summary>
    private float _healingNumber;

    private void Awake()
    {
        _health = GetComponent<Health>();

        if (_showDamage)
        {
            // The overloads differ in signature, so each event binds the matching one.
            _health.OnDamaged += DisplayChange;
        }
        if (_showHealing)
        {
            _health.OnHealed += DisplayChange;
        }
        _healingColour = ColorHelper.UnityColorFromHtml("#71f253");
    }

    private void OnDestroy()
    {
        // Removing a handler that was never added does nothing, so both are removed whatever the
        // flags were.
        _health.OnDamaged -= DisplayChange;
        _health.OnHealed -= DisplayChange;
    }

    #region Health Display

    private void DisplayChange(float amount)
    {
        // Returns before accumulating, so healing received while numbers are off is never shown
        // later.
        if (!GameDataTouchpoint.Instance || !GameDataTouchpoint.Instance.ShowHealingNumbers)
        {
            return;
        }

        // Example: heals of 0.4 each give 0.4 and then 0.8, which show nothing; at 1.2 the text
        // "1" is shown and 0.2 is kept.
        _healingNumber += amount;
        int intAmount = Mathf.FloorToInt(_healingNumber);

        if (intAmount <= 0)
        {
            return;
        }

        _healingNumber -= intAmount;
        string stringAmount = intAmount.ToString("F0", StringHelper.Culture);

        if (_linkedDisplayer)
        {
            _linkedDisplayer.SpawnText(_positionToSpawn ? _positionToSpawn.transform.position : transform.position, MainCamera.Instance.CameraRotationQuaternion, stringAmount, _healingColour);
        }
        else
        {
            // Viewport coordinates run from 0 to 1, so they are scaled by the screen size to get
            // pixel coordinates.
            Vector3 screenPos = Camera.main.WorldToViewportPoint(transform.position);
            screenPos.z = 0;
            screenPos.x *= Screen.width;
            screenPos.y *= Screen.height;

            TextDisplayer.Instance.SpawnText(screenPos, Quaternion.identity, stringAmount, _healingColour, true);
        }
    }

    private void DisplayChange(float amount, bool crit, EStatusType status, GameObject a)
    {
        if (!GameDataTouchpoint.Instance || !GameDataTouchpoint.Instance.ShowDamageNumbers)
        {
            return;
        }

        // Critical hits get a trailing "!".
        string stringAmount = crit ? amount.ToString("F0", StringHelper.Culture) + "!" : amount.ToString("F0", StringHelper.Culture);

        Color colour;
        if (status == EStatusType.Poison)
        {
            colour = Color.green;
        }
        else
        {
            // Example: 150 damage gives 150 / 300 = 0.5, the middle of the gradient.
            float gradientValue = Mathf.Clamp(amount, MIN_GRADIENT_VALUE, MAX_GRADIENT_VALUE) / MAX_GRADIENT_VALUE;
            colour = _gradient.Evaluate(gradientValue);
        }

        if (_linkedDisplayer)
        {
            _linkedDisplayer.SpawnText(_positionToSpawn ? _positionToSpawn.transform.position : transform.position, MainCamera.Instance.CameraRotationQuaternion, stringAmount, colour);
        }
        else
        {
            Vector3 screenPos = Camera.main.WorldToViewportPoint(transform.position);
            screenPos.z = 0;
            screenPos.x *= Screen.width;
            screenPos.y *= Screen.height;

            TextDisplayer.Instance.SpawnText(screenPos, Quaternion.identity, stringAmount, colour, true);
        }
    }

    #endregion
}
