/*
 * Shows one player passive in a UI slot: its skill sprite, a rarity frame taken from a sprite
 * table and, for stacking passives, a stack counter. Initialize binds a passive and subscribes to
 * its rarity and stack events. ClearPassive or destruction removes those handlers. A null passive
 * shows the default sprite. The binding, clearing and rarity methods are virtual for subclasses.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PassiveUISlot : SerializedMonoBehaviour
{
	public PlayerPassive LinkedPassive { get; protected set; }

	[SerializeField]
	protected Image _image;

	[Space]
	[SerializeField]
	protected Dictionary<ERarity, Sprite> _raritySprites = new Dictionary<ERarity, Sprite>();

	[SerializeField]
	protected Image _rarityImage;

	[SerializeField]
	protected Sprite _defaultSprite;

	[Space]
	[Header("Stack Display")]
	[SerializeField]
	protected GameObject _stackingParent;

	[SerializeField]
	protected TMP_Text _stackText;

	private void Awake()
	{
		// The stack display starts hidden; Initialize shows it only for stacking passives.
		if (_stackingParent != null)
		{
			_stackingParent.SetActive(value: false);
		}
	}

	public virtual void Initialize(PlayerPassive passive)
	{
		LinkedPassive = passive;
		if (LinkedPassive != null)
		{
			_image.sprite = LinkedPassive.SkillSprite;
			// Passing the current rarity as both old and new applies the matching frame before any
			// change event arrives.
			OnRarityChanged(LinkedPassive.Rarity, LinkedPassive.Rarity);
			LinkedPassive.OnRarityChanged += OnRarityChanged;
			if (LinkedPassive is StackingPlayerPassive stackingPlayerPassive)
			{
				stackingPlayerPassive.OnStackCountChanged += OnStackCountChanged;
				OnStackCountChanged(stackingPlayerPassive.GetStackCount());
				// The counter text is filled before its parent is shown, so it never appears
				// empty.
				if (_stackingParent != null)
				{
					_stackingParent.SetActive(value: true);
				}
			}
			else if (_stackingParent != null)
			{
				_stackingParent.SetActive(value: false);
			}
		}
		else
		{
			_image.sprite = _defaultSprite;
			if (_stackingParent != null)
			{
				_stackingParent.SetActive(value: false);
			}
		}
	}

	/// <summary>
	/// Does nothing when no passive is bound; otherwise only the icon is reset, and the rarity
	/// frame and stack display keep their current state.
	/// </summary>
	public virtual void ClearPassive()
	{
		if (!(LinkedPassive == null))
		{
			LinkedPassive.OnRarityChanged -= OnRarityChanged;
			if (LinkedPassive is StackingPlayerPassive stackingPlayerPassive)
			{
				stackingPlayerPassive.OnStackCountChanged -= OnStackCountChanged;
			}
			_image.sprite = _defaultSprite;
			LinkedPassive = null;
		}
	}

	/// <summary>
	/// This unsubscribes the same way ClearPassive does, so a passive that outlives the slot no
	/// longer calls into it.
	/// </summary>
	protected virtual void OnDestroy()
	{
		if (LinkedPassive != null)
		{
			LinkedPassive.OnRarityChanged -= OnRarityChanged;
			if (LinkedPassive is StackingPlayerPassive stackingPlayerPassive)
			{
				stackingPlayerPassive.OnStackCountChanged -= OnStackCountChanged;
			}
		}
	}

	private void OnStackCountChanged(int stackCount)
	{
		if (_stackText != null)
		{
			// F0 prints the count with no decimals, e.g. 3 becomes "3".
			_stackText.text = stackCount.ToString("F0");
		}
	}

	protected virtual void OnRarityChanged(ERarity oldRarity, ERarity newRarity)
	{
		if (_rarityImage == null)
		{
			return;
		}
		// The new rarity's sprite is used first and the old rarity's sprite as a fallback. The
		// frame is hidden when neither rarity is in the table or the mapped sprite is null.
		if (_raritySprites.ContainsKey(newRarity))
		{
			_rarityImage.sprite = _raritySprites[newRarity];
			_rarityImage.gameObject.SetActive(_rarityImage.sprite != null);
		}
		else if (_raritySprites.ContainsKey(oldRarity))
		{
			_rarityImage.sprite = _raritySprites[oldRarity];
			_rarityImage.gameObject.SetActive(_rarityImage.sprite != null);
		}
		else
		{
			_rarityImage.gameObject.SetActive(value: false);
		}
	}
}
