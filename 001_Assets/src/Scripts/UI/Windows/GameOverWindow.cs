/*
 * Plays the end-of-run sequence as soon as the window wakes. A coroutine shakes the camera,
 * flashes post-processing contrast and the global light, then ramps them toward a blood-red tint.
 * It then slows the game to a pause, kills the hero and plays either a win or a death animation,
 * and reveals flames, localized text, an overlay and finally the game-over buttons. Awake records
 * the starting contrast and light values before they change, and OnDestroy puts them back. Timed
 * waits use real time, and the overlay and button fades ignore time scale, because the game is
 * paused during the sequence. OpenComplete separately starts the banner tweens and fades in the
 * banner text when the scale tween ends.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class GameOverWindow : UIWindow
{
	#region Parameters

	[Header("Death Delay")]
	[SerializeField] private float _deathAnimationDuration = 0.46f;
	[SerializeField] private float _windDownTime = 1f;
	[SerializeField] private float _cameraShakeIntensity = 1.4f;
	[SerializeField] private float _rampDownDuration = 0.1f;
	[SerializeField] private float _targetLightIntensity = 6f;
	[SerializeField] private float _targetContrast = 60f;
	[SerializeField] private Color _bloodLightColour = Color.red;
	[SerializeField] private float _bloodLightIntensity = 2f;
	/// <summary>
	/// Defaults used when the profile or global light is missing; Awake overwrites them with the
	/// live values when it can read them.
	/// </summary>
	private float _startLightIntensity = 0.6f;
	private float _startContrast = 8f;
	private Color _startLightColour = Color.white;

	[Header("VFX")]
	[SerializeField] private Coffee.UIExtensions.UIParticle _deathGooFx;
	[SerializeField] private float _deathGooDuration = 1f;
	[SerializeField] private GameObject _animation;
	[SerializeField] private GameObject _sparks;
	[SerializeField] private GameObject _flames;
	[SerializeField] private GameObject _words;
	[SerializeField] private float _skullAnimationWait = 2.2f;
	[SerializeField] private float _textFadeDuration = 0.5f;

	[Header("Banner")]
	[SerializeField] private UIScaleTween _scaleTween;
	[SerializeField] private UIMoveTween _moveTween;
	[SerializeField] private TMP_Text _bannerText;

	[Header("Buttons")]
	[SerializeField] private CanvasGroup _gameoverButtons;
	[SerializeField] private float _buttonFadeDuration = 0.5f;
	[SpaceAttribute] [SerializeField] private List<Peldedex.UI.UIButton> _linkedButtons = new();

	[Header("Overlay")]
	[SerializeField] private CanvasGroup _overlay;
	[SerializeField] private AnimationCurve _cameraZoomCurve;
	[SerializeField] private float _overlayFadeDuration = 0.5f;
	[SerializeField] private float _preOverlayFade = 0.5f;
	[SerializeField] private float _overlayStartAlpha = 0.2f;

	[Header("Death Flash")]
	[SerializeField] private VolumeProfile _postProProfile;

	[Header("Localization")]
	[SerializeField] private Animator _textAnimator;

	[Header("Completion Screen")]
	[SerializeField] private bool _playPlayerWinAnimation;
	[SerializeField] private List<GameObject> _playerWinVFX;

	private const string LANGUAGE_PARAMETER_NAME = "Language";
	private const string PICKUP_LAYER_NAME = "Pickup";
	/// <summary>
	/// Radius, in world units, around the hero within which rhythm powder is collected on a win.
	/// </summary>
	private const float SCREAM_PICKUP_RANGE = 20f;

	private Coroutine _deathGooRoutine;

	#endregion

	#region Functions

	protected override void Awake()
	{
		base.Awake();
		
		if(_deathGooFx != null)
		{
			_deathGooFx.Play();
		}

		// save initial values
		if (_postProProfile.TryGet(out ColorAdjustments adjustments))
		{
			_startContrast = adjustments.contrast.GetValue<float>();
		}
		if (GlobalLight.Instance != null)
		{
			_startLightIntensity = GlobalLight.Instance.Light.intensity;
			_startLightColour = GlobalLight.Instance.Light.color;
		}

		_deathGooRoutine = StartCoroutine(WaitForGooFx());
	}

	private void OnDestroy()
	{
		if (_scaleTween != null)
		{
			_scaleTween.OnTweenComplete -= OnTweenComplete;
		}
		if(_deathGooRoutine != null)
		{
			StopCoroutine(_deathGooRoutine);
		}

		// reset the post processing back when coming back to main game
		if (_postProProfile.TryGet(out ColorAdjustments adjustments))
		{
			adjustments.contrast.SetValue(new FloatParameter(_startContrast));
		}
		if(GlobalLight.Instance != null)
		{
			GlobalLight.Instance.Light.intensity = _startLightIntensity;
			GlobalLight.Instance.Light.color = _startLightColour;
		}
	}

	private IEnumerator WaitForGooFx()
	{
		if(MainCamera.Instance != null && MainCamera.Instance.TryGetComponent(out CameraShake cShake))
		{
			cShake.shakeAmount = _cameraShakeIntensity;
			cShake.shakeDuration = _windDownTime;
		}
		
		// flash to the target contrast and light intensity
		if (_postProProfile.TryGet(out ColorAdjustments adjustments))
		{
			adjustments.contrast.SetValue(new FloatParameter(_targetContrast));
		}
		if(GlobalLight.Instance != null)
		{
			GlobalLight.Instance.Light.intensity = _targetLightIntensity;
		}

		// slowdown and kill player
		PaceController.Instance.DoPauseRamp(_windDownTime);
		Hero.Instance.PlayerAnimation.DoColourRamp(_windDownTime, true);

		// start ramp out for flash
		bool startedOverlayFade = false;
		float flashRampRemainingTime = _rampDownDuration;
		while(flashRampRemainingTime > 0f)
		{
			yield return null;

			if(!startedOverlayFade && _overlay != null)
			{
				startedOverlayFade = true;
			}

			flashRampRemainingTime -= Time.unscaledDeltaTime;
			// time falls from 1 to 0 as the ramp elapses, using unscaled time because the game is
			// slowing down. With _rampDownDuration 0.1 and the default values, after 0.05 s time
			// is 0.5, giving contrast 34 between 8 and 60 and light intensity 4 between 6 and 2,
			// halfway toward the blood colour.
			float time = Mathf.Clamp01(flashRampRemainingTime / _rampDownDuration);

			if(adjustments != null)
			{
				adjustments.contrast.SetValue(new FloatParameter(Mathf.Lerp(_startContrast, _targetContrast, time)));
			}
			if(GlobalLight.Instance != null)
			{
				var light2D = GlobalLight.Instance.Light;
				light2D.intensity = Mathf.Lerp(_bloodLightIntensity, _targetLightIntensity, time);
				light2D.color = Color.Lerp(_bloodLightColour, _startLightColour, time);
			}
		}

		// Continues only once PaceController reports the game paused after the ramp.
		yield return new WaitUntil(() => PaceController.Instance.IsPaused);

		if (MainCamera.Instance != null)
		{
			MainCamera.Instance.DoZoomSequence(_cameraZoomCurve);
		}

		Hero.Instance.HeroMovement.Kill();

		//Whether player won, or lost play a diferent animation.
		if (_playPlayerWinAnimation)
		{
			Hero.Instance.PlayerAnimation.PlayWinAnimation();

			HeroXPController xpController = Hero.Instance.HeroXPController;
			// Collects nearby rhythm powder on a win. Only colliders on the Pickup layer within
			// the radius are checked, and only pickups whose TryPickup succeeds pass their value
			// to ChangeMeta and are cleaned up.
			Collider2D[] collisions = Physics2D.OverlapCircleAll(Hero.Instance.transform.position, SCREAM_PICKUP_RANGE, 1 << LayerMask.NameToLayer(PICKUP_LAYER_NAME));
			if (collisions != null)
			{
				foreach (Collider2D collider in collisions)
				{
					if (collider.TryGetComponent(out IIntPickup pickup) && pickup.GetDropType() == EDropType.RhythmPowder && pickup.TryPickup())
					{
						xpController.ChangeMeta(pickup.GetDropType(), pickup.GetPickupValue());
						pickup.Cleanup();
					}
				}
			}
		}
		else
		{
			Hero.Instance.PlayerAnimation.PlayDeathAnimation();
		}

		yield return new WaitForSecondsRealtime(_deathAnimationDuration);

		//Whether player won, or lost play a diferent animation.
		if (_playPlayerWinAnimation)
		{
			Hero.Instance.PlayerAnimation.StopWinAnimation();
		}
		else
		{
			Hero.Instance.PlayerAnimation.StopDeathAnimation();
		}

		if (_playerWinVFX != null)
		{
			foreach (GameObject vfx in _playerWinVFX)
			{
				vfx.SetActive(true);
			}
		}

		_animation.SetActive(true);
		_flames.SetActive(true);

		// 3. Start second animation
		// 3.A Set the animator to the correct language selected
		int index = LocalizationManager.GetAllLanguagesCode().IndexOf(LocalizationManager.CurrentLanguageCode);
		if(index < 0)
		{
			index = 0;
		}

		// 3.B Now activate the second animation 
		_words.SetActive(true);
		_textAnimator.SetInteger(LANGUAGE_PARAMETER_NAME, index);

		// Measured from when the hero animation started, so the overlay begins _preOverlayFade
		// seconds in; the defaults give 0.5 - 0.46 = 0.04 s here.
		yield return new WaitForSecondsRealtime(_preOverlayFade - _deathAnimationDuration);

		if(_sparks != null)
		{
			_sparks.SetActive(true);
		}

		if(_overlay != null)
		{
			// SetUpdate(true) lets the fade run while the time scale is paused.
			_overlay.DOFade(1f, _overlayFadeDuration).SetUpdate(true);
		}

		// Buttons start fading at the later of the overlay finishing and the skull animation wait;
		// the defaults give max(0.5, 2.2) - 0.5 = 1.7 s, which is 2.2 s after the animation
		// started.
		yield return new WaitForSecondsRealtime(Mathf.Max(_overlayFadeDuration, _skullAnimationWait) - _preOverlayFade);

		if(_gameoverButtons != null)
		{
			_gameoverButtons.DOFade(1f, _buttonFadeDuration).SetUpdate(true);
		}
		
		yield return new WaitForSecondsRealtime(_buttonFadeDuration);

		// Buttons become interactable only after their fade has had time to finish.
		foreach (var linkedButton in _linkedButtons)
		{
			linkedButton.Interactable = true;
		}

		// Cleared so OnDestroy does not try to stop a finished coroutine.
		_deathGooRoutine = null;
	}

	public override void OpenComplete()
	{
		base.OpenComplete();

		if(_scaleTween != null)
		{
			_scaleTween.StartTween();
			// Unsubscribed again in OnDestroy.
			_scaleTween.OnTweenComplete += OnTweenComplete;
		}

		if(_moveTween != null)
		{
			_moveTween.StartTween();
		}
	}

	private void OnTweenComplete()
	{
		_bannerText.DOFade(1f, 0.5f);
	}

	#endregion
}
