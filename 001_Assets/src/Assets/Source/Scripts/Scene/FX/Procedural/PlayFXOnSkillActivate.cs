/*
 * Plays the FX whenever the required PlayerSkill raises OnUse, using the parent, position and
 * rotation the event supplies. The handler is added in Awake and removed in OnDestroy.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerSkill))]
public class PlayFXOnSkillActivate : PlayFXBase
{
    #region Class methods
    private PlayerSkill _linkedSkill;
    #endregion

    #region Unity methods
    private void Awake()
    {
        _linkedSkill = GetComponent<PlayerSkill>();
        _linkedSkill.OnUse += PlayFX;
    }
    private void OnDestroy()
    {
        _linkedSkill.OnUse -= PlayFX;
    }
    #endregion

    private void PlayFX(Transform parent, Vector2 position, Quaternion rotation)
    {
        PlayFX(position, _spawnScale, rotation, parent);
    }
}
