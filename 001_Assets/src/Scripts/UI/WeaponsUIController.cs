/*
 * Keeps the weapon bar in step with the hero's PlayerSkills: it rebuilds the main weapon slot, the
 * weapon sub-slots and the passive slots whenever PlayerSkills reports a change, and forwards
 * drag-and-drop requests such as swaps and removals back to PlayerSkills. Setup happens only when
 * a PaceController exists, and it waits for the pre-start-game event if the game is still in
 * pre-game. On every beat the controller advances a selector through four groups of three
 * sub-slots and shows the main slot's selector. Sub-slot 12 is the discard slot, and index 13
 * stands for the main weapon slot in highlight requests.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class WeaponsUIController : MonoBehaviour
{
    [Space]
    [SerializeField] private List<WeaponUISubSlotController> _weaponSlots = new List<WeaponUISubSlotController>();

    [SerializeField] private List<PassiveUISlot> _passiveSlots = new List<PassiveUISlot>();

    [SerializeField] private WeaponUISlotController _mainWeaponSlot;

    public PlayerSkills PlayerSkills { get; protected set; }

    /// <summary>
    /// The beat group currently shown as selected: 0 to 3, or -1 before the first beat. Each
    /// refresh sets it to one less than the player's weapon index, so the next beat lands on that
    /// weapon.
    /// </summary>
    private int selectedSlotIndex = -1;

    /// <summary>
    /// Requires at least 13 sub-slots, because index 12 is reserved for discarding.
    /// </summary>
    public WeaponUISubSlotController GetDiscardSlot()
    {
        return _weaponSlots[12];
    }

    void Start()
    {
        // Hooking up to the pace controller to be able to track beats
        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.AddListener(SelectNextSlot);
            // In pre-game, Initialize is deferred to the OnPreStartGame event instead of running
            // now.
            if(GameDataTouchpoint.Instance.IsPreGame)
            {
                GameDataTouchpoint.Instance.OnPreStartGame += Initialize;
            }
            else
            {
                Initialize();
            }
        }
    }

    private void OnEnable()
    {
        // PlayerSkills is null until Initialize has run, so enabling the object before setup does
        // nothing.
        if (PlayerSkills != null)
        {   
            RefreshMainWeaponUI();

            RefreshWeaponsUI();

            RefreshPassiveUI();
        }
    }

    private void OnDestroy()
    {
        if (PlayerSkills != null)
        {
            PlayerSkills.OnWeaponAdded -= OnWeaponAdded;

            PlayerSkills.OnPassiveAdded -= OnPassiveAdded;

            PlayerSkills.OnPostWeaponsChanged -= OnWeaponsChanged;

            PlayerSkills.OnMainWeaponChanged -= OnMainWeaponChanged;
        }

        if (PaceController.Instance)
        {
            PaceController.Instance.BeatEvent.RemoveListener(SelectNextSlot);
        }
        if (GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnPreStartGame -= Initialize;
        }
    }

    private void Initialize()
    {
        PlayerSkills = Hero.Instance.PlayerSkills;

        PlayerSkills.OnWeaponAdded += OnWeaponAdded;

        PlayerSkills.OnPassiveAdded += OnPassiveAdded;

        PlayerSkills.OnPostWeaponsChanged += OnWeaponsChanged;

        PlayerSkills.OnMainWeaponChanged += OnMainWeaponChanged;

        RefreshMainWeaponUI();

        RefreshWeaponsUI();

        RefreshPassiveUI();
    }

    public void SetHighlight(List<int> indices, bool active)
    {
        if (indices == null)
        {
            return;
        }

        int normalWeaponSlots = _weaponSlots.Count;

        foreach (int i in indices)
        {
            // Sub-slot indices are highlighted directly, 13 means the main weapon slot, and any
            // other index is ignored.
            if (i < normalWeaponSlots && i >= 0)
            {
                _weaponSlots[i].SetHighlight(active);
            }
            else if (i == 13)
            {
                _mainWeaponSlot.SetHighlight(active);
            }
        }
    }

    private void OnMainWeaponChanged()
    {
        RefreshMainWeaponUI();
    }

    private void OnWeaponsChanged()
    {
        RefreshWeaponsUI();
    }

    private void OnWeaponAdded(int index)
    {
        RefreshWeaponsUI();
    }

    private void OnPassiveAdded(int index)
    {
        if (_passiveSlots.Count > 0)
        {
            // Fills the first slot with no linked passive; existing passive slots are not
            // reordered.
            _passiveSlots.Find(slot => slot.LinkedPassive == null).Initialize(PlayerSkills.Passives[index]);
        }
    }

    private void RefreshPassiveUI()
    {
        foreach(PassiveUISlot slot in _passiveSlots)
        {
            slot.ClearPassive();
        }

        // Needs at least as many passive slots as the player has passives.
        for (int i = 0, count = PlayerSkills.Passives.Count; i < count; i++)
        {
            _passiveSlots[i].Initialize(PlayerSkills.Passives[i]);
        }
    }

    public void RefreshWeaponsUI()
    {
        foreach (WeaponUISubSlotController weaponSlot in _weaponSlots)
        {
            // Every sub-slot is cleared first, including those beyond the weapon count, so a
            // removed weapon leaves an empty slot.
            weaponSlot.ManuallyInitialized.SoftDestroy();
        }

        // Weapon i always goes to sub-slot i, so the list needs at least as many sub-slots as
        // there are active weapons.
        for (int i = 0, count = PlayerSkills.ActiveWeapons.Count; i < count; i++)
        {
            WeaponUIContext context = new WeaponUIContext(gameObject, this, PlayerSkills.ActiveWeapons[i], i, PlayerSkills.IsEmpowered(i));

            _weaponSlots[i].ManuallyInitialized.EarlyInitialize(context);
            _weaponSlots[i].ManuallyInitialized.Initialize(context);
            _weaponSlots[i].ManuallyInitialized.LateInitialize(context);
        }

        // For example, weapon index 2 sets this to 1 and the next beat's increment selects group
        // 2; weapon index 0 sets -1, so the next beat selects group 0.
        selectedSlotIndex = PlayerSkills.WeaponIndex - 1;
    }

    public void RefreshMainWeaponUI()
    {
        _mainWeaponSlot.ManuallyInitialized.SoftDestroy();

        // The main slot uses index -1 and is never empowered.
        WeaponUIContext context = new WeaponUIContext(gameObject, this, PlayerSkills.MainWeapon, -1, false);

        _mainWeaponSlot.ManuallyInitialized.EarlyInitialize(context);
        _mainWeaponSlot.ManuallyInitialized.Initialize(context);
        _mainWeaponSlot.ManuallyInitialized.LateInitialize(context);
    }

    public void SetGridMovement(int index, bool enabled)
    {
        // The discard slot is activated whenever its drag state is set, whether dragging is being
        // enabled or disabled.
        if (index == 12)
        {
            _weaponSlots[index].gameObject.SetActive(true);
        }

        if (_weaponSlots[index].DraggableWeapon != null)
        {
            _weaponSlots[index].DraggableWeapon.CanBeDragged = enabled;
        }
    }

    public void SetAllGridMovement(bool enabled)
    {
        foreach (WeaponUISubSlotController slot in _weaponSlots)
        {
            if (slot.DraggableWeapon != null)
            {
                slot.DraggableWeapon.CanBeDragged = enabled;
            }
        }
    }

    void SelectNextSlot()
    {
        selectedSlotIndex++;

        // Wraps after the fourth group, so the groups cycle 0, 1, 2, 3, 0.
        if (selectedSlotIndex >= 4)
        {
            selectedSlotIndex = 0;
        }

        for (int i = 0, count = _weaponSlots.Count; i < count; i++)
        {
            _weaponSlots[i].DisplaySelector(false);
        }

        if (selectedSlotIndex >= 0 && selectedSlotIndex < 4)
        {
            for (int i = 0, count = _weaponSlots.Count; i < count; i++)
            {
                // Integer division groups the sub-slots in threes: slots 0 to 2 form group 0 and
                // slots 9 to 11 form group 3. Slot 12 gives 4, so the discard slot never shows the
                // selector.
                if (i / 3 == selectedSlotIndex)
                {
                    _weaponSlots[i].DisplaySelector(true);
                }
            }
        }

        // The main weapon selector is shown on every beat, whichever group is selected.
        _mainWeaponSlot.DisplaySelector(true);
    }

    /// <summary>
    /// These methods only forward to PlayerSkills; the slots are redrawn only by the event handlers
    /// subscribed in Initialize or by an explicit refresh.
    /// </summary>
    public void SwapWeapon(int weapon1Idx, int weapon2Idx)
    {
        PlayerSkills.SwapWeapons(weapon1Idx, weapon2Idx);
    }

    public void SwapWeapons(int weapon1Idx, int weapon2Idx, int weapon3Idx)
    {
        PlayerSkills.SwapWeapons(weapon1Idx, weapon2Idx, weapon3Idx);
    }

    public void RemoveWeapon(int index)
    {
        PlayerSkills.RemoveWeapon(index);
    }

    public void SwapedUpgrade()
    {
        PlayerSkills.SwapedUpgrade();
    }
}
