/*
 * Static entry points that change a running game on demand by reaching into scene singletons. They
 * can finish the game or its quests, move the game clock, clear enemies, level up and move the
 * hero, deal damage or heal, add stat buffs and set save flags. Most methods first check that the
 * singletons they touch exist and otherwise do nothing, so no call order is required. The stat
 * helpers come in pairs that differ only in how they build BaseStatUpgrade: Add variants pass the
 * amount first and 1 second, while Modify variants pass 0 first and the amount second.
 */
using UnityEngine;

public class Cheats : MonoBehaviour
{
    // Used for immortality cheats.
    private const int INVINCIBLE_ARMOR_APPLIED = 100000;
    private const int INVINCIBLE_ARMOR_CHECK = 10000;

    public static void WinGame()
    {
        // Searches the loaded scene for an OpenGameplayWindow; if there is none, the call does
        // nothing.
        var openGameplayWindow = FindAnyObjectByType<OpenGameplayWindow>();
        if (openGameplayWindow != null)
        {
            openGameplayWindow.ForceGameCompletion();
        }
    }

    public static void CompleteQuest(int index)
    {
        // A quest that is already completed is left alone; otherwise its progress is set to
        // NumberToReach and then UnlockQuest is called.
        if (QuestLoader.Instance != null)
        {
            Quest quest = QuestLoader.Instance.GetQuest(index);
            if (quest.IsCompleted())
                return;

            quest.ForceSetAmount(quest.NumberToReach);
            quest.UnlockQuest();
        }
    }

    public static void CompleteAllQuests()
    {
        if (QuestLoader.Instance != null)
        {
            // Runs the same steps as CompleteQuest for each quest in AllQuests, skipping those
            // already completed.
            foreach (Quest quest in QuestLoader.Instance.AllQuests)
            {
                if (!quest.IsCompleted())
                {
                    quest.ForceSetAmount(quest.NumberToReach);
                    quest.UnlockQuest();
                }
            }
        }
    }

    public static void ShakeScreen(float duration)
    {
        if (MainCamera.Instance.TryGetComponent<CameraShake>(out var shaker))
        {
            // Adds to the remaining shake instead of replacing it, so calls stack: 0.5 s left plus
            // ShakeScreen(1) gives 1.5 s.
            shaker.shakeDuration += duration;
        }
    }

    public static void SetTime(float timeInSeconds)
    {
        if (PaceController.Instance)
        {
            // ChangeGameTime takes an offset, so the target time is turned into a difference from
            // the current clock: at 90 s, SetTime(300) passes 210 and SetTime(30) passes -60.
            PaceController.Instance.ChangeGameTime(timeInSeconds - PaceController.Instance.TimeSinceStart);
            // Both spawners have their spawn timing reset right after the clock moves.
            BossSpawner.Instance.ResetSpawnTiming();
            EnemySpawner.Instance.ResetSpawnTiming();
        }
    }

    public static void SetTimeScale(float timeScale)
    {
        // Sets Unity's global time scale: 0 makes Time.deltaTime zero and 1 is normal speed.
        Time.timeScale = timeScale;
    }

    public static void KillAllEnemies()
    {
        if (EnemySpawner.Instance)
        {
            // Spawning is switched off while enemies are destroyed, then restored to its earlier
            // value rather than forced on, so a spawner that was paused stays paused.
            var state = EnemySpawner.Instance.SpawningEnabled;
            EnemySpawner.Instance.SpawningEnabled = false;
            EnemySpawner.Instance.DestoyAllEnemies();
            EnemySpawner.Instance.SpawningEnabled = state;
        }
    }

    public static void MagnetizeEXP()
    {
        if (Hero.Instance && DropSpawner.Instance)
        {
            // Pulls the dropped pickups toward the hero's transform through
            // DropSpawner.AbsorbToTarget.
            DropSpawner.Instance.AbsorbToTarget(Hero.Instance.transform);
        }
    }

    public static void LevelUp()
    {
        if (Hero.Instance && Hero.Instance.HeroXPController)
        {
            // Shorthand for LevelUp(1).
            Hero.Instance.HeroXPController.LevelUp(1);
        }
    }

