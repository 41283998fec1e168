/*
 * Fills a card that describes one skill or level-up option: title, rarity, type and tags,
 * description, stats, icon, and a per-category frame, header and selection highlight. Initialize
 * with a LevelChoice first clears the visuals of the previously linked choice, then fills text
 * through InitializeText and images through InitializeImages, and finally remembers the choice so
 * a press of the attached button plays that category's effect. Weapons and abilities are told
 * apart by the Ability tag, and upgrade choices show the rarity one step above the current one.
 */
using System.Collections.Generic;
using I2.Loc;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Coffee.UIExtensions;
using Peldedex.UI;

using static LevelChoice;

public class SkillInformationDisplay : SerializedMonoBehaviour
{
    [SerializeField]
    private Localize _localizedTitle;

    [SerializeField]
    private TMP_Text _localizedTitleTextField;


    [SerializeField]
    private Localize _localizedRarity;

    [SerializeField]
    private TMP_Text _localizedRarityTextField;


    [SerializeField]
    private TMP_Text _tagsTextField;


    [SerializeField]
    private Localize _localizedType;


    [SerializeField]
    private Localize _localizedDescription;


    [SerializeField]
    private TMP_Text _localizedStats;

    [SerializeField]
    private Image _passiveIcon;

    [SerializeField]
    private Image _weaponIcon;

    [SerializeField]
    private Image _abilityIcon;

    [SerializeField]
    private Image _characterIcon;


    [SerializeField]
    private Image _passiveRarity;

    [SerializeField]
    private Image _weaponRarity;

    [SerializeField]
    private Image _abilityRarity;

    [SerializeField]
    private Sprite _emptySprite;

    [Space]
    [SerializeField]
    private GameObject _rarityHeader;

    [SerializeField]
    private UIElement _uiElement;

    [Space]
    [SerializeField]
    private GameObject _highlightWeapon;

    [SerializeField]
    private GameObject _highlightPassive;

    [SerializeField]
    private GameObject _highlightAbility;

    [SerializeField]
    private GameObject _highlightCharacter;

    [Space]
    [SerializeField]
    private GameObject _frameWeapon;

    [SerializeField]
    private GameObject _framePassive;

    [SerializeField]
    private GameObject _frameAbility;

    [SerializeField]
    private GameObject _frameCharacter;

    [Space]
    [SerializeField]
    private GameObject _headerWeapon;

    [SerializeField]
    private GameObject _headerPassive;

    [SerializeField]
    private GameObject _headerAbility;

    [SerializeField]
    private GameObject _headerCharacter;

    [Space]
    [SerializeField]
    private Dictionary<ELastUpgrades, Sprite> _lastUpgradeIcons = new Dictionary<ELastUpgrades, Sprite>();

    [Space]
    [SerializeField]
    private UIParticle _weaponSelectFX;

    [SerializeField]
    private UIParticle _passiveSelectFX;

    [SerializeField]
    private UIParticle _abilitySelectFX;

    [SerializeField]
    private UIParticle _characterSelectFX;

    [Space]
    [SerializeField]
    private GameObject _upperSpacer;

    [SerializeField]
    private GameObject _lowerSpacer;

    /// <summary>
    /// Choice last given to Initialize; TryDisableVisuals reads it to know which category to switch
    /// off, and PlayFX reads it to pick an effect. The PlayerActive and PlayerPassive overloads
    /// leave it unchanged.
    /// </summary>
    private LevelChoice _linkedChoice;
    /// <summary>
    /// Closures made by InitializeImages, kept so DisableImages can remove exactly the listeners
    /// that were added.
    /// </summary>
    private UnityEngine.Events.UnityAction _selectAction;
    private UnityEngine.Events.UnityAction _deselectOption;

    private UIButton _linkedButton;
    /// <summary>
    /// Effects are allowed until SetFXAllowed turns them off.
    /// </summary>
    private bool _canPlayFX = true;

    private void Awake()
    {
        // The button is optional; without one on this object, no effect is ever played on press.
        _linkedButton = GetComponent<UIButton>();

        if (_linkedButton != null)
        {
            _linkedButton.OnPressed.AddListener(PlayFX);
        }
    }

    private void OnDestroy()
    {
        if (_linkedButton != null)
        {
            _linkedButton.OnPressed.RemoveListener(PlayFX);
        }
    }

