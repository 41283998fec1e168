/*
 * Shows a sin's portrait, vinyl art, name, job and one randomly chosen dialogue line, then plays
 * that line's voice event after a short real-time delay. Initialize fills the view and stores the
 * callback for the linked button. Pressing the button runs that callback and cuts off the voice
 * line. OnPress and OnDestroy share the coroutine handle and event instance and stop them in the
 * same way.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Peldedex.UI;
using System.Collections;

public class SinWindow : UIWindow
{
    [SerializeField] private UIButton _linkedButton;
    [SerializeField] private Image _sinImage;
    [SerializeField] private Image _vinylImage;
    /// <summary>
    /// Measured with WaitForSecondsRealtime, so the delay still elapses while Time.timeScale is
    /// zero.
    /// </summary>
    [SerializeField] private float _voicelineDelay = 0.5f;

    [SerializeField] private Localize _sinText;
    [SerializeField] private Localize _sinName;
    [SerializeField] private Localize _sinJob;

    private UnityAction _nextWindowOpenAction;

    /// <summary>
    /// Non-null only while PlayVoiceline is waiting out the delay, because the routine clears it
    /// when it finishes.
    /// </summary>
    private Coroutine _voicelineRoutine;
    private FMOD.Studio.EventInstance _voicelineInstance;

    protected override void Awake()
    {
        base.Awake();
        if (_linkedButton != null)
        {
            _linkedButton.OnPressed.AddListener(OnPress);
        }
    }

    private void OnDestroy()
    {
        if (_linkedButton != null)
        {
            _linkedButton.OnPressed.RemoveListener(OnPress);
        }
        // Stop the voiceline if running
        if (_voicelineRoutine != null)
        {
            StopCoroutine(_voicelineRoutine);
            _voicelineRoutine = null;
        }
        // Stopping with fade-out and then releasing lets the event end smoothly, and clearHandle
        // makes isValid false so a later stop pass skips it.
        if (_voicelineInstance.isValid())
        {
            _voicelineInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _voicelineInstance.release();
            _voicelineInstance.clearHandle();
        }
    }

    /// <summary>
    /// With ESin.Invalid the visuals, text and voice are left untouched and only the callback is
    /// stored.
    /// </summary>
    public void Initialize(ESin sin, UnityAction NextWindowOpenAction, bool firstDialogue)
    {
        if (sin != ESin.Invalid)
        {
            SinSCO sinSCO = GameDataTouchpoint.Instance.GetSCOForSin(sin);
            _sinImage.sprite = sinSCO.SinVisual;
            _vinylImage.sprite = sinSCO.SinVinyl;

            LocalizedString localizedString;
            FMODUnity.EventReference dialogueEventReference;
            if (firstDialogue)
            {
                // The integer upper bound is exclusive, so with three options the index is 0, 1 or
                // 2. Each option list needs at least one entry.
                int index = Random.Range(0, sinSCO.FirstTimeDialogueOptions.Count);
                localizedString = sinSCO.FirstTimeDialogueOptions[index].DialogueString;
                dialogueEventReference = sinSCO.FirstTimeDialogueOptions[index].DialogueEvent;
            }
            else
            {
                int index = Random.Range(0, sinSCO.GeneralDialogueOptions.Count);
                localizedString = sinSCO.GeneralDialogueOptions[index].DialogueString;
                dialogueEventReference = sinSCO.GeneralDialogueOptions[index].DialogueEvent;
            }
            _sinName.SetTerm(sinSCO.SinName.mTerm);
            _sinJob.SetTerm(sinSCO.SinJob.mTerm);
            _sinText.SetTerm(localizedString.mTerm);
            // Start voiceline coroutine
            _voicelineRoutine = StartCoroutine(PlayVoiceline(dialogueEventReference));
        }

        _nextWindowOpenAction = NextWindowOpenAction;
    }

    private IEnumerator PlayVoiceline(FMODUnity.EventReference eventReference)
    {
        yield return new WaitForSecondsRealtime(_voicelineDelay);
        // A null reference still waits out the delay but plays nothing.
        if (!eventReference.IsNull)
        {
            _voicelineInstance = FMODUnity.RuntimeManager.CreateInstance(eventReference);
            _voicelineInstance.start();
        }
        _voicelineRoutine = null;
    }

    private void OnPress()
    {
        // The callback runs first, so the next window opens before the voice line is stopped.
        _nextWindowOpenAction?.Invoke();

        // Stop the voiceline if running
        if (_voicelineRoutine != null)
        {
            StopCoroutine(_voicelineRoutine);
            _voicelineRoutine = null;
        }
        if (_voicelineInstance.isValid())
        {
            _voicelineInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _voicelineInstance.release();
            _voicelineInstance.clearHandle();
        }
    }

    public void ToggleButton(bool interactable)
    {
        // Only interactability changes, and the OnPressed listener stays attached.
        _linkedButton.Button.interactable = interactable;
    }
}
