/*
 * Chooses the dialogue an NPC asset shows. Lines tied to completed quests come first, and each is
 * shown once; otherwise a random line may be rolled. The quest ids already used are stored in
 * SaveData as a dash-separated list.
 */
using Peldedex.UI;
using UnityEngine;
using I2.Loc;
using System;
using UnityEngine.AddressableAssets;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Peldedex;

[Serializable]
public class DictionaryQuestInt
{
	[Quest]
	public int QuestId;
}

[CreateAssetMenu(menuName = "Scriptable Objects/HUB/Dialogue")]
public class HubDialogue : SerializedScriptableObject
{
	[SerializeField] private Sprite _vinylVisual;
	[SerializeField] private LocalizedString _name = null;
	[SerializeField] private LocalizedString _job = null;
	[SerializeField] private Dictionary<DictionaryQuestInt, DialogueOption> _questDialogue = new Dictionary<DictionaryQuestInt, DialogueOption>();

	[Header("Random dialogue")]
	[SerializeField] private List<DialogueOption> _randomDialogueOptions = new List<DialogueOption>();
	[SerializeField, Range(0, 100)] private float _randomDialogueChance = 1;

	[SerializeField] private ENPCS _npc;

	private const string DIALOGUE_SAVE_KEY = "Dialogue"; 
	private const string SEPERATOR = "-";

	public Sprite VinylVisual { get { return _vinylVisual; } }
	public LocalizedString Name { get { return _name; } }
	public LocalizedString Job { get { return _job; } }
	public ENPCS Npc { get { return _npc; } }

	public DialogueOption GetDialogueOption()
	{
		// The asset's name is part of the key, so each dialogue asset tracks its own used quest
		// ids.
		string key = DIALOGUE_SAVE_KEY + name;
		string value = SaveData.GetString(key);

		List<int> ignoreList = new List<int>();
		if(!string.IsNullOrEmpty(value))
		{
			List<string> listValues = new List<string>(value.Split(SEPERATOR, StringSplitOptions.None));
			foreach (var str in listValues)
			{
				ignoreList.Add(int.Parse(str));
			}
		}

		foreach (var option in _questDialogue)
		{
			int questId = option.Key.QuestId;

			if(ignoreList.Contains(questId))
			{
				continue;
			}

			Quest quest = QuestLoader.Instance.GetQuest(questId);
			if(quest != null && quest.IsCompleted())
			{
				// If the saved list is "3-7" and quest 9 is now complete, "3-7-9" is saved before
				// returning, so quest 9's line is skipped on later calls.
				if(string.IsNullOrEmpty(value))
					value = quest.Id.ToString();
				else
					value += SEPERATOR + quest.Id.ToString();

				SaveData.SetString(key, value);
				return option.Value;
			}
		}

		// Integer Random.Range(0, 100) gives 0 to 99, so a chance of 1 passes only on a roll of 0,
		// about one call in a hundred.
		if (UnityEngine.Random.Range(0, 100) < _randomDialogueChance && _randomDialogueOptions.Count > 0)
		{
			int randomIndex = UnityEngine.Random.Range(0, _randomDialogueOptions.Count);
			return _randomDialogueOptions[randomIndex];
		}

		// This is reached when no unused completed quest remains and the roll fails or the random
		// list is empty.
		return default;
	}
}
