// The boss timetable of the game scene (job 30): the BossSpawner with its _bossSpawn list bringing Conquest, War, Death
// and The Meggy in turn, each with its music state, tier (the first at tier one, the later ones at tier two) and arena
// (an addressable), the fight-complete buff and drops, the boss-defeated window (the UI content's "UI/BossDefeated").
// The boss health bar (ClaimableHealthBar) and BossTimer are the UI content's (host/UI/UIHud.cs).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using StandIn;
using UnityEngine;
using UnityEngine.AddressableAssets;
using static Host.BossKit;

namespace Host
{
    public static partial class Scenes
    {
        static partial void AddBossContent(Rig rig) => BossKit.AddBossContent(rig);
    }

    public static partial class BossKit
    {
        /// <summary>Seconds between the run's start (then each previous boss) and the next boss, as the timetable holds them.</summary>
        public static readonly float[] StartTimes = { 60f, 120f, 120f, 120f };

        public static void AddBossContent(Rig rig)
        {
            _levelPools.Clear();
            AddTerms();
            var arena = MakeArena();
            var bosses = new[]
            {
                (MakeConquest(), MusicState.BossConquest, MusicState.Combat2),
                (MakeWar(), MusicState.BossWar, MusicState.Combat3),
                (MakeDeath(), MusicState.BossDeath, MusicState.Combat3),
                (MakeTheMeggy(), MusicState.BossFamine, MusicState.Combat3),
            };
            var timetable = new List<BossSpawn>();
            for (int i = 0; i < bosses.Length; i++)
            {
                timetable.Add(new BossSpawn
                {
                    StartTime = StartTimes[i], Arena = arena, PostDefeatMusic = bosses[i].Item3,
                    BossToSpawn = new List<BossData> { new BossData { Boss = bosses[i].Item1, Difficulty = i == 0 ? 0 : 1, SpawnDistance = 8f, MusicState = bosses[i].Item2 } },
                    ObjectsToRepool = new List<PoolableObjectReference>(),
                });
            }

            var buff = new InteractionBuff();
            buff.Set("_displayHeader", new I2.Loc.LocalizedString("Bosses/FightComplete")).Set("_duration", Beats(0f))
                .Set("_buffChanges", new Dictionary<ECharacterStatType, BaseStatUpgrade>
                {
                    [ECharacterStatType.MaxHealth] = new BaseStatUpgrade(EValueScalingMethod.Additive, 20f),
                    [ECharacterStatType.Damage] = new BaseStatUpgrade(EValueScalingMethod.AddedMultiplicative, 0.1f),
                });

            var root = rig.Root.Child("Bosses");
            root.Add<LevelPoolUpdater>(("_poolObjectReferences", new List<PoolableObjectReference>(_levelPools)));
            root.Add<BossSpawner>(("_bossSpawn", timetable), ("_fightCompleteBuff", buff), ("_wallDisappearTime", 1f),
                ("_postBossFightDelay", Beats(2f)), ("_invincibilityDuration", Beats(2f)),
                ("_cameraPanDuration", Beats(1f)), ("_cameraPanReturnDuration", Beats(1f)),
                ("_bossDefeatedDisplay", new AssetReferenceGameObject(UIWindows.BossDefeated)),
                ("_dropsToSpawnOnDefeat", new List<DropDataInt> { Drop(EDropType.EXP, 25), Drop(EDropType.Health, 1), Drop(EDropType.Treasure, 1) }));
        }

        /// <summary>The English terms of the bosses' names and the fight-complete buff, as the I2 language source holds them.</summary>
        static void AddTerms()
        {
            void T(string term, string text) => Localization.AddTerm("en", term, text);
            T("Bosses/Conquest", "Conquest"); T("Bosses/War", "War"); T("Bosses/Death", "Death"); T("Bosses/TheMeggy", "The Meggy");
            T("Bosses/FightComplete", "Boss defeated");
        }

        static DropDataInt Drop(EDropType type, int amount)
        {
            var d = (DropDataInt)RuntimeHelpers.GetUninitializedObject(typeof(DropDataInt));
            d.DropType = type;
            d.Set("_chance", 1f).Set("_minimumValue", amount).Set("_maximumValue", amount)
                .Set("_minPositionOffset", new Vector2(-1f, -1f)).Set("_maxPositionOffset", new Vector2(1f, 1f));
            return d;
        }

        /// <summary>The arena: four walls around the fight position, turned off when the boss dies.</summary>
        static AssetReferenceGameObject MakeArena() => Make.Addressable("Bosses/Arena", Make.Prefab("Boss Arena", go =>
        {
            var walls = new List<GameObject>();
            for (int i = 0; i < 4; i++)
            {
                var wall = go.Child("Wall " + i, typeof(SpriteRenderer));
                wall.GetComponent<SpriteRenderer>().sprite = Make.Blank;
                var horizontal = i % 2 == 0;
                wall.transform.localPosition = horizontal ? new Vector3(0, i == 0 ? 16f : -16f) : new Vector3(i == 1 ? 16f : -16f, 0);
                wall.Add<BoxCollider2D>(("m_Size", horizontal ? new Vector2(34f, 1f) : new Vector2(1f, 34f)));
                walls.Add(wall);
            }
            go.Add<BossArena>(("_walls", walls), ("_tweens", new List<ITween>()));
        }));
    }
}
