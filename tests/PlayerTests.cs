using System.Linq;
using Host;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The player: spawn and swap (job 3), input to the hero (job 9), the aim arrow (job 11), health, damage and death
    // (job 12), animation (job 15), character and weapon stats (job 16), the dash's effect (job 75).
    public class PlayerTests : Session
    {
        static Hero Hero => Hero.Instance;

        /// <summary>In the hub, once the screen faded in and the inputs are on.</summary>
        static void Ready()
        {
            InHub();
            Engine.Run(0.5f);
        }

        static BaseStatUpgrade Add(float amount) => new BaseStatUpgrade(EValueScalingMethod.Additive, amount);

        static float Hit(Health health, float damage, float critChance = 0f, float critDamage = 1f) =>
            health.TakeDamage(new DamageData { PhysicalDamage = damage, CritChance = critChance, CritDamage = critDamage });

        // Job 3: the hub spawns the saved character and the camera follows it; the dresser swaps it for another.
        [Fact]
        public void HubSpawnsTheCharacterAndTheDresserSwapsIt()
        {
            InHub();
            Assert.Equal("Falco", Hero.CharacterName.ToString());
            Assert.Same(Hero.transform, MainCamera.Instance.Target);
            Assert.True(StatisticsHelper.TryGetInt("UnlockedPlayerCharacters", out int unlocked) && unlocked == 1);
            Assert.NotNull(Hero.PlayerSkills.MainWeapon);

            var falco = Hero;
            Object.FindAnyObjectByType<PlayerSpawner>().SpawnCharacter(1, GameDataTouchpoint.Instance.PrepareGame);
            Assert.True(RunUntil(() => Hero != falco && Hero != null && Fader.Instance.GetCurrentFadeLevel() == 0f, 5f), "no new character");
            Assert.True(falco == null);                            // the old one is destroyed
            Assert.Equal("Amy", Hero.CharacterName.ToString());
            Assert.Equal(80f, Hero.HeroHealth.CurrentHealth);
            Assert.Same(Hero.transform, MainCamera.Instance.Target);
        }

        // Job 9: the move and dash actions reach the hero through the InputDistributor; letting go of the aim is no dash.
        [Fact]
        public void MoveAndDashInputsMoveTheHero()
        {
            Ready();
            var start = Hero.transform.position;
            InputDevices.SetValue(Host.BootScene.MoveAction, new Vector2(1, 0));
            Engine.Run(1f);
            Assert.InRange(Hero.transform.position.x - start.x, 4.5f, 5.5f);   // 5 units a second
            Assert.Equal(MovementState.Moving, Hero.HeroMovement.MoveState);

            InputDevices.Press("Player/Dash");
            Engine.Step();
            Assert.Equal(MovementState.Dash, Hero.HeroMovement.MoveState);
            Assert.InRange(Hero.HeroMovement.CurrentDashAmount, 1f, 1.1f);

            InputDevices.SetValue(Host.BootScene.MoveAction, Vector2.zero);
            Engine.Run(1f);
            Assert.Equal(MovementState.Idle, Hero.HeroMovement.MoveState);

            bool dashCanceled = false;
            InputDistributor.Instance.OnPlayerDashCanceled += () => dashCanceled = true;
            InputDevices.SetValue("Player/Point", new Vector2(10, 10));
            InputDevices.SetValue("Player/Point", Vector2.zero);   // the aim let go
            Assert.False(dashCanceled, "letting go of the aim canceled a dash");
        }

        // Job 11: with auto-aim off, the aim arrow shows for a gamepad (along the stick's aim) and, by setting, for the
        // mouse too, turned toward the cursor; auto-aim hides it.
        [Fact]
        public void AimArrowFollowsTheAimAndTheDevice()
        {
            InRun();
            Engine.Step();                                         // the inputs come on after the loading
            var arrow = Hero.GetComponentInChildren<WeaponDirectionIndicator>();
            var pointer = arrow.transform.Find("Pointer").gameObject;
            Host.BootScene.AutoAim.CurrentValue = false;
            Assert.False(pointer.activeSelf);                      // the mouse aims with the cursor
            InputDevices.Use(DeviceKind.Gamepad);
            InputDevices.SetValue("Player/Point", new Vector2(0, -1));
            Engine.Run(0.5f);
            Assert.True(pointer.activeSelf);
            Assert.True(Vector3.Distance(Vector3.down, arrow.transform.up) < 0.01f, "not along the stick: " + arrow.transform.up);

            InputDevices.Use(DeviceKind.KeyboardMouse);
            Host.Scenes.ShowAimIndicator.CurrentValue = true;
            InputDevices.SetValue("Player/Point", (Vector2)MainCamera.Instance.Camera.WorldToScreenPoint(Hero.transform.position + new Vector3(3, 0, 0)));
            Engine.Step();
            Assert.True(pointer.activeSelf);
            Assert.True(Vector3.Distance(Vector3.right, arrow.transform.up) < 0.01f, "not toward the cursor: " + arrow.transform.up);
            Host.BootScene.AutoAim.CurrentValue = true;
            Assert.False(pointer.activeSelf);
        }

        // Job 75: a dash plays the hero's pooled burst on its visual; the burst goes back to its pool when its time is up.
        [Fact]
        public void DashPlaysItsPooledBurst()
        {
            Ready();
            InputDevices.SetValue(Host.BootScene.MoveAction, new Vector2(1, 0));
            InputDevices.Press("Player/Dash");
            Engine.Run(0.1f);
            var burst = Object.FindObjectsByType<VFXObject>(FindObjectsSortMode.None).FirstOrDefault(v => v.transform.parent == Hero.transform.Find("Visual"));
            Assert.NotNull(burst);
            Assert.True(burst.GetComponent<ParticleSystem>().isPlaying);

            Engine.Run(1f);
            Assert.False(burst.enabled);
            Assert.False(burst.GetComponent<ParticleSystem>().isPlaying);
            Assert.Null(burst.transform.parent);
        }

        // Job 75: the event effects play on their events: the hero's note flashes as it leaves and sparks where it hits;
        // an enemy puffs as it goes; a construction glows until used and bursts when used; a kamikaze's blast smokes and
        // shows its scorch mark a beat later, and its embers fly as it ends.
        [Fact]
        public void EventEffectsPlayOnTheirEvents()
        {
            InRun();
            Cheats.SetInvincible(true);
            // an effect plays from when its pool hands it out until it goes back
            bool Plays(string name, Vector3? at = null) => Object.FindObjectsByType<VFXObject>(FindObjectsSortMode.None).Any(v =>
                v.enabled && v.name.StartsWith(name) && (at == null || Vector2.Distance(v.transform.position, at.Value) < 1f));

            Assert.True(RunUntil(() => Plays("PulseFlash", Hero.transform.position), 2f), "no flash as a note left");
            Assert.True(RunUntil(() => Plays("PulseSpark"), 10f), "no spark where a note hit");    // auto-aim shoots the nearest enemy
            Assert.True(RunUntil(() => Plays("EnemyPuff"), 2f), "no puff as the killed enemy went");
            ThroughLevelUps();

            var altar = Object.FindObjectsByType<InteractableConstruction>(FindObjectsSortMode.None).First(c => c.transform.parent != null && c.GetComponent<InstantBuffOnInteract>());
            Assert.True(Plays("ConstructionGlow", altar.transform.position), "the unused altar does not glow");
            Hero.transform.position = altar.transform.position;
            Engine.Step();
            InputDevices.Press("Player/Interact");
            Engine.Step();
            Assert.True(Plays("ConstructionBurst", altar.transform.position), "no burst as the altar was used");

            ManuallyInitialized blast = null;                      // as a kamikaze explodes
            PooledObjects.Instance.AcquireObject(Host.World.EnemyBlast, new DamageContext(Hero.gameObject, new Vector2(3, 3), Quaternion.identity, null,
                Hero.PlayerSkills.MainWeapon.GetComponent<InitialStats>()), b => blast = b);
            Assert.True(RunUntil(() => blast != null, 1f));
            var at = blast.transform.position;
            var scorch = blast.transform.Find("Scorch").GetComponent<SpriteRenderer>();
            Assert.False(Plays("BlastSmoke", at) || scorch.enabled);
            Assert.True(RunUntil(() => Plays("BlastSmoke", at), 1f), "no smoke a beat after the blast");
            Assert.True(scorch.enabled && scorch.sprite != null, "no scorch mark");
            Assert.True(RunUntil(() => Plays("BlastEmbers", at), 3f), "no embers as the blast ended");
        }

        // Jobs 49, 58, 62, 74: the hero carries the merchant's character upgrade ("Tough skin" bought: more health), the
        // FMOD listener's slot (the listener follows him), his stat tracker (the run keeps his stats' peaks) and a nearby
        // HUD that faces the tilted camera.
        [Fact]
        public void HeroCarriesShopUpgradeListenerAndStatPeaks()
        {
            InHub();
            Peldedex.SaveData.SetInt("UnlockCharacterStat1", 1);
            InRun();
            Assert.Equal(120f, Hero.HeroHealth.MaxHealth);
            Hero.transform.position = new Vector3(4, 2, 0);
            Engine.Step();
            Assert.Equal(Hero.transform.position, FMODMainListener.Instance.transform.position);
            Hero.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.Luck, Add(50f));
            Assert.Equal(150f, GameDataTouchpoint.Instance.RunStats.GetFloat("PlayerStat" + (int)ECharacterStatType.Luck));
            Assert.NotEqual(Quaternion.identity, MainCamera.Instance.CameraRotationQuaternion);
            Assert.Equal(MainCamera.Instance.CameraRotationQuaternion, Hero.transform.Find("NearbyHUD").rotation);
        }

        // Job 17: the main weapon holds its fire while nothing to hit is within its activation area.
        [Fact]
        public void MainWeaponHoldsFireWhileNothingIsInRange()
        {
            InRun();
            EnemySpawner.Instance.SpawningEnabled = false;
            EnemySpawner.Instance.DestoyAllEnemies();
            ThroughLevelUps();
            int fired = 0, held = 0;
            Hero.PlayerSkills.OnWeaponFired += (main, _) => { if (main) fired++; };
            Hero.PlayerSkills.OnWeaponLocked += (main, _) => { if (main) held++; };
            Engine.Run(1f);
            Assert.True(fired > 0 && held == 0, $"fired {fired}, held {held} among the crates");
            Hero.transform.position = new Vector3(0, 20, 0);       // between the chunks' rows of crates
            Engine.Step();
            fired = 0;
            Engine.Run(1f);
            Assert.True(fired == 0 && held > 0, $"fired {fired}, held {held} with nothing near");
        }

        // Job 57: the nearby HUD follows its setting: the dash bar under the hero, and his health bar once he is hurt.
        [Fact]
        public void NearbyHudFollowsItsSetting()
        {
            Ready();
            var bar = Hero.GetComponentInChildren<EnemyHealthBar>();    // claimed from its pool
            var dash = Hero.transform.Find("NearbyHUD/Dash Bar").gameObject;
            Assert.True(dash.activeSelf);
            Assert.False(bar.IsHealthBarVisible());
            Hit(Hero.HeroHealth, 10f);
            Assert.True(bar.IsHealthBarVisible());
            Assert.Equal(0.9f, bar.GetComponentInChildren<UnityEngine.UI.Slider>().value, 3);

            Host.BootScene.ShowNearbyHUD.CurrentValue = false;
            Assert.False(dash.activeSelf);
            Hit(Hero.HeroHealth, 10f);
            Assert.False(bar.IsHealthBarVisible());
        }

        // Job 15: the sprite animates at the music's tempo, faces the way it walks and takes the attack pose on fire.
        [Fact]
        public void AnimationFollowsTempoAndMovement()
        {
            Ready();
            var animator = Hero.PlayerAnimation.GetComponent<Animator>();
            Assert.Equal(PaceController.Instance.BPM / 80f, animator.GetFloat("AnimationSpeed"), 3);

            InputDevices.SetValue(Host.BootScene.MoveAction, new Vector2(1, 0));
            Engine.Run(0.1f);
            Assert.Equal(1f, animator.GetFloat("MovementX"));
            Assert.True(Hero.PlayerAnimation.IsFlipped);
            InputDevices.SetValue(Host.BootScene.MoveAction, new Vector2(-1, 0));
            Engine.Run(0.1f);
            Assert.False(Hero.PlayerAnimation.IsFlipped);
        }

        // Job 12: a hit on the hero goes through evasion, crits, armour, damage reduction and immunity.
        [Fact]
        public void HeroDamageGoesThroughEvasionCritArmorAndImmunity()
        {
            InHub();
            var health = Hero.HeroHealth;
            var stats = Hero.PlayerStats;
            stats.UpdateStaticStatBuff(ECharacterStatType.Armor, Add(5f));
            stats.UpdateStaticStatBuff(ECharacterStatType.DamageReduction, Add(50f));

            Assert.Equal(7.5f, Hit(health, 20f));                  // (20 - 5) * 50 %
            Assert.Equal(17.5f, Hit(health, 20f, 100f, 2f));       // (20 * 2 - 5) * 50 %
            Assert.Equal(0f, Hit(health, 4f));                     // all soaked by armour
            Assert.Equal(75f, health.CurrentHealth);

            health.IsImmune = true;
            Assert.Equal(0f, Hit(health, 50f));
            health.IsImmune = false;

            int evaded = 0;
            health.OnEvade += () => evaded++;
            stats.UpdateStaticStatBuff(ECharacterStatType.Evasion, Add(100f));
            Assert.Equal(0f, Hit(health, 50f));
            Assert.Equal(1, evaded);
            Assert.Equal(10f, health.TakeTrueDamage(10f));         // true damage ignores them all
            Assert.Equal(65f, health.CurrentHealth);
        }

        // Job 12: healing is capped at the maximum, max health changes move current health, a revive is spent before death.
        [Fact]
        public void HealingMaxHealthRevivesAndDeath()
        {
            InHub();
            var health = Hero.HeroHealth;
            var stats = Hero.PlayerStats;
            float healed = 0;
            health.OnHealed += amount => healed = amount;

            health.TakeTrueDamage(30f);
            health.DoHeal(50f);
            Assert.Equal(100f, health.CurrentHealth);
            Assert.Equal(30f, healed);                             // only what was missing

            stats.UpdateStaticStatBuff(ECharacterStatType.MaxHealth, Add(20f));
            Assert.Equal(120f, health.CurrentHealth);
            stats.UpdateStaticStatBuff(ECharacterStatType.MaxHealth, Add(-70f));
            Assert.Equal(50f, health.CurrentHealth);

            int deaths = 0;
            health.OnDeath += _ => deaths++;
            stats.UpdateStaticStatBuff(ECharacterStatType.Revives, Add(1f));
            health.TakeTrueDamage(60f);
            Assert.Equal(0, deaths);
            Assert.Equal(50f, health.CurrentHealth);

            health.TakeTrueDamage(60f);
            Assert.Equal(1, deaths);
            Assert.False(Hero.PlayerSkills.enabled);               // the hero stops firing
            Assert.Equal(LayerMask.NameToLayer("UI"), Hero.PlayerAnimation.gameObject.layer);   // drawn over the game-over screen
            Assert.Equal(0f, health.TakeTrueDamage(10f));
        }

        // Job 12 (generic health): crits multiply, immunity blocks, the last hit raises the death event once.
        [Fact]
        public void GenericHealthCritsAndDies()
        {
            InHub();
            var prefab = Host.Make.Prefab("Dummy", go =>
            {
                var stats = go.Add<CharacterStats>(("_baseStats", new System.Collections.Generic.Dictionary<ECharacterStatType, BaseStat>
                    { [ECharacterStatType.MaxHealth] = new BaseStat(50f) }));
                go.Add<Health>(("_linkedStats", stats), ("_renderers", new System.Collections.Generic.List<SpriteRenderer>()));
            });
            var health = Object.Instantiate(prefab).GetComponent<Health>();
            Engine.Step();
            int deaths = 0;
            health.OnDeath += _ => deaths++;

            Assert.Equal(20f, Hit(health, 10f, 100f, 2f));
            health.IsImmune = true;
            Assert.Equal(0f, Hit(health, 100f));
            health.IsImmune = false;
            Hit(health, 100f);
            Assert.Equal(1, deaths);
            Assert.Equal(0f, Hit(health, 10f));
            Assert.Equal(1, deaths);
        }

        // Job 16: static buffs stack (additive, multiplicative, added-multiplicative), reach movement and the weapons.
        [Fact]
        public void StatBuffsStackAndReachMovementAndWeapons()
        {
            Ready();
            var stats = Hero.PlayerStats;
            stats.UpdateStaticStatBuff(ECharacterStatType.MovementSpeed, Add(1f));
            stats.UpdateStaticStatBuff(ECharacterStatType.MovementSpeed, new BaseStatUpgrade(EValueScalingMethod.AddedMultiplicative, 0.25f));
            stats.UpdateStaticStatBuff(ECharacterStatType.MovementSpeed, new BaseStatUpgrade(EValueScalingMethod.AddedMultiplicative, 0.25f));
            stats.UpdateStaticStatBuff(ECharacterStatType.MovementSpeed, new BaseStatUpgrade(EValueScalingMethod.Multiplicative, 0.5f));
            Assert.Equal(4.5f, stats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount(), 3);   // (5 + 1) * 0.5 * (1 + 0.5)

            var start = Hero.transform.position;
            InputDevices.SetValue(Host.BootScene.MoveAction, new Vector2(0, 1));
            Engine.Run(1f);
            Assert.InRange(Hero.transform.position.y - start.y, 4f, 5f);

            var weapon = Hero.PlayerSkills.MainWeapon;
            float damage = weapon.GetStat(EWeaponStatType.Damage).GetAmount();
            stats.UpdateStaticStatBuff(ECharacterStatType.Damage, Add(5f));
            Assert.Equal(damage + 5f, weapon.GetStat(EWeaponStatType.Damage).GetAmount());
            stats.UpdateStaticStatBuff(ECharacterStatType.Damage, Add(-5f));
            Assert.Equal(damage, weapon.GetStat(EWeaponStatType.Damage).GetAmount());
        }

        // Job 16: temporary buffs count their sources; the events fire on the first and on the last one.
        [Fact]
        public void TemporaryBuffsCountTheirSources()
        {
            InHub();
            var stats = Hero.PlayerStats;
            int buffed = 0, ended = 0;
            stats.OnStatBuffed += _ => buffed++;
            stats.OnStatBuffEnded += _ => ended++;

            stats.AddTemporaryStatBuff(ECharacterStatType.Luck);
            stats.AddTemporaryStatBuff(ECharacterStatType.Luck);
            stats.RemoveTemporaryStatBuff(ECharacterStatType.Luck);
            Assert.Equal((1, 0), (buffed, ended));
            stats.RemoveTemporaryStatBuff(ECharacterStatType.Luck);
            Assert.Equal((1, 1), (buffed, ended));
        }
    }
}
