/*
 * Builds in code the objects that the "GameBoard" and "HeroCamp" scenes would hold, so tests can
 * load those scenes through EngineLoop. Register maps each scene name to Board or Camp. Each
 * builder creates its top-level roots inactive through Root, adds components with CampWiring's Add
 * and Fill, and sets the remaining values by hand. Fill gives every inspector reference that is
 * still null its own child object. The roots are activated only at the end, because Unity runs
 * Awake and OnEnable only once an object is active, so those messages see finished objects. Press
 * relies on the EventSystem that Board creates, and ElderAccept and Goblin are static fields that
 * each build replaces.
 */
using Assets.SimpleLocalization.Scripts;
using EPOOutline;
using Spine.Unity;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static GameTests.Support.CampWiring;

namespace GameTests.Support
{
    /// <summary>
    /// What the "GameBoard" and "HeroCamp" scenes hold for a camp visit: the board's audio, camera, message and
    /// prefab library singletons, and the camp with its heroes' spots, the elder, the blacksmith (equipment) shop,
    /// the hero screen and the pouch. Heroes carry the boot's starting ids (host/GameData.cs).
    /// </summary>
    public static class CampScene
    {
        /// <summary>
        /// Equals the count of EquipmentIds and the number of items Board puts in the library's
        /// Equipment list.
        /// </summary>
        public const int Equipment = 2;
        /// <summary>
        /// Board gives these ids, in order, to the Helmet item (unlock cost 5) and the Boots item
        /// (unlock cost 50).
        /// </summary>
        public static readonly AssetId[] EquipmentIds = { new AssetId(900001), new AssetId(900002) };
        /// <summary>
        /// The Knight hero that Board adds to the library carries this id.
        /// </summary>
        public static readonly AssetId KnightId = PrefabLibrary.KnightId;
        /// <summary>
        /// Camp gives QuestId to the first position on the elder's world map and NextQuestId to the
        /// one position connected to it.
        /// </summary>
        public static readonly AssetId QuestId = new AssetId(77);
        public static readonly AssetId NextQuestId = new AssetId(78);
        /// <summary>
        /// Set by Camp to the Accept button under the elder's quest info screen, with
        /// AcceptSelectedQuest as its listener, so tests can pass it to Press.
        /// </summary>
        public static Button ElderAccept;
        /// <summary>
        /// Set by Board to a prefab built like a hero and then moved to the monster team; it is the
        /// only entry in library.AllPrefabs.
        /// </summary>
        public static GameObject Goblin;

        /// <summary>A click on a UI button as Unity's event system does it: the button becomes the selected object, then fires.</summary>
        public static void Press(Button button)
        {
            // Because the button is selected first, any listener that reads the event system's
            // current selection sees this button. EventSystem.current is null unless an active
            // EventSystem exists, such as the one Board makes, and without one this line throws a
            // NullReferenceException.
            EventSystem.current.SetSelectedGameObject(button.gameObject);
            button.onClick.Invoke();
        }

        public static void Register()
        {
            // Both builders ignore their scene argument and make a new set of objects each time
            // they run.
            EngineLoop.SceneBuilders["GameBoard"] = scene => Board();
            EngineLoop.SceneBuilders["HeroCamp"] = scene => Camp();
        }

