// The hub scene's own objects: the NPCs (Devil, Merchant, Broker) with their prompts and dialogue, the difficulty altar
// and its record trophies, the character dresser, the start portal to the run, a pair of teleporters to the back room,
// the hub's HUD (resources, version, quit, settings, credits, feedback) and the unlock announcements.
using System.Collections.Generic;
using Peldedex.UI;
using StandIn;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>Where the hub's objects stand (the hero spawns at the origin).</summary>
        public static class HubPlaces
        {
            /// <summary>
            /// World positions of the hub's objects, in units from the origin where the hero
            /// spawns. All but TeleporterB lie inside the hall bounds built in AddHubContent (44 by
            /// 36 centred on (0, 2), so x from -22 to 22 and y from -16 to 20). TeleporterB at (60,
            /// 0) is also the centre of the back room's bounds, so moving it moves that room as
            /// well.
            /// </summary>
            public static readonly Vector2 Devil = new Vector2(0, 9), Merchant = new Vector2(9, 3), Broker = new Vector2(-9, 3),
                Altar = new Vector2(9, 13), Dresser = new Vector2(-9, 13), Portal = new Vector2(0, -10),
                TeleporterA = new Vector2(16, -8), TeleporterB = new Vector2(60, 0);
        }

        /// <summary>
        /// Builds the hub in a fixed order. The window prefabs come first, because NPCs and HUD
        /// buttons hold their addressable references. Next comes the UI controller that the
        /// dialogue NPCs go through, then the NPCs, the portal and the teleporters under one "Hub"
        /// root. The HUD comes last, since it needs both the controller and the windows.
        /// </summary>
        static partial void AddHubContent(Rig rig)
        {
            var windows = HubWindows.Make(rig);
            var root = new GameObject("Hub");

            // The controller sits on the rig's canvas, not under the Hub root, and is given the
            // dialogue window. Npc passes it to each NPC that has dialogue, so the Devil, the
            // Merchant and the Broker all share this one instance.
            var hubUI = rig.Canvas.Child("Hub UI Controller", typeof(RectTransform)).Add<HubUIController>(("_dialogueWindow", windows.Dialogue));

            // The Devil gets the plain range, so unlike the others it has no lock text or lock
            // key. Its interaction goes through the controller, with its dialogue and the quest
            // window.
            Npc(root, "Devil", HubPlaces.Devil, go => go.Add<InteractableRange>(), hubUI, HubData.DevilDialogue, windows.Quests);
            // The lock key "Merchant" is the same string as the unlock save key of the Merchant
            // announcement in AddHubHud, and "Broker" below likewise. Changing one without the
            // other lets them disagree.
            var merchant = Npc(root, "Merchant", HubPlaces.Merchant, go => go.Add<UnlockableInteractableRange>(
                ("_lockedText", HubKit.Term("Hub/Locked/Merchant", "The merchant is away")), ("_lockKey", "Merchant")), hubUI, HubData.MerchantDialogue, windows.Merchant);
            // Three tier children, numbered 1 to 3 in _merchantTier, each with its own blank
            // sprite. The dialogue window likewise has one Merchant portrait per tier.
            for (int tier = 1; tier <= 3; tier++)
                merchant.Child("Tier " + tier).Add<MerchantTier>(("_merchantTier", tier)).gameObject.Add<SpriteRenderer>(("m_Sprite", Make.Blank));
            Npc(root, "Broker", HubPlaces.Broker, go => go.Add<UnlockableInteractableRange>(
                ("_lockedText", HubKit.Term("Hub/Locked/Broker", "The broker is away")), ("_lockKey", "Broker")), hubUI, HubData.BrokerDialogue, windows.Broker);
            // The altar and the dresser pass null for both the controller and the dialogue, which
            // makes Npc wire a plain OpenWindowInteract instead of going through the hub
            // controller.
            var altar = Npc(root, "Altar", HubPlaces.Altar, go => go.Add<DifficultyInteractableRange>(
                ("_lockedText", HubKit.Term("Hub/Locked/Altar", "Win a run to raise the difficulty"))), null, null, windows.Difficulty);
            var trophies = new List<GameObject>();
            // Twenty trophies, named "Record 1" to "Record 20" and kept in creation order. The
            // list is handed to DifficultyRecords only after the loop has filled it.
            for (int i = 1; i <= 20; i++)
            {
                var trophy = altar.Child("Record " + i);
                trophy.Add<SpriteRenderer>(("m_Sprite", Make.Blank));
                trophies.Add(trophy);
            }
            altar.Add<DifficultyRecords>(("_records", trophies));
            // Like the altar, the dresser's range subtype gets only a lock text and no lock key,
            // and it opens the character select window directly.
            Npc(root, "Dresser", HubPlaces.Dresser, go => go.Add<DresserInteractableRange>(
                ("_lockedText", HubKit.Term("Hub/Locked/Dresser", "Unlock a second character first"))), null, null, windows.CharacterSelect);

            // The start portal: walking in fades out and loads the run.
            var portal = root.Child("Start Portal");
            // The trigger has radius 1, inside the fade end distance of 1.5, which in turn lies
            // inside the fade start distance of 6. The LevelLoader next to StartRunArea names the
            // game scene as the one to load.
            portal.transform.position = HubPlaces.Portal;
            portal.Add<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", 1f));
            portal.Add<LevelLoader>(("_targetScene", ESceneType.Gamescene));
            portal.Add<StartRunArea>(("_fadeOutDuration", 0.2f), ("_fadeStartDistance", 6f), ("_fadeEndDistance", 1.5f));

            // The teleporters between the hall and the back room, each room with its camera bounds.
            var hallBounds = root.Child("Hall Bounds").Add<BoxCollider2D>(("m_IsTrigger", true), ("m_Size", new Vector2(44, 36)));
            // The hall's camera bounds, 44 by 36 centred on (0, 2), cover every hub place except
            // TeleporterB.
            hallBounds.transform.position = new Vector2(0, 2);
            var roomBounds = root.Child("Back Room Bounds").Add<BoxCollider2D>(("m_IsTrigger", true), ("m_Size", new Vector2(24, 24)));
            // The back room's bounds are 24 by 24 centred on TeleporterB, so x runs from 48 to 72
            // and y from -12 to 12.
            roomBounds.transform.position = HubPlaces.TeleporterB;
            // The exit offsets work out as follows. (-7, 0) from A at (16, -8) is (9, -8), inside
            // the hall bounds. (0, -7) from B at (60, 0) is (60, -7), inside the back room's. Each
            // teleporter is given its own room's bounds.
            var a = Teleporter(root, "Teleporter Hall", HubPlaces.TeleporterA, new Vector3(-7, 0), hallBounds);
            var b = Teleporter(root, "Teleporter Back Room", HubPlaces.TeleporterB, new Vector3(0, -7), roomBounds);
            // The destinations are set only after both teleporters exist, since each refers to the
            // other, which makes the pair a two-way link.
            a.Set("_destination", b);
            b.Set("_destination", a);

            AddHubHud(rig, hubUI, windows);
        }

        /// <summary>
        /// Builds one interactable object at the given position: a visual, a world-space prompt
        /// with the name and the interact glyph, an interact event and two trigger rings. The
        /// factory picks the InteractableRange subtype and sets its own fields, while Npc fills in
        /// the fields all subtypes share. A null dialogue switches the event from the hub
        /// controller to opening the window directly. Returns the object so callers can add
        /// children to it.
        /// </summary>
        static GameObject Npc(GameObject root, string name, Vector2 position, System.Func<GameObject, InteractableRange> range,
            HubUIController hubUI, HubDialogue dialogue, AssetReferenceGameObject window)
        {
            var npc = root.Child(name);
            npc.transform.position = position;
            npc.Child("Visual").Add<SpriteRenderer>(("m_Sprite", Make.Blank)).gameObject.Add<HubAnimation>();

            // The prompt over the NPC: its name (or why it is locked) and the interact glyph.
            var prompt = npc.Child("Prompt", typeof(RectTransform));
            // The prompt floats 1.5 units above the NPC on its own world-space canvas, so it moves
            // with the NPC rather than with the screen.
            prompt.transform.localPosition = new Vector3(0, 1.5f);
            prompt.Add<Canvas>(("renderMode", RenderMode.WorldSpace));
            var text = prompt.Label("Text", name);
            var fadeText = text.gameObject.Add<FadeInAndOutUIText>(("_text", (TMPro.TMP_Text)text), ("_fadeInDuration", 0.1f), ("_fadeOutDuration", 0.1f));
            var icon = prompt.Picture("Interact Icon");
            var fadeIcon = icon.gameObject.Add<FadeInAndOutImage>(("_image", icon), ("_fadeInDuration", 0.1f), ("_fadeOutDuration", 0.1f));
            // The glyph takes the keyboard binding from the Interact action's first binding and
            // the gamepad binding from its second. The action therefore needs at least two
            // bindings, in that order, or the index throws.
            var interact = BootScene.Input.FindAction("Player/Interact");
            icon.gameObject.Add<InputIconImage>(("_inputActionRef", InputActionReference.Create(interact)),
                ("_selectedBindingKeyboard", interact.bindings[0].id.ToString()), ("_selectedBindingGamepad", interact.bindings[1].id.ToString()));

            // Each NPC gets a fresh event whose persistent listener calls Interact on the opener
            // added just below. The event is stored in the range's _interact field.
            var onInteract = new UnityEvent();
            if (dialogue != null)
                onInteract.AddPersistentListener(npc.Add<OpenWindowHubControllerInteract>(("_hubController", hubUI), ("_dialogueNPC", dialogue), ("_toOpenWindow", window)), "Interact");
            else
                onInteract.AddPersistentListener(npc.Add<OpenWindowInteract>(("_toOpenWindow", window)), "Interact");

            // The range is created only now, after the prompt parts exist, so the chained Set
            // calls can hand them over.
            var component = range(npc);
            component.Set("_textOnOwnedCanvas", fadeText).Set("_inputIcon", fadeIcon).Set("_interact", onInteract)
                .Set("_interactionCollider", npc.Range("Interaction Range", 1f)).Set("_descriptionCollider", npc.Range("Description Range", 2.5f));
            return npc;
        }

        /// <summary>
        /// Builds a teleporter pad with a trigger of radius 1 and a fade that starts at 5 units and
        /// ends at 1.5. It also has three timed steps of 0.2 each: fade out, delay and fade in. The
        /// caller sets its destination once its partner exists.
        /// </summary>
        static Teleporter Teleporter(GameObject root, string name, Vector2 position, Vector3 exitOffset, Collider2D bounds)
        {
            var go = root.Child(name);
            go.transform.position = position;
            go.Add<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", 1f));
            return go.Add<Teleporter>(("_exitOffset", exitOffset), ("_roomBounds", bounds), ("_fadeStartDistance", 5f), ("_fadeEndDistance", 1.5f),
                ("_fadeOutDuration", 0.2f), ("_delayBetweenFades", 0.2f), ("_fadeInDuration", 0.2f));
        }

        /// <summary>
        /// Builds the hub's own HUD panel on the rig's canvas: the resource counters, the version
        /// label, the menu buttons and the one-time unlock announcements that HubUnlockDisplay
        /// drives through the hub controller.
        /// </summary>
        static void AddHubHud(Rig rig, HubUIController hubUI, HubWindows windows)
        {
            // The game's HUD (rig.Hud) is off in the hub; the hub has its own.
            var hud = rig.Canvas.Panel("Hub HUD");

            // The meta resources and the currency, counting up and down as they change.
            var resources = hud.Panel("Resources");
            // The currency and the four meta resources. The currency's label is named "Currency",
            // the others take their enum value's name, and each starts at "0".
            foreach (var type in new[] { EDropType.CurrencySmall, EDropType.BassExtract, EDropType.RhythmPowder, EDropType.ScreamEssence, EDropType.ShreddingOil })
            {
                var label = resources.Label(type == EDropType.CurrencySmall ? "Currency" : type.ToString(), "0");
                // The shake runs on unscaled time, so it keeps moving while Time.timeScale is 0.
                // Updates come 0.01 to 0.02 apart, and the shake reaches full strength at 10
                // changes.
                var shake = label.gameObject.Add<UIResourceShakeTween>(("_amountText", (TMPro.TMP_Text)label), ("_shakeTarget", label.rectTransform),
                    ("_unscaledTime", true), ("_changesForMaxIntensity", 10), ("_maxTimeBetweenUpdates", 0.02f), ("_minTimeBetweenUpdates", 0.01f));
                // CurrentResource writes into the same label that the shake tween uses, and is
                // tied to one drop type.
                label.gameObject.Add<CurrentResource>(("_shakeTween", shake), ("_recourseAmountText", (TMPro.TMP_Text)label), ("_linkedDropType", type));
            }

            var version = hud.Label("Version");
            version.gameObject.Add<VersionNumber>();
            // The version text and the resources panel are each scaled on handheld devices by
            // their own component.
            var scale = version.gameObject.Add<ScaleTextOnHandheld>(("_targetTextFields", new List<TMPro.TMP_Text> { version }));
            resources.Add<ScaleRectTransformOnHandheld>(("_targetImage", (RectTransform)resources.transform));

            var menu = hud.Panel("Menu");
            OpenOnPress(menu.Button("Settings", "Settings"), windows.Settings);
            OpenOnPress(menu.Button("Credits", "Credits"), windows.Credits);
            var tutorial = menu.Button("Tutorial", "Tutorial");     // the way into the tutorial scene, as the portal leads to the run
            // The LevelLoader sits on the button's own object and is reached only through this
            // persistent OnPressed listener to GoToLevel.
            tutorial.OnPressed.AddPersistentListener(tutorial.gameObject.Add<LevelLoader>(("_targetScene", ESceneType.Tutorial)), "GoToLevel");
            // Feedback and Quit both use the generic Button overload. Feedback is a plain UIButton
            // with an OpenFeedbackButton added, and Quit uses QuitButton as the UIButton subtype
            // itself, so neither gets a listener here.
            menu.Button<UIButton>("Feedback", "Feedback").gameObject.Add<OpenFeedbackButton>();
            menu.Button<QuitButton>("Quit", "Quit");

            // One-time announcements of what opened in the hub, each sliding down into view and back (moves are from where it rests).
            var display = hud.Panel("Unlock Display");
            // The message starts with no term. HubUnlockDisplay receives this Localize as its text
            // localizer.
            var message = display.Localized("Message");
            // Two moves of 0.5 each: first 50 units down from where the panel rests, then back to
            // it (a difference of zero). The tween plays whenever the panel is enabled and ignores
            // the time scale.
            var tween = display.Add<UIMoveTween>(("_moveTarget", (RectTransform)display.transform), ("_playOnEnable", true), ("_unscaledTime", true),
                ("_moves", HubSerialized.List(HubSerialized.Type("MoveData"),
                    HubSerialized.New(HubSerialized.Type("MoveData"), ("MoveDifferenceAmount", new Vector3(0, -50)), ("MoveDuration", 0.5f)),
                    HubSerialized.New(HubSerialized.Type("MoveData"), ("MoveDifferenceAmount", Vector3.zero), ("MoveDuration", 0.5f)))));
            // The entry type is nested inside HubUnlockDisplay and is not public, and MoveData is
            // looked up by name in the game's assembly. Both are therefore built by reflection,
            // using field names as the inspector writes them.
            var info = HubSerialized.Type(typeof(HubUnlockDisplay), "HubUnlockDisplayInformation");
            // Builds one announcement entry from the unlock save key, the save key that records it
            // was shown, an int value and the message term.
            object Info(string unlockKey, string shownKey, int value, string term, string text) => HubSerialized.New(info,
                ("UnlockSaveKey", unlockKey), ("UnlockDisplayedSaveKey", shownKey), ("UnlockedInt", value), ("UnlockedString", HubKit.Term(term, text)));
            hud.Add<HubUnlockDisplay>(("_uiController", hubUI), ("_unlockDisplay", display), ("_textLocalizer", message), ("_tweener", tween),
                ("_delayBeforeNextDisplay", 0.2f),
                ("_unlockDisplayInfo", HubSerialized.List(info,
                    Info("Merchant", "MerchantUnlockShown", 0, "Hub/Unlock/Merchant", "The Merchant has opened shop!"),
                    Info("Broker", "BrokerUnlockShown", 0, "Hub/Unlock/Broker", "The Broker is open for business!"))),
                ("_characterUnlockDisplayInfo", Info(StatisticsHelper.UNLOCKED_PLAYER_CHARACTERS, "CharacterUnlockShown", 2, "Hub/Unlock/Character", "A new character waits at the dresser!")),
                ("_characterSpecificDisplayInfo", HubSerialized.List(info)), ("_characterSpecificStrings", new List<I2.Loc.LocalizedString>()),
                ("_sinUnlockSpecificDisplayInfo", HubSerialized.List(info, Info("UnlockedSins", "EnvyUnlockShown", 2, "Hub/Unlock/Sin", "{[Name]} can now be met!"))),
                ("_sinSpecificStrings", new List<I2.Loc.LocalizedString> { HubKit.Term("Hub/Sin/Envy", "Envy") }));
        }

        /// <summary>A button whose press opens a window (its OnPressed event calls OpenWindowInteract.Interact).</summary>
        static void OpenOnPress(UIButton button, AssetReferenceGameObject window)
        {
            // The opener lives on the button's own object and is reached only through the
            // persistent listener on OnPressed.
            var opener = button.gameObject.Add<OpenWindowInteract>(("_toOpenWindow", window));
            button.OnPressed.AddPersistentListener(opener, "Interact");
        }
    }
}
