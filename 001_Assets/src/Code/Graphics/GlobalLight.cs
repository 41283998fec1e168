/*
 * Keeps the first GlobalLight as a static instance and exposes the Light2D it requires; a later
 * copy is destroyed on waking, and the instance is cleared when the kept one is destroyed.
 */
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// The scene's global 2D light
/// </summary>
[RequireComponent(typeof(Light2D))]
public class GlobalLight : MonoBehaviour
{
    public static GlobalLight Instance { get; private set; }

    public Light2D Light { get; private set; }

    private void Awake()
    {
        if (Instance != null)
        {
            this.PostWarning("Multiple GlobalLights are active destroying the latter.");
            Destroy(gameObject);
            return;
        }

        Instance = this;
        Light = GetComponent<Light2D>();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