        /// <summary>
        /// The object is returned inactive so that components added later don't wake before they
        /// are wired; Board and Camp activate these roots last.
        /// </summary>
        private static GameObject Root(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// Builds the board's singleton objects: audio with an error clip, a voice and music; the
        /// camera manager, the world camera and its scene bounds; the prefab library with four
        /// heroes, the goblin and two equipment items; and an event system.
        /// </summary>
        public static void Board()
        {
            var audio = Root("Audio");
            var manager = audio.AddComponent<AudioManager>();
            // The one-off sound, the voice and the music each get their own AudioSource on the
            // shared Audio object.
            manager.OneOffSource = audio.AddComponent<AudioSource>();
            var files = Add<AudioFiles>(audio);
            // 4410 samples on one channel at 44100 Hz make a clip a tenth of a second long.
            files.UIErrorClip = new[] { AudioClip.Create("error", 4410, 1, 44100, false) };
            var voice = audio.AddComponent<WizardVoice>();
            voice.SourceRef = audio.AddComponent<AudioSource>();
            // Fill runs after SourceRef is set and writes only null fields, so it keeps this
            // source and fills everything else.
            Fill(voice);
            var music = audio.AddComponent<AudioSoundtrack>();
            music.MusicSource = audio.AddComponent<AudioSource>();
            // 441000 samples at 44100 Hz make ten-second stereo clips; the camp track and both
            // level tracks have this length.
            music.MenuAndHeroCampTrack = AudioClip.Create("camp", 441000, 2, 44100, false);
            music.Tracks = new[] { AudioClip.Create("t1", 441000, 2, 44100, false), AudioClip.Create("t2", 441000, 2, 44100, false) };
            audio.AddComponent<RichPresenceManager>();
            audio.AddComponent<MessageSystem>();

            var camera = Root("CameraManagement");
            Add<CameraManagement>(camera);
            var cam = Root("WorldCamera");
            // This is the same world point that Camp gives the camp camera, because the camp root
            // sits at the origin.
            cam.transform.position = new Vector3(15, 0, -100);
            var world = cam.AddComponent<WorldCameraManager>();
            world.CameraRef = cam.AddComponent<Camera>();
            // The virtual camera sits on a child named VCam, which CampWiring.Child creates with a
            // RectTransform.
            world.VirtualCameraRef = Child(cam.transform, "VCam").AddComponent<CinemachineVirtualCamera>();
            // Add fills the bounds' object fields with children. The two corners set below then
            // span 400 by 400 units centred on the origin.
            var bounds = Add<WorldCameraSceneSetup>(camera);
            bounds.TopLeftBounds.transform.position = new Vector3(-200, 200, 0);
            bounds.BottomRightBounds.transform.position = new Vector3(200, -200, 0);

            // Board reaches the library through its static Instance and only changes its fields;
            // it adds no PrefabLibrary component of its own.
            var library = PrefabLibrary.Instance;
            library.CreatureTemplate = CreatureTemplate();
            // Each hero is built by Hero, so each is an active prefab with an asset id, a Spine
            // child, clothes and attributes.
            library.AllAvailablePlayerCharacters = new[]
            {
                Hero("Barbarian", PrefabLibrary.BarbarianId), Hero("Dwarf", PrefabLibrary.DwarfId),
                Hero("Wizard", PrefabLibrary.WizardId), Hero("Knight", KnightId),
            };
            // Prefab builds these objects from the listed component types, and Add fills each
            // component.
            library.Herocamp_OverheadIcon = Prefab("OverheadIcon", typeof(HeroCampOverheadIcon));
            library.UICoin = Prefab("UICoin", typeof(Rigidbody2D), typeof(UICoin));
            // Hero puts the goblin on the Heroes team; the next two lines move it to Monsters and
            // give it the random-enemy AI strategy.
            Goblin = Hero("Goblin", new AssetId(900100));
            Goblin.GetComponent<CreatureClothes>().StartingTeam = CreatureTeamId.Monsters;
            Goblin.GetComponent<CreatureClothes>().AIStrategy = AIAttackStrategyId.AttackRandomEnemy;
            library.AllPrefabs = new[] { Goblin };
            library.Equipment = new[] { Item("Helmet", EquipmentIds[0], 5), Item("Boots", EquipmentIds[1], 50) };
            // This runs last so the fields set above are kept; Fill supplies only the references
            // that are still null.
            Fill(library);

            var events = Root("EventSystem");
            events.AddComponent<EventSystem>();

            // The four roots are activated only now, after all wiring, in this order.
            foreach (var go in new[] { audio, cam, camera, events })
                go.SetActive(true);
        }

        /// <summary>
        /// Builds an active prefab on a RectTransform root. Each listed type is added while the
        /// object is inactive, through Add, which reuses a component already present and fills its
        /// fields. The object is then activated and passed to EngineLoop.MakePrefab. With no types,
        /// as for the hero bases, the prefab holds only its RectTransform.
        /// </summary>
        private static GameObject Prefab(string name, params System.Type[] types)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            foreach (var t in types)
                Add(go, t);
            go.SetActive(true);
            EngineLoop.MakePrefab(go);
            return go;
        }