    /// <summary>
    /// Builds the card for a level-up option and activates it. TryDisableVisuals reads the old
    /// _linkedChoice, so the new choice is stored only at the end. A choice of an unhandled type
    /// leaves the previous text and images in place but is still linked and shown.
    /// </summary>
    public void Initialize(LevelChoice choice)
    {
        //Immediately turn off any possible highlight from last time this was active.
        TryDisableVisuals();

        if (choice is NewWeaponChoice newWeaponChoice)
        {
            var weapon = newWeaponChoice.Weapon.heroWeapon;
            // A new weapon is shown at the rarity the offer carries.
            InitializeText(weapon.SkillName, newWeaponChoice.Rarity, weapon.WeaponTags, weapon.SkillDescription, weapon.GetStatsDescription(true, newWeaponChoice.Rarity));

            // The rarity header appears only for rarities other than Common.
            _rarityHeader.SetActive(newWeaponChoice.Rarity != ERarity.Common);

            // Skills tagged Ability use the ability frame, icon, rarity image and highlight; all
            // others use the weapon set.
            if (weapon.WeaponTags.HasFlag(EPlayerWeaponTags.Ability))
            {
                InitializeImages(_frameAbility, _abilityIcon, weapon.SkillSprite, _abilityRarity, GameDataTouchpoint.Instance.GetImageForRarity(newWeaponChoice.Rarity, true), _highlightAbility, _headerAbility);
            }
            else
            {
                InitializeImages(_frameWeapon, _weaponIcon, weapon.SkillSprite, _weaponRarity, GameDataTouchpoint.Instance.GetImageForRarity(newWeaponChoice.Rarity, true), _highlightWeapon, _headerWeapon);
            }
        }
        else if (choice is WeaponUpgradeChoice weaponUpgradeChoice)
        {
            var weapon = weaponUpgradeChoice.Weapon;
            // An upgrade previews the next rarity, the enum member whose underlying value is one
            // above the weapon's current one, and the upgrade text is asked for the change from
            // the current rarity to that one.
            InitializeText(weapon.SkillName, weapon.Rarity + 1, weapon.WeaponTags, weapon.SkillDescription, weapon.GetUpgradeDescription(weapon.Rarity + 1, weapon.Rarity));

            _rarityHeader.SetActive(weapon.Rarity + 1 != ERarity.Common);

            if (weapon.WeaponTags.HasFlag(EPlayerWeaponTags.Ability))
            {
                InitializeImages(_frameAbility, _abilityIcon, weapon.SkillSprite, _abilityRarity, GameDataTouchpoint.Instance.GetImageForRarity(weapon.Rarity + 1, true), _highlightAbility, _headerAbility);
            }
            else
            {
                InitializeImages(_frameWeapon, _weaponIcon, weapon.SkillSprite, _weaponRarity, GameDataTouchpoint.Instance.GetImageForRarity(weapon.Rarity + 1, true), _highlightWeapon, _headerWeapon);
            }
        }
        else if (choice is NewPassiveChoice newPassiveChoice)
        {
            var passive = newPassiveChoice.Passive.Passive;
            InitializeText(passive.SkillName, newPassiveChoice.Rarity, passive.WeaponTags, passive.SkillDescription, passive.GetStatsDescription(true, newPassiveChoice.Rarity));

            _rarityHeader.SetActive(newPassiveChoice.Rarity != ERarity.Common);

            // Passives always use the passive frame set and pass false to GetImageForRarity, where
            // weapons and abilities pass true.
            InitializeImages(_framePassive, _passiveIcon, passive.SkillSprite, _passiveRarity, GameDataTouchpoint.Instance.GetImageForRarity(newPassiveChoice.Rarity, false), _highlightPassive, _headerPassive);
        }
        else if (choice is PassiveUpgradeChoice passiveUpgradeChoice)
        {
            PlayerPassive passive = passiveUpgradeChoice.Passive;
            InitializeText(passive.SkillName, passive.Rarity + 1, passiveUpgradeChoice.Passive.WeaponTags, passive.SkillDescription, passive.GetUpgradeDescription(passive.Rarity + 1, passive.Rarity));

            _rarityHeader.SetActive(passive.Rarity + 1 != ERarity.Common);

            InitializeImages(_framePassive, _passiveIcon, passive.SkillSprite, _passiveRarity, GameDataTouchpoint.Instance.GetImageForRarity(passive.Rarity + 1, false), _highlightPassive, _headerPassive);
        }
        else if (choice is CharacterStatUpgradeLevelChoice levelChoice)
        {
            // Passes the choice's title string and an empty string to the localization parameter
            // manager before the text is set.
            GameDataTouchpoint.Instance.LocalizationParameterManager.SetParameterValue(levelChoice.GetTitleString(), string.Empty, false);
            
            // Stat upgrades have no rarity, tags or description. Invalid rarity hides the rarity
            // label unless RarityStrings has an entry for it, None hides the type and tags, and a
            // null description hides the description and both spacers.
            InitializeText(GameDataTouchpoint.Instance.GetStringForLastUpgrade(levelChoice.LastUpgrade), ERarity.Invalid, EPlayerWeaponTags.None, null, levelChoice.GetDisplayString());

            _rarityHeader.SetActive(false);

            Sprite levelIcon = null;
            // Falls back to a null icon when no sprite is configured for this upgrade kind,
            // instead of throwing on a missing key.
            if (_lastUpgradeIcons.ContainsKey(levelChoice.LastUpgrade))
            {
                levelIcon = _lastUpgradeIcons[levelChoice.LastUpgrade];
            }
            // Character cards reuse the passive rarity image with the Common rarity sprite.
            InitializeImages(_frameCharacter, _characterIcon, levelIcon, _passiveRarity, GameDataTouchpoint.Instance.GetImageForRarity(ERarity.Common, false), _highlightCharacter, _headerCharacter);
        }
        _linkedChoice = choice;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Switches off the frame, header and highlight for the category of the previously linked
    /// choice and detaches its selection listeners. It picks the category by the same rules
    /// Initialize used, and does nothing before the first choice.
    /// </summary>
    private void TryDisableVisuals()
    {
        if (_linkedChoice == null)
        {
            return;
        }
        else if (_linkedChoice is NewWeaponChoice newWeaponChoice)
        {
            _rarityHeader.SetActive(false);

            if (newWeaponChoice.Weapon.heroWeapon.WeaponTags.HasFlag(EPlayerWeaponTags.Ability))
            {
                DisableImages(_frameAbility, _headerAbility, _highlightAbility);
            }
            else
            {
                DisableImages(_frameWeapon, _headerWeapon, _highlightWeapon);
            }
        }
        else if (_linkedChoice is WeaponUpgradeChoice weaponUpgradeChoice)
        {
           _rarityHeader.SetActive(false);

            if (weaponUpgradeChoice.Weapon.WeaponTags.HasFlag(EPlayerWeaponTags.Ability))
            {
                DisableImages(_frameAbility, _headerAbility, _highlightAbility);
            }
            else
            {
                DisableImages(_frameWeapon, _headerWeapon, _highlightWeapon);
            }
        }
        else if (_linkedChoice is NewPassiveChoice)
        {
           _rarityHeader.SetActive(false);

            DisableImages(_framePassive, _headerPassive, _highlightPassive);
        }
        else if (_linkedChoice is PassiveUpgradeChoice)
        {
           _rarityHeader.SetActive(false);

            DisableImages(_framePassive, _headerPassive, _highlightPassive);
        }
        else if (_linkedChoice is CharacterStatUpgradeLevelChoice)
        {
           _rarityHeader.SetActive(false);

            DisableImages(_frameCharacter, _headerCharacter, _highlightCharacter);
        }
    }

    public void Initialize(PlayerActive active)
    {
        // Shows an owned weapon or ability at its current rarity. Unlike the LevelChoice overload,
        // it neither clears earlier visuals nor changes _linkedChoice.
        InitializeText(active.SkillName, active.Rarity, active.WeaponTags, active.SkillDescription, active.GetStatsDescription(false, active.Rarity));

        _rarityHeader.SetActive(active.Rarity != ERarity.Common);

        if (active.WeaponTags.HasFlag(EPlayerWeaponTags.Ability))
        {
            // The main weapon uses its scaled sprite in place of the regular one.
            InitializeImages(_frameAbility, _abilityIcon, active.IsMainWeapon ? active.ScaledSkillSprite : active.SkillSprite, _abilityRarity, GameDataTouchpoint.Instance.GetImageForRarity(active.Rarity, true), _highlightAbility, _headerAbility);
        }
        else
        {
            InitializeImages(_frameWeapon, _weaponIcon, active.IsMainWeapon ? active.ScaledSkillSprite : active.SkillSprite, _weaponRarity, GameDataTouchpoint.Instance.GetImageForRarity(active.Rarity, true), _highlightWeapon, _headerWeapon);
        }

        gameObject.SetActive(true);
    }

    public void Initialize(PlayerPassive passive)
    {
        // Same as above for an owned passive, always in the passive frame set.
        InitializeText(passive.SkillName, passive.Rarity, passive.WeaponTags, passive.SkillDescription, passive.GetStatsDescription(false, passive.Rarity));

        _rarityHeader.SetActive(passive.Rarity != ERarity.Common);
        
        InitializeImages(_framePassive, _passiveIcon, passive.SkillSprite, _passiveRarity, GameDataTouchpoint.Instance.GetImageForRarity(passive.Rarity, false), _highlightPassive, _headerPassive);

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Writes the text fields, showing or hiding each optional section to match whether its data
    /// exists. The title colour changes only when a rarity label is found; otherwise it keeps its
    /// last colour.
    /// </summary>
    private void InitializeText(LocalizedString title, ERarity rarity, EPlayerWeaponTags tags, LocalizedString description, string stats)
    {
        _localizedTitle.Term = title.mTerm;

        // The rarity label and the title share the rarity colour. A rarity without a RarityStrings
        // entry hides the label and clears its term.
        if (GameDataTouchpoint.Instance.GameData.RarityStrings.ContainsKey(rarity))
        {
            _localizedRarity.gameObject.SetActive(true);
            _localizedTitleTextField.color = ColorHelper.UnityColorFromHtml(ColorHelper.RarityColor(rarity));
            _localizedRarity.Term = GameDataTouchpoint.Instance.GameData.RarityStrings[rarity].mTerm;
            _localizedRarityTextField.color = ColorHelper.UnityColorFromHtml(ColorHelper.RarityColor(rarity));
        }
        else
        {
            _localizedRarity.gameObject.SetActive(false);
            _localizedRarity.Term = string.Empty;
        }

        // The type label and the tags line appear together, and only when some tags are set and a
        // type string exists for them.
        if (tags != EPlayerWeaponTags.None && GameDataTouchpoint.Instance.GetSkillTypeStringForTags(tags) != null)
        {
            _localizedType.gameObject.SetActive(true);
            _localizedType.Term = GameDataTouchpoint.Instance.GetSkillTypeStringForTags(tags).mTerm;
            _tagsTextField.gameObject.SetActive(true);
            _tagsTextField.text = GameDataTouchpoint.Instance.GetTagsString(tags);
        }
        else
        {
            _localizedType.gameObject.SetActive(false);
            _tagsTextField.gameObject.SetActive(false);
            _localizedType.Term = string.Empty;
        }

        // The spacers frame the description, so they share its visibility.
        if (string.IsNullOrEmpty(description) == false)
        {
            _localizedDescription.gameObject.SetActive(true);
            _localizedDescription.Term = description.mTerm;
            _upperSpacer.SetActive(true);
            _lowerSpacer.SetActive(true);
        }
        else
        {
            _localizedDescription.gameObject.SetActive(false);
            _upperSpacer.SetActive(false);
            _lowerSpacer.SetActive(false);
        }

        _localizedStats.text = stats;
    }

    /// <summary>
    /// Undoes InitializeImages for one category. It hides the frame, header and highlight, and
    /// detaches the stored select and deselect delegates so the old highlight no longer reacts to
    /// selection.
    /// </summary>
    private void DisableImages(GameObject frame, GameObject header, GameObject highlight = null)
    {
        if (frame != null)
        {
            frame.SetActive(false);
        }

        if (_uiElement != null)
        {
            if (_selectAction != null)
            {
                _uiElement.OnSelected.RemoveListener(_selectAction);
            }

            if (_deselectOption != null)
            {
                _uiElement.OnDeselected.RemoveListener(_deselectOption);
            }
        }

        if (header != null)
        {
            header.SetActive(false);
        }

        if (highlight != null)
        {
            highlight.SetActive(false);
        }
    }

    /// <summary>
    /// Activates one category's frame and header, sets its icon and rarity sprite, and wires
    /// selection to toggle that category's highlight.
    /// </summary>
    private void InitializeImages(GameObject frame, Image imageIcon, Sprite icon, Image imageRarity, Sprite rarityVisual, GameObject highlightVisual, GameObject header)
    {
        if (frame != null)
        {
            frame.SetActive(true);
        }

        if (imageIcon != null)
        {
            imageIcon.sprite = icon;
        }

        if (imageRarity != null)
        {
            if (rarityVisual != null)
            {
                imageRarity.sprite = rarityVisual;
            }
            else
            {
                // Without a rarity sprite the rarity Image is switched off; nothing in this method
                // switches it back on.
                imageRarity.enabled = false;
            }
        }

        if (_uiElement != null)
        {
            // Each call makes new closures that capture this call's highlight object and overwrite
            // the stored pair. If the previous pair was not detached first, both stay attached and
            // the old highlight keeps toggling too.
            _selectAction = delegate ()
            {
                highlightVisual.SetActive(true);
            };

            _deselectOption = delegate ()
            {
                highlightVisual.SetActive(false);
            };

            _uiElement.OnSelected.AddListener(_selectAction);
            _uiElement.OnDeselected.AddListener(_deselectOption);

            // Applies the highlight at once when this element is already the current selection.
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == _uiElement.gameObject)
            {
                _selectAction?.Invoke();
            }
        }

        if (header != null)
        {
            header.SetActive(true);
        }
    }

    private void OnEnable()
    {
        // Reapplies the highlight when the card is re-enabled while its element is still selected,
        // using the last stored select delegate.
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == _uiElement.gameObject)
        {
            _selectAction?.Invoke();
        }
    }