    public static void LevelUp(int levels)
    {
        if (Hero.Instance && Hero.Instance.HeroXPController)
        {
            Hero.Instance.HeroXPController.LevelUp(levels);
        }
    }

    public static void AddXP(float amount)
    {
        if (Hero.Instance && Hero.Instance.HeroXPController)
        {
            Hero.Instance.HeroXPController.UpdateExperience(amount);
        }
    }

    public static void TeleportPlayerToPosition(Vector2 position)
    {
        if (Hero.Instance && Hero.Instance.HeroMovement)
        {
            Hero.Instance.HeroMovement.TeleportToPosition(position);
        }
    }

    public static void TeleportPlayerToCursor()
    {
        if (Hero.Instance && Hero.Instance.HeroMovement)
        {
            // The pointer position is in screen space, so it is converted to world space through
            // the main camera before the teleport.
            Hero.Instance.HeroMovement.TeleportToPosition(MainCamera.Instance.ScreenToWorldPoint(InputDistributor.Instance.GetPointerPosition(true)));
        }
    }

    public static void SetInvincible(bool invincible)
    {
        if (Hero.Instance != null && Hero.Instance.PlayerStats != null)
        {
            // The current buffed armor decides the branch. With base armor 20, enabling gives
            // 100020, which passes the 10000 check, so a second enable adds nothing and disabling
            // subtracts the same 100000 to get back to 20. A hero whose armor already exceeds
            // 10000 by other means counts as invincible, so enabling adds nothing for them.
            bool hasInvincibleArmor = Hero.Instance.PlayerStats.GetBuffedStat(ECharacterStatType.Armor).GetAmount() > INVINCIBLE_ARMOR_CHECK;

            if (invincible && !hasInvincibleArmor)
            {
                Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.Armor, new BaseStatUpgrade(EValueScalingMethod.Additive, INVINCIBLE_ARMOR_APPLIED));
            }
            else if (hasInvincibleArmor && !invincible)
            {
                Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.Armor, new BaseStatUpgrade(EValueScalingMethod.Additive, -100000));
            }

        }
    }

    public static void DamagePlayer(float amount)
    {
        if (Hero.Instance && Hero.Instance.HeroHealth)
        {
            Hero.Instance.HeroHealth.TakeTrueDamage(amount);
        }
    }

    public static void DamagePlayer(float amount, bool crit)
    {
        if (Hero.Instance && Hero.Instance.HeroHealth)
        {
            Hero.Instance.HeroHealth.TakeTrueDamage(amount, crit);
        }
    }

    public static void HealPlayer(float amount)
    {
        if (Hero.Instance && Hero.Instance.HeroHealth)
        {
            Hero.Instance.HeroHealth.DoHeal(amount);
        }
    }

    public static void SetPlayer(int amount)
    {
        // Looks up the scene's PlayerSpawner and passes amount unchanged to SpawnCharacter,
        // together with a callback that runs GameDataTouchpoint.Instance.PrepareGame.
        PlayerSpawner spawner = FindObjectOfType<PlayerSpawner>();
        if(spawner != null)
        {
            spawner.SpawnCharacter(amount, () => GameDataTouchpoint.Instance.PrepareGame());
        }
    }

    public static void AddPlayerExperienceBonus(int amount)
    {
        if (Hero.Instance && Hero.Instance.PlayerStats)
        {
            // Add variant: the amount is the first BaseStatUpgrade argument and 1 is the second.
            // The other Add methods below follow the same shape for their own stat.
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.ExperienceBonus, new BaseStatUpgrade(amount, 1f));
        }
    }

    public static void AddPlayerCurrencyBonus(int amount)
    {
        if (Hero.Instance && Hero.Instance.PlayerStats)
        {
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.CurrencyBonus, new BaseStatUpgrade(amount, 1f));
        }
    }

    public static void AddPlayerProjectileCount(int amount)
    {
        if (Hero.Instance && Hero.Instance.PlayerStats)
        {
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.ProjectileCount, new BaseStatUpgrade(amount, 1f));
        }
    }

    public static void ModifyPlayerSpeed(float amount)
    {
        if (Hero.Instance && Hero.Instance.PlayerStats)
        {
            // Modify variant: 0 is the first BaseStatUpgrade argument and the amount is the
            // second. This is the counterpart to AddPlayerSpeed below, and the other Modify
            // methods follow the same shape.
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.MovementSpeed, new BaseStatUpgrade(0f, amount));
        }
    }

    public static void AddPlayerSpeed(float amount)
    {
        if (Hero.Instance && Hero.Instance.PlayerStats)
        {
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.MovementSpeed, new BaseStatUpgrade(amount, 1f));
        }
    }

    public static void ModifyPlayerLuck(float amount)
    {
        if (Hero.Instance && Hero.Instance.PlayerStats)
        {
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.Luck, new BaseStatUpgrade(0f, amount));
        }
    }

    public static void AddPlayerLuck(float amount)
    {
        if (Hero.Instance && Hero.Instance.PlayerStats)
        {
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.Luck, new BaseStatUpgrade(amount, 1f));
        }
    }

    public static void ModifyPlayerDamage(float amount)
    {
        if (Hero.Instance && Hero.Instance.PlayerStats)
        {
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.Damage, new BaseStatUpgrade(0f, amount));
        }
    }

    public static void AddPlayerDamage(float amount)
    {
        if (Hero.Instance && Hero.Instance.PlayerStats)
        {
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.Damage, new BaseStatUpgrade(amount, 1f));
        }
    }

    public static void ModifyPlayerCritChance(float amount)
    {
        if (Hero.Instance && Hero.Instance.PlayerStats)
        {
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.CritChance, new BaseStatUpgrade(0f, amount));
        }
    }

    public static void AddPlayerCritChance(float amount)
    {
        if (Hero.Instance && Hero.Instance.PlayerStats)
        {
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.CritChance, new BaseStatUpgrade(amount, 1f));
        }
    }

    public static void ModifyPlayerCritDamage(float amount)
    {
        if (Hero.Instance && Hero.Instance.PlayerStats)
        {
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.CritDamage, new BaseStatUpgrade(0f, amount));
        }
    }

    public static void AddPlayerCritDamage(float amount)
    {
        if (Hero.Instance && Hero.Instance.PlayerStats)
        {
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.CritDamage, new BaseStatUpgrade(amount, 1f));
        }
    }

    public static void ModifyPlayerRerolls(float amount)
    {
        if (Hero.Instance && Hero.Instance.PlayerStats)
        {
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.LevelUpRerolls, new BaseStatUpgrade(0f, amount));
        }
    }

    public static void AddPlayerRerolls(float amount)
    {
        if (Hero.Instance && Hero.Instance.PlayerStats)
        {
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.LevelUpRerolls, new BaseStatUpgrade(amount, 1f));
        }
    }

    public static void ModifyPlayerArea(float amount)
    {
        if (Hero.Instance && Hero.Instance.PlayerStats)
        {
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.Area, new BaseStatUpgrade(0f, amount));
        }
    }

    public static void AddPlayerArea(float amount)
    {
        if (Hero.Instance && Hero.Instance.PlayerStats)
        {
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.Area, new BaseStatUpgrade(amount, 1f));
        }
    }

    public static void DamageTarget(GameObject target, float amount, bool crit)
    {
        // Works on any GameObject carrying a Health component, not just enemies; a null target or
        // one without Health is ignored. The damage goes through DoDotDamage with
        // EStatusType.None.
        if (target != null && target.TryGetComponent<Health>(out var health))
        {
            health.DoDotDamage(amount, crit, EStatusType.None);
        }
    }

    /// <summary>
    /// Disable keyboard prompts.
    /// </summary>
    public static void DisablePrompts()
    {
        // Only sets the flag; nothing in this class sets it back.
        if(InputDistributor.Instance != null)
            InputDistributor.Instance.HideControllerButtons = true;
    }

    /// <summary>
    /// Enable Broker + Merchant UI Buildings
    /// </summary>
    public static void EnableHUBUI()
    {
        // Writes both flags straight to save data, with no run or singleton needed.
        Peldedex.SaveData.SetBool("Broker", true);
        Peldedex.SaveData.SetBool("Merchant", true);
    } 
}
