/*
 * Displays one line of NPC dialogue. Initialize hides the portraits of the other NPC types, sets
 * the localized name, job and text terms and the vinyl sprite, then starts a coroutine that plays
 * the option's FMOD voice line after a real-time delay. Pressing the linked button runs the
 * callback given to Initialize and cuts off any pending or playing voice line, and OnDestroy does
 * the same cleanup.
 */
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using I2.Loc;
using UnityEngine;

public class DialogueWindow : UIWindow
{
	#region Parameters

	[SerializeField] private Peldedex.UI.UIButton _linkedButton;
	[SerializeField] private GameObject _devil;
	[SerializeField] private GameObject _broker;
	[SerializeField] private GameObject _merchantTierOne;
	[SerializeField] private GameObject _merchantTierTwo;
	[SerializeField] private GameObject _merchantTierThree;
	[SerializeField] private Localize _text;
	[SerializeField] private Localize _name;
	[SerializeField] private Localize _job;
	[SerializeField] private float _voicelineDelay = 0.5f;
	[SerializeField] private UnityEngine.UI.Image _vinylImage;

	private System.Action _nextWindowOpenAction;
	private Coroutine _voicelineRoutine;
	private EventInstance _voicelineInstance;

	#endregion

	#region Functions

	protected override void Awake()
	{
		base.Awake();
		if(_linkedButton != null)
		{
			_linkedButton.OnPressed.AddListener(OnPress);
		}
	}

	private void OnDestroy()
	{
		if(_linkedButton != null)
		{
			_linkedButton.OnPressed.RemoveListener(OnPress);
		}

		if (_voicelineRoutine != null)
		{
			StopCoroutine(_voicelineRoutine);
			_voicelineRoutine = null;
		}

		if (_voicelineInstance.isValid())
		{
			// Stops with a fade-out, releases the instance and clears the handle, so isValid
			// reports false and a second cleanup pass skips it.
			_voicelineInstance.stop(STOP_MODE.ALLOWFADEOUT);
			_voicelineInstance.release();
			_voicelineInstance.clearHandle();
		}
	}

	public void Initialize(HubDialogue dialogue, DialogueOption dialogueOption, System.Action callback)
	{
		switch (dialogue.Npc)
		{
			case ENPCS.Devil:
				_broker.SetActive(false);
				_merchantTierOne.SetActive(false);
				_merchantTierTwo.SetActive(false);
				_merchantTierThree.SetActive(false);
				break;
			case ENPCS.Broker:
				_devil.SetActive(false);
				_merchantTierOne.SetActive(false);
				_merchantTierTwo.SetActive(false);
				_merchantTierThree.SetActive(false);
				break;
			// Merchant hides only the devil and broker; the three merchant tier objects are left
			// as they are.
			case ENPCS.Merchant:
				_devil.SetActive(false);
				_broker.SetActive(false);
				break;
			default:
				break;
		}

		_name.SetTerm(dialogue.Name.mTerm);
		_job.SetTerm(dialogue.Job.mTerm);
		_text.SetTerm(dialogueOption.DialogueString.mTerm);
		_voicelineRoutine = StartCoroutine(PlayVoiceline(dialogueOption.DialogueEvent));
		_vinylImage.sprite = dialogue.VinylVisual;

		_nextWindowOpenAction = callback;
	}

    private System.Collections.IEnumerator PlayVoiceline(EventReference eventReference)
    {
        // A real-time wait, so the delay still elapses when the game's time scale is zero.
        yield return new WaitForSecondsRealtime(_voicelineDelay);

        if (!eventReference.IsNull)
        {
			_voicelineInstance = RuntimeManager.CreateInstance(eventReference);
            _voicelineInstance.start();
        }

        // Cleared so later cleanup does not try to stop a coroutine that has already finished.
        _voicelineRoutine = null;
    }

    private void OnPress()
	{
		// The callback runs before the voice line is stopped.
		_nextWindowOpenAction?.Invoke();

		if (_voicelineRoutine != null)
		{
			StopCoroutine(_voicelineRoutine);
			_voicelineRoutine = null;
		}

		if (_voicelineInstance.isValid())
		{
			_voicelineInstance.stop(STOP_MODE.ALLOWFADEOUT);
			_voicelineInstance.release();
			_voicelineInstance.clearHandle();
		}
	}

	#endregion
}