        /// <summary>
        /// The camp's creature template sets only a few references by hand and leaves the rest to
        /// Add's filling; it is activated and made a prefab like the others.
        /// </summary>
        private static GameObject CreatureTemplate()
        {
            var go = new GameObject("CreatureTemplate");
            go.SetActive(false);
            go.AddComponent<MapObject>();
            var health = go.AddComponent<Health>();
            var creature = go.AddComponent<Creature>();
            creature.HealthRef = health;
            // Add fills HealthText, Base and SkinVisualsRoot with child objects, and the lines
            // below need these to be non-null.
            var pres = Add<CreaturePresentation>(go);
            pres.CreatureRef = creature;
            // The health text gets a world-space TextMeshPro, placed on the child that Fill made
            // for it.
            pres.HealthText.AddComponent<TextMeshPro>();
            Add<OverheadIconManager>(go);
            var anims = Add<CreatureAnimations>(go);
            anims.SpawnFallBaseTransformTarget = pres.Base.transform;
            anims.SpawnFallSkinTransformTarget = pres.SkinVisualsRoot.transform;
            // The outline component goes on a child named Outline, not on the root.
            Child(go.transform, "Outline").AddComponent<Outlinable>();
            go.SetActive(true);
            EngineLoop.MakePrefab(go);
            return go;
        }

        /// <summary>
        /// Builds a hero prefab from its name. Hero("Dwarf", id) gives DefaultName
        /// "Hero.Name.Dwarf", HeroClass "Hero.Class.Dwarf", Description "Hero.Description.Dwarf"
        /// and a base prefab named "DwarfBase". The Spine skeleton sits on a child, and the
        /// SpineAnimation on the root points at it.
        /// </summary>
        private static GameObject Hero(string name, AssetId id)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<GlobalAssetId>().Id = id;
            var spine = Child(go.transform, "Spine").AddComponent<SkeletonAnimation>();
            var anim = go.AddComponent<SpineAnimation>();
            anim.SpineRef = spine;
            anim.StandAnimation = "idle";
            var clothes = go.AddComponent<CreatureClothes>();
            clothes.StartingTeam = CreatureTeamId.Heroes;
            clothes.DefaultName = "Hero.Name." + name;
            clothes.HeroClass = "Hero.Class." + name;
            clothes.Description = "Hero.Description." + name;
            // Both bounds are 10, which fixes the starting health at 10.
            clothes.MinStartingHealth = clothes.MaxStartingHealth = 10;
            clothes.DefaultBase = Prefab(name + "Base");
            // These are empty arrays rather than null, so the hero starts with no powers and no
            // hero cards.
            clothes.StartingPowers = new GameObject[0];
            clothes.HeroCards = new GameObject[0];
            clothes.SpineAnimationRef = anim;
            go.AddComponent<HeroAttributes>();
            // Adds a box collider of 6 by 6 by 6 to the root.
            go.AddComponent<BoxCollider>().size = new Vector3(6, 6, 6);
            go.SetActive(true);
            EngineLoop.MakePrefab(go);
            return go;
        }

