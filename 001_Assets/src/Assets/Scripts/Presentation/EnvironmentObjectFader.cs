/*
 * Fades a list of sprites toward transparency while a solid collider on the Hero or HeroDash layer
 * is inside this object's 2D trigger, and fades them back when it leaves. Awake records each
 * enabled sprite's starting alpha. Each trigger callback stops the running fade and starts the
 * opposite one. Both fades share one opacity factor, so a reversed fade carries on from wherever
 * the previous one stopped.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Peldedex.Logs;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class EnvironmentObjectFader : MonoBehaviour
{
    /// <summary>
    /// Opacity units per second; at 3 a full fade takes about a third of a second.
    /// </summary>
    [SerializeField]
    private float _fadeSpeed = 3;
    [SerializeField]
    private List<SpriteRenderer> _spriteRenderers;
    
    /// <summary>
    /// Starting alpha per sprite, multiplied by the shared factor: a sprite authored at 0.8 shows
    /// 0.4 at factor 0.5 and never rises above 0.8.
    /// </summary>
    private Dictionary<SpriteRenderer, float> _spriteOpacities = new();
    private float _currentOpacity = 1;
    private Coroutine _fadeRoutine;
    private LayerMask _mask;

    private const float MIN_OPACITY = 0.20f;
    private const float MAX_OPACITY = 1f;
    private const string LAYER_TO_FADE = "Hero";
    private const string LAYER2_TO_FADE = "HeroDash";

    private void Awake()
    {
        // Only a null list disables the component; an empty list keeps it enabled, and its fades
        // update no sprites.
        if (_spriteRenderers == null)
        {
            Log.PostLog("No sprites set to fade on " + gameObject.name + ", removing self");
            enabled = false;
            return;
        }

        foreach (SpriteRenderer sprite in _spriteRenderers)
        {
            // Sprites disabled at Awake are left out and are never faded.
            if (sprite.enabled)
                _spriteOpacities.Add(sprite, sprite.color.a); // we store the default starting alpha of the sprite
        }

        _mask = LayerMask.GetMask(LAYER_TO_FADE, LAYER2_TO_FADE);
    }

    private void OnDestroy()
    {
        if (_fadeRoutine != null)
        {
            StopCoroutine(_fadeRoutine);
            _fadeRoutine = null;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Other trigger colliders are ignored, so only solid hero colliders start a fade.
        if (collision.isTrigger || !IsContainedInMask((collision.transform.gameObject.layer), _mask))
            return;
        
        if (_fadeRoutine != null)
        {
            StopCoroutine(_fadeRoutine);
            _fadeRoutine = null;
        }

        _fadeRoutine = StartCoroutine(FadeOut());
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.isTrigger || !IsContainedInMask((collision.transform.gameObject.layer), _mask))
            return;
        
        if (_fadeRoutine != null)
        {
            StopCoroutine(_fadeRoutine);
            _fadeRoutine = null;
        }

        _fadeRoutine = StartCoroutine(FadeIn());
    }
    
    private bool IsContainedInMask(int layer, LayerMask mask)
    {
        // Turns the layer index into its bit, so layer 8 becomes 256, then tests that bit against
        // the combined mask.
        LayerMask binaryMask = 1 << layer;
        if((mask.value & binaryMask) != 0)
        {
            return true;
        }
        return false;
    }

    IEnumerator FadeOut()
    {
        // Stops on the first step below 0.2, not at 0.2 itself: with speed 3 and 0.02 s frames
        // each step removes 0.06, so the fade ends near 0.16.
        while (_currentOpacity >= MIN_OPACITY)
        {
            _currentOpacity -= Time.deltaTime * _fadeSpeed;
            _currentOpacity = Mathf.Clamp01(_currentOpacity);

            foreach (var kvp in _spriteOpacities)
            {
                Color col = kvp.Key.color;
                col.a = _currentOpacity * kvp.Value;
                kvp.Key.color = col;
            }

            yield return null;
        }

        _fadeRoutine = null;
    }

    IEnumerator FadeIn()
    {
        // Clamp01 caps the last step at exactly 1, so each sprite returns to its recorded starting
        // alpha.
        while (_currentOpacity < MAX_OPACITY)
        {
            _currentOpacity += Time.deltaTime * _fadeSpeed;
            _currentOpacity = Mathf.Clamp01(_currentOpacity);

            foreach (var kvp in _spriteOpacities)
            {
                Color col = kvp.Key.color;
                col.a = _currentOpacity * kvp.Value;
                kvp.Key.color = col;
            }

            yield return null;
        }

        _fadeRoutine = null;
    }
}