    /// <summary>
    /// Gates PlayFX; it does not stop effects already playing.
    /// </summary>
    public void SetFXAllowed(bool enabled)
    {
        _canPlayFX = enabled;
    }

    /// <summary>
    /// Runs on each press of the linked button. Picks the select effect from the category of the
    /// last linked choice, using the Ability tag to separate abilities from weapons. Nothing plays
    /// when no choice is linked or no effect is assigned for that category.
    /// </summary>
    private void PlayFX()
    {
        if (!_canPlayFX)
        {
            return;
        }

        if (_linkedChoice is NewWeaponChoice || _linkedChoice is WeaponUpgradeChoice)
        {
            PlayerActive activeWeapon = null;
            if (_linkedChoice is NewWeaponChoice newWeaponChoice)
            {
                activeWeapon = newWeaponChoice.Weapon.heroWeapon;
            }

            if (_linkedChoice is WeaponUpgradeChoice weaponUpgradeChoice)
            {
                activeWeapon = weaponUpgradeChoice.Weapon;
            }

            if (activeWeapon.WeaponTags.HasFlag(EPlayerWeaponTags.Ability))
            {
                if (_abilitySelectFX != null)
                {
                    _abilitySelectFX.Play();
                }
            }
            else if (_weaponSelectFX != null)
            {
                _weaponSelectFX.Play();
            }
        }
        else if (_linkedChoice is NewPassiveChoice || _linkedChoice is PassiveUpgradeChoice)
        {
            if (_passiveSelectFX != null)
            {
                _passiveSelectFX.Play();
            }
        }
        else if (_linkedChoice is CharacterStatUpgradeLevelChoice)
        {
            if (_characterSelectFX != null)
            {
                _characterSelectFX.Play();
            }
        }
    }

    /// <summary>
    /// Hides every header and frame, then the card itself. Highlights, listeners and _linkedChoice
    /// are left as they are, so the next Initialize still clears the previous category through
    /// TryDisableVisuals.
    /// </summary>
    public void Hide()
    {
        if (_headerPassive != null)
        {
            _headerPassive.SetActive(false);
        }

        if (_headerWeapon != null)
        {
            _headerWeapon.SetActive(false);
        }

        if (_headerAbility != null)
        {
            _headerAbility.SetActive(false);
        }

        if (_headerCharacter != null)
        {
            _headerCharacter.SetActive(false);
        }

        if (_framePassive != null)
        {
            _framePassive.SetActive(false);
        }

        if (_frameWeapon != null)
        {
            _frameWeapon.SetActive(false);
        }

        if (_frameAbility != null)
        {
            _frameAbility.SetActive(false);
        }

        if (_frameCharacter != null)
        {
            _frameCharacter.SetActive(false);
        }

        gameObject.SetActive(false);
    }
}
