/*
 * Shows one weapon slot in the weapon UI: the weapon's icon, a rarity frame, an empowered marker,
 * and optional selector and highlight objects. A manual initialization lifecycle drives it:
 * PrepareForUsage disables the component, Initialize takes a WeaponUIContext and fills the slot,
 * and SoftDestroy drops the rarity subscription and disables it again. While a weapon is linked,
 * its rarity changes update the frame through OnRarityChanged.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Peldedex.UI;

public class WeaponUISlotController : SerializedMonoBehaviour, IUseManualInitialization
{
    [SerializeField] protected Image _weaponImage;
    [SerializeField] protected Image _weaponRarityImage;
    [SerializeField] protected Image _empoweredImage;
    [SerializeField] protected GameObject _selector;
    [SerializeField] private GameObject _highlight;
    [Space]
    [SerializeField] private Dictionary<ERarity, Sprite> _raritySprites = new Dictionary<ERarity, Sprite>();
    [SerializeField] protected Sprite _defaultSprite;
    [SerializeField] protected ManuallyInitialized _manuallyInitialized;

    [Space]
    protected WeaponsUIController _weaponsController;

    protected int _slotIndex;

    protected bool _initialized;

    protected PlayerActive _linkedWeapon;

    public PlayerActive LinkedWeapon => _linkedWeapon;

    public int SlotIndex => _slotIndex;

    #region Unity Lifecycle

    private void Awake()
    {
        // Replaces any inspector-assigned value with the component on this object, so the
        // ManuallyInitialized property reports that one.
        _manuallyInitialized = GetComponent<ManuallyInitialized>();
    }
    private void OnDestroy()
    {
        // Detaches the handler so the weapon no longer calls into this slot after it is destroyed.
        if(_linkedWeapon != null)
        {
            _linkedWeapon.OnRarityChanged -= OnRarityChanged;
        }
    }

    #endregion

    #region Implementations of IUseManualInitialization

    public ManuallyInitialized ManuallyInitialized => _manuallyInitialized;

    #endregion

    #region Public Methods

    public virtual void SetHighlight(bool enabled)
    {
        if (_highlight != null)
        {
            _highlight.SetActive(enabled);
        }
    }

    protected virtual void Initialize_Internal(WeaponsUIController weaponsController, PlayerActive weapon, int slotIndex, bool isEmpowered)
    {
        _weaponsController = weaponsController;
        _linkedWeapon = weapon;

        if(_empoweredImage != null)
        {
            _empoweredImage.gameObject.SetActive(isEmpowered);
        }

        if (weapon != null)
        {
            _weaponImage.sprite = weapon.SkillSprite;

            _weaponImage.color = Color.white;

            // Passing Invalid as the old rarity means the frame falls back only if the dictionary
            // has an Invalid entry; otherwise a rarity without a sprite hides the frame.
            OnRarityChanged(ERarity.Invalid, weapon.Rarity);

            _linkedWeapon.OnRarityChanged += OnRarityChanged;
        }
        else
        {
            _weaponImage.sprite = _defaultSprite;

            if(_weaponRarityImage != null)
            {
                _weaponRarityImage.gameObject.SetActive(false);
            }
        }

        // The slot index is fixed by the first call; later re-initializations with another weapon
        // keep the original index.
        if (!_initialized)
        {
            _slotIndex = slotIndex;
            _initialized = true;
        }

        UIElement uiElement;
        // If this slot is the currently selected UI object, its select handler runs again so it
        // reflects the newly assigned weapon.
        if (TryGetComponent(out uiElement) && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == uiElement.gameObject)
        {
            uiElement.OnSelect(null);
        }
    }

    private void OnRarityChanged(ERarity oldRarity, ERarity newRarity)
    {
        if(_weaponRarityImage == null)
        {
            return;
        }

        // Lookup order is new rarity, then old rarity, then hide; a key mapped to a null sprite
        // also hides the frame.
        if (_raritySprites.ContainsKey(newRarity))
        {
            _weaponRarityImage.sprite = _raritySprites[newRarity];

            _weaponRarityImage.gameObject.SetActive(_weaponRarityImage.sprite != null);
        }
        else if (_raritySprites.ContainsKey(oldRarity))
        {
            _weaponRarityImage.sprite = _raritySprites[oldRarity];

            _weaponRarityImage.gameObject.SetActive(_weaponRarityImage.sprite != null);
        }
        else
        {
            _weaponRarityImage.gameObject.SetActive(false);
        }
    }

    public virtual void DisplaySelector(bool display)
    {
        // Skipped while the slot is inactive in the hierarchy, so the selector keeps its previous
        // state.
        if (gameObject.activeInHierarchy && _selector != null)
        {
            _selector.SetActive(display);
        }
    }

    #endregion

    #region Implementations of IUseManualInitialization

    /// <summary>
    /// First step in initialization called before any other stage
    /// </summary>
    /// <param name="context"></param>
    public virtual void EarlyInitialize(InitializationContext context)
    {

    }

    /// <summary>
    /// Second step in initialization called after EarlyInitialize
    /// </summary>
    /// <param name="context"></param>
    public virtual void Initialize(InitializationContext context)
    {
        WeaponUIContext weaponContext = context as WeaponUIContext;

        if(weaponContext != null)
        {
            Initialize_Internal(weaponContext.Controller, weaponContext.Weapon, weaponContext.WeaponIndex, weaponContext.IsEmpowered);
        }

        // The component is enabled even when the context is not a WeaponUIContext, in which case
        // the slot keeps whatever it showed before.
        enabled = true;
    }

    /// <summary>
    /// Third step in initialization called after Initialize
    /// </summary>
    /// <param name="context"></param>
    public virtual void LateInitialize(InitializationContext context)
    {

    }

    /// <summary>
    /// Used to prepare for that object for actual usage by disabling unneeded elements first
    /// </summary>
    public virtual void PrepareForUsage()
    {
        enabled = false;
    }

    /// <summary>
    /// Destroys given object but leaving it alive. Doing basic destroy and setting variables to null while leaving gameObject alive.
    /// Used for actual usage.
    /// </summary>
    public virtual void SoftDestroy()
    {
        if(_linkedWeapon != null)
        {
            _linkedWeapon.OnRarityChanged -= OnRarityChanged;
        }

        enabled = false;
    }

    #endregion
}
