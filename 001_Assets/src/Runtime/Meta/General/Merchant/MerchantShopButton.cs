/*
 * One pooled shop button bound to a merchant item. Initialize takes the item and the hover
 * callbacks from a MerchantButtonContext and places the button under its tab. Selected and
 * Deselected pass on to those callbacks, and BuyItem checks and performs the purchase.
 * UpdateBought restyles a bought item, moves it to the end of its tab and raises the static
 * OnItemBought, which Merchant uses to refresh every button.
 */
using System;
using FMODUnity;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ManuallyInitialized))]
public class MerchantShopButton : MonoBehaviour, IUseManualInitialization
{
    public delegate void ItemBoughtEvent();
    /// <summary>
    /// Static, so it is shared by every button; UpdateBought raises it whenever the item is bought,
    /// including Merchant's startup pass over items bought earlier.
    /// </summary>
    public static ItemBoughtEvent OnItemBought;


    [SerializeField] private Image _icon = null;
    [SerializeField] private Localize _name = null;
    [SerializeField] private TMPro.TMP_Text _nameText = null;

    [SerializeField] private Image _backgroundImage = null;
    [SerializeField] private Button _linkedButton = null;


    [SerializeField] private Color _boughtColor = Color.gray;

    [SerializeField] private Sprite _boughtSprite = null;
    [SerializeField] private Sprite _boughtSelectedSprite = null;

    [SerializeField] private Vector3 _standardScale = Vector3.one;
    [SerializeField] private Quaternion _standardQuaternion = new();

    [SerializeField] private EventReference _disabledInteractSFX = default;
    [SerializeField] private EventReference _enabledInteractSFX = default;


    private MerchantItem _merchantItem = null;
    private Action<MerchantItem> _selectedCallback = null;
    private Action _deselectedCallback = null;

    public void Selected()
    {
        _selectedCallback?.Invoke(_merchantItem);
    }

    public void Deselected()
    {
        _deselectedCallback?.Invoke();
    }

    public void BuyItem()
    {
        // An unaffordable or already owned item only plays the rejection sound and leaves the
        // saved data untouched.
        if (!_merchantItem.CanBuy() || _merchantItem.IsBought())
        {
            if (!_disabledInteractSFX.IsNull)
            {
                RuntimeManager.PlayOneShot(_disabledInteractSFX);
            }
            return;
        }
        else
        {
            if (!_enabledInteractSFX.IsNull)
            {
                RuntimeManager.PlayOneShot(_enabledInteractSFX);
            }
        }

        _merchantItem.Buy();
        // Restyles this button and raises OnItemBought now that the purchase is saved.
        UpdateBought();
    }

    public void EarlyInitialize(InitializationContext context)
    {
    }

    public void Initialize(InitializationContext context)
    {
        // Any other context type leaves the button without an item, so BuyItem and UpdateBought
        // would then have nothing to work on.
        if (context is MerchantButtonContext battleNumberContext)
        {
            // Parenting keeps the world position, so z is zeroed and rotation and scale are reset
            // afterwards to fit the scene layout.
            transform.SetParent(battleNumberContext.Parent);

            // Set to scene z
            Vector3 position = transform.position;
            position.z = 0;
            transform.position = position;

            transform.rotation = _standardQuaternion;
            transform.localScale = _standardScale;

            _merchantItem = battleNumberContext.MerchantItem;
            _selectedCallback = battleNumberContext.SelectedCallback;
            _deselectedCallback = battleNumberContext.DeselectedCallback;

            _icon.sprite = _merchantItem.Reward.Icon;
            _name.SetTerm(_merchantItem.Reward.Name.mTerm);
        }
    }

    public void UpdateBought()
    {
        if (_merchantItem.IsBought())
        {
            _backgroundImage.sprite = _boughtSprite;
            var spriteState = _linkedButton.spriteState;
            spriteState.selectedSprite = _boughtSelectedSprite;
            _linkedButton.spriteState = spriteState;
            _icon.color = _boughtColor;
            _nameText.color = _boughtColor;

            // Bought items move to the end of their tab's list.
            transform.SetAsLastSibling();

            OnItemBought?.Invoke();
        }
    }

    public void UpdateVisible()
    {
        // An item without a prerequisite keeps its current active state.
        if (_merchantItem.ItemToBuyBeforeVisible == null)
        {
            return;
        }

        gameObject.SetActive(_merchantItem.ItemToBuyBeforeVisible.IsBought());
    }

    public void LateInitialize(InitializationContext context)
    {
    }

    public void PrepareForUsage()
    {
    }

    public void SoftDestroy()
    {
        // After release the button holds no item, so Initialize must run again before BuyItem,
        // UpdateBought or UpdateVisible.
        _merchantItem = null;
        _selectedCallback = null;
    }
}