        /// <summary>
        /// Builds an equipment prefab holding only its asset id, its unlock cost and the equipment
        /// card group.
        /// </summary>
        private static GameObject Item(string name, AssetId id, int cost)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<GlobalAssetId>().Id = id;
            var power = go.AddComponent<Equipment>();
            power.UnlockCost = cost;
            power.Group = CardGroupId.EquipmentCard;
            go.SetActive(true);
            EngineLoop.MakePrefab(go);
            return go;
        }

        /// <summary>
        /// Builds the camp: the hero camp with its spots, camera point and input, the pouch, the
        /// elder screen with two quests and a health modifier, four shop screens, the unlock and
        /// gravedigger screens, three shop triggers, and the hero and monster screens. Every
        /// screen's Root is hidden before the roots are activated, so every screen starts closed.
        /// </summary>
        public static void Camp()
        {
            var camp = Root("HeroCamp");
            var heroCamp = camp.AddComponent<HeroCamp>();
            // There are four default spots, Spot0 to Spot3, at y 0, and three party spots, Party0
            // to Party2, at y 50; spots are ten units apart in x.
            heroCamp.DefaultPositions = Spots(camp, "Spot", 4);
            heroCamp.SelectHeroPositions = Spots(camp, "Party", 3);
            heroCamp.HeroCampCameraTransform = Child(camp.transform, "CampCamera").transform;
            heroCamp.HeroCampCameraTransform.localPosition = new Vector3(15, 0, -100);
            heroCamp.CelebrationBurst = Child(camp.transform, "Burst").AddComponent<ParticleSystem>();

            var input = camp.AddComponent<HeroCampKeyboardMouseInput>();
            // The curve is empty and has no keys.
            input.HighlightCurve = new AnimationCurve();
            input.OnHoverCharacterTooltipsRoot = Child(camp.transform, "Tooltips").AddComponent<CanvasGroup>();
            input.WellRestedInfoRoot = Child(camp.transform, "WellRested").transform;
            // Builds two toggles under WellRested. Each has a Text child that gets a
            // TextMeshProUGUI and a LocalizeTextTMP through Add.
            for (int i = 0; i < 2; i++)
                Add(Child(Child(input.WellRestedInfoRoot, "Toggle" + i).transform, "Text"), typeof(LocalizeTextTMP));
            // ~0 sets every bit of the value.
            input.TransparentCollidersLayer = ~0;
            camp.AddComponent<HeroCampPropsHandler>().Spines = new SpineAnimation[0];

            var pouch = Root("Pouch");
            // Add fills the pouch's UIRoot with a child, and the next line gives that child its
            // fader.
            var p = Add<Pouch>(pouch);
            p.UIRoot.AddComponent<UIScreenFader>();

            var elder = Root("UIElderScreen");
            var e = elder.AddComponent<UIElderScreen>();
            e.Root = Child(elder.transform, "Root");
            e.Root.AddComponent<UIScreenFader>();
            e.Root_WorldMap = Child(e.Root.transform, "WorldMap").transform;
            // Quest0 and Quest1 sit under the world map; only Quest0 lists a connection, and it
            // points to Quest1.
            e.FirstQuest = Child(e.Root_WorldMap, "Quest0").AddComponent<UIWorldMapPosition>();
            e.FirstQuest.QuestUniqueId = QuestId;
            var next = Child(e.Root_WorldMap, "Quest1").AddComponent<UIWorldMapPosition>();
            next.QuestUniqueId = NextQuestId;
            e.FirstQuest.ConnectedPositions = new[] { next };
            e.Root_Notes = Child(e.Root.transform, "Notes").transform;
            for (int i = 0; i < 2; i++)
                Add(Child(e.Root_Notes, "Note" + i), typeof(LocalizeTextTMP));
            // The instruction panel is a child of the camp root, not of the elder screen.
            e.InstructionRoot = Child(camp.transform, "Instruction").transform;
            Add(Child(e.InstructionRoot, "Text"), typeof(LocalizeTextTMP));
            // Builds three arrows, Arrow1 to Arrow3, each with a Sprite child that holds a
            // SpriteRenderer.
            for (int i = 1; i <= 3; i++)
                Child(Child(e.InstructionRoot, "Arrow" + i).transform, "Sprite").AddComponent<SpriteRenderer>();
            // This is set before Fill so Fill keeps it. Fill then creates the elder's other
            // references, including the Screen_QuestInfo used two lines below.
            e.Screen_QuestModifiers = Child(e.Root.transform, "Modifiers");
            Fill(e);
            ElderAccept = Child(e.Screen_QuestInfo.transform, "Accept").AddComponent<Button>();
            ElderAccept.onClick.AddListener(e.AcceptSelectedQuest);
            var modifier = Child(e.Screen_QuestModifiers.transform, "HeroHealth").AddComponent<UIQuestModifier>();
            // The only modifier built here is hero starting health.
            modifier.MyModifier = UIQuestModifier.Modifier.HeroStartingHealth;
            modifier.Slider_PC = Child(modifier.transform, "PC");
            modifier.Slider_Gamepad = Child(modifier.transform, "Pad");
            // The PC holder and the gamepad holder each get a slider from -5 to 5, whose handle
            // carries a value text. Both sliders report to the same OnSliderValueChanged.
            foreach (var holder in new[] { modifier.Slider_PC, modifier.Slider_Gamepad })
            {
                var slider = Child(holder.transform, "Slider").AddComponent<Slider>();
                slider.minValue = -5;
                slider.maxValue = 5;
                // Child always creates a RectTransform, so this lookup finds one.
                slider.handleRect = Child(slider.transform, "Handle").GetComponent<RectTransform>();
                Child(slider.handleRect, "Value").AddComponent<TextMeshProUGUI>();
                slider.onValueChanged.AddListener(modifier.OnSliderValueChanged);
            }
            // The modifiers screen is hidden while the elder root is still inactive, so it starts
            // closed.
            e.Screen_QuestModifiers.SetActive(false);

            // Each shop screen gets its Root from Add's filling. Shop then attaches a handler for
            // one item type to the same object: equipment for the blacksmith, potions for the
            // alchemist, hero cards for the trainer and runes for the wagon merchant.
            var shop = Root("UIBlacksmithScreen");
            var smith = Add<UIBlacksmithScreen>(shop);
            smith.ShopHandler = Shop(shop, smith.Root, ShopItemType.Equipment);
            Child(smith.OverheadIndicator_Root.transform, "Bounce").AddComponent<AnimateTransform>();
            var alchemistGo = Root("UIAlchemistScreen");
            var alchemist = Add<UIAlchemistScreen>(alchemistGo);
            alchemist.ShopHandler = Shop(alchemistGo, alchemist.Root, ShopItemType.Potion);
            var trainerGo = Root("UITrainerScreen");
            var trainer = Add<UITrainerScreen>(trainerGo);
            trainer.ShopHandler = Shop(trainerGo, trainer.Root, ShopItemType.HeroCard);
            var wagonGo = Root("UIWagonMerchantScreen");
            var wagon = Add<UIWagonMerchantScreen>(wagonGo);
            wagon.ShopHandler = Shop(wagonGo, wagon.Root, ShopItemType.Rune);
            var menuGo = Root("UIGlobalMenu");
            var menu = Add<UIGlobalMenu>(menuGo);
            menu.RootScreen.AddComponent<UIScreenFader>();
            ProfilesUi.Options();
            ProfilesUi.MessageBox();
            SteamScenes.Lobby();

            // Add fills the four card fields with children, and each one then gets a Card child
            // holding a UICard.
            var unlock = Root("UIUnlockCardScreen");
            var us = Add<UIUnlockCardScreen>(unlock);
            us.Root.AddComponent<UIScreenFader>();
            foreach (var card in new[] { us.PotionCard, us.HeroCard, us.EquipmentCard, us.RuneCard })
                Add(Child(card.transform, "Card"), typeof(UICard));

            // The triggers stand 20 units apart along y = -20: the elder at x 0, the blacksmith at
            // x 20 and the gravedigger at x 40.
            var elderTrigger = Trigger("ElderTrigger", ShopTriggerId.Elder, new Vector3(0, -20, 0));
            var trigger = Trigger("BlacksmithTrigger", ShopTriggerId.Blacksmith, new Vector3(20, -20, 0));
            var graveTrigger = Trigger("GravediggerTrigger", ShopTriggerId.Gravedigger, new Vector3(40, -20, 0));
            var graveGo = Root("UIGravediggerScreen");
            var grave = Add<UIGravediggerScreen>(graveGo);
            grave.Root.AddComponent<UIScreenFader>();

            var (heroScreen, hs, monster, ms) = HeroAndMonsterScreens();

            // These screens are hidden while their roots are still inactive, so the activation
            // below opens none of them.
            foreach (var screen in new[] { p.UIRoot, e.Root, grave.Root, smith.Root, alchemist.Root, trainer.Root, wagon.Root, menu.RootScreen, hs.Root, ms.Root, us.Root })
                screen.SetActive(false);
            // The roots are activated last, after every screen has been hidden; the triggers, and
            // the hero and monster screen objects, are among them.
            foreach (var go in new[] { camp, pouch, elder, shop, alchemistGo, trainerGo, wagonGo, menuGo, unlock, elderTrigger, trigger, graveTrigger, graveGo, heroScreen, monster })
                go.SetActive(true);
        }

        /// <summary>
        /// Attaches a shop handler to the screen object and gives it the screen's root with a
        /// fader, the item type it lists, four slot containers, five card containers and four hero
        /// icons. Fill runs before the loops, which is what creates Root_Slots, Root_Cards and the
        /// hero picker.
        /// </summary>
        private static UIHerocampShopHandler Shop(GameObject go, GameObject root, ShopItemType type)
        {
            var handler = go.AddComponent<UIHerocampShopHandler>();
            handler.Root = root;
            handler.Root.AddComponent<UIScreenFader>();
            handler.CardsToLookFor = type;
            Fill(handler);
            // Fill names each child after its field, so these parents are named Root_Slots and
            // Root_Cards. CardContainer therefore gives the first four containers slot types and
            // the other five card types.
            for (int i = 0; i < 4; i++)
                CardContainer(handler.Root_Slots, "Slot" + i, type);
            for (int i = 0; i < 5; i++)
                CardContainer(handler.Root_Cards, "Card" + i, type);
            for (int i = 0; i < 4; i++)
                Add(Child(handler.PickHeroController.HeroIconsRoot, "Icon" + i), typeof(UIHeroIcon));
            // Four positions, all (0, 0).
            handler.PickHeroController.VisiblePositions = new Vector2[4];
            return handler;
        }

        /// <summary>
        /// Builds a shop trigger: an inactive root at the given position with a map object, a
        /// 6-unit box collider, the trigger id, a localized tooltip text and an outline child. Camp
        /// activates it.
        /// </summary>
        private static GameObject Trigger(string name, ShopTriggerId id, Vector3 position)
        {
            var go = Root(name);
            go.transform.position = position;
            go.AddComponent<MapObject>();
            go.AddComponent<BoxCollider>().size = new Vector3(6, 6, 6);
            var t = go.AddComponent<ShopTrigger>();
            t.Id = id;
            // Add puts a TextMeshProUGUI on the Tooltip child before the LocalizeTextTMP, and that
            // text becomes the trigger's OverheadText.
            t.OverheadText = Add(Child(go.transform, "Tooltip"), typeof(LocalizeTextTMP)).GetComponent<TMP_Text>();
            Child(go.transform, "Outline").AddComponent<Outlinable>();
            return go;
        }

        /// <summary>The hero and monster screens, inactive, as their prefabs hold them.</summary>
        public static (GameObject, UIHeroScreen, GameObject, UIMonsterScreen) HeroAndMonsterScreens()
        {
            // Both roots are returned inactive; Camp activates them after hiding their Root
            // objects.
            var heroScreen = Root("UIHeroScreen");
            var hs = heroScreen.AddComponent<UIHeroScreen>();
            hs.Root = Child(heroScreen.transform, "Root");
            hs.Root.AddComponent<UIScreenFader>();
            // The tab row is Root/Buttons/Row, and it gets five Tab children.
            hs.Root_Buttons = Child(Child(hs.Root.transform, "Buttons").transform, "Row").transform;
            for (int i = 0; i < 5; i++)
                Child(hs.Root_Buttons, "Tab" + i);
            hs.Root_Skills = Skills(hs.Root.transform);
            hs.Root_Cards = Child(hs.Root.transform, "Cards").transform;
            // Builds four card slots, each with four Type children that hold a UICard.
            for (int i = 0; i < 4; i++)
            {
                var slot = Child(hs.Root_Cards, "CardSlot" + i).transform;
                for (int j = 0; j < 4; j++)
                    Add(Child(slot, "Type" + j), typeof(UICard));
            }
            var name = Child(hs.Root.transform, "Name");
            // The name field's text sits on a Text child, and finishing an edit calls
            // OnEditNameEnded.
            hs.Name = name.AddComponent<TMP_InputField>();
            hs.Name.textComponent = Child(name.transform, "Text").AddComponent<TextMeshProUGUI>();
            hs.Name.onEndEdit.AddListener(hs.OnEditNameEnded);
            // Fill runs after the hand wiring above, so it keeps those references.
            Fill(hs);

            var monster = Root("UIMonsterScreen");
            var ms = monster.AddComponent<UIMonsterScreen>();
            ms.Root = Child(monster.transform, "Root");
            ms.Root_Skills = Skills(ms.Root.transform);
            // Here Fill runs before the fader and the tabs, because Fill creates the monster
            // screen's Root_Buttons and the tabs go under it.
            Fill(ms);
            ms.Root.AddComponent<UIScreenFader>();
            for (int i = 0; i < 2; i++)
                Child(ms.Root_Buttons, "Tab" + i);
            return (heroScreen, hs, monster, ms);
        }

        /// <summary>
        /// Builds eight Skill rows of four Part children each. Part 0 gets a filled
        /// UIAttributeTooltip, part 3 a TextMeshProUGUI, and parts 1 and 2 stay bare.
        /// </summary>
        private static Transform Skills(Transform parent)
        {
            var skills = Child(parent, "Skills").transform;
            for (int i = 0; i < 8; i++)
            {
                var row = Child(skills, "Skill" + i).transform;
                for (int j = 0; j < 4; j++)
                    Child(row, "Part" + j);
                Add(row.GetChild(0).gameObject, typeof(UIAttributeTooltip));
                row.GetChild(3).gameObject.AddComponent<TextMeshProUGUI>();
            }
            return skills;
        }

        /// <summary>
        /// Places count children of the camp in a row: spot i is at x = i * 10, with y = 50 for
        /// "Party" and y = 0 for any other name. Spots(camp, "Party", 3) gives (0,50,0), (10,50,0)
        /// and (20,50,0).
        /// </summary>
        private static Transform[] Spots(GameObject camp, string name, int count)
        {
            var spots = new Transform[count];
            for (int i = 0; i < count; i++)
            {
                spots[i] = Child(camp.transform, name + i).transform;
                spots[i].position = new Vector3(i * 10, name == "Party" ? 50 : 0, 0);
            }
            return spots;
        }

        /// <summary>
        /// Builds one shop holder: a child with a Card child that holds a UICard, and a
        /// UICardContainer pointing at that card. The holder is a slot only when its parent is
        /// named "Root_Slots"; a HeroCard holder under Root_Cards becomes HeroCard_Card. Any item
        /// type other than Potion, HeroCard or Rune, such as Equipment, takes the equipment pair.
        /// </summary>
        private static void CardContainer(Transform parent, string name, ShopItemType type)
        {
            var go = Child(parent, name);
            var card = Add(Child(go.transform, "Card"), typeof(UICard));
            var container = go.AddComponent<UICardContainer>();
            container.Card = (UICard)card;
            bool slot = parent.name == "Root_Slots";
            container.MyType = type switch
            {
                ShopItemType.Potion => slot ? UICardContainer.ContainerType.PotionSlot : UICardContainer.ContainerType.PotionCard,
                ShopItemType.HeroCard => slot ? UICardContainer.ContainerType.HeroCard_Slot : UICardContainer.ContainerType.HeroCard_Card,
                ShopItemType.Rune => slot ? UICardContainer.ContainerType.RuneSlot : UICardContainer.ContainerType.RuneCard,
                _ => slot ? UICardContainer.ContainerType.EquipmentSlot : UICardContainer.ContainerType.EquipmentCard,
            };
            // The container is filled last, after Card and MyType are set.
            Fill(container);
        }
    }
}
