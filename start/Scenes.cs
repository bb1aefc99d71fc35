// The start's scenes and prefabs: what Unity's scene data gives the code for scene 0 (Startup),
// 1 (Main) and 2 (Tutorial), and no more. A serialized field left empty here gets the serializer's
// blank from the engine stand-in; the art is blank sprites named as the code looks them up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Builds the game's scenes from code. Register maps each scene index to a builder, and
    /// BuildGame makes the loader, camera and MainUI canvas with one child object per manager type,
    /// then lays out the journey map from the server's master data. Four passes then fill in
    /// references, and their order matters. Wire sets the named references and runs the per-job
    /// partials, TextsInPanel places texts under a screen's single panel, AddWidgets fills empty
    /// panel and widget fields across every root, and FillIndexedArrays gives empty arrays blank
    /// elements. The static roots list is shared build state: Prefab and BuildMap add to it, the
    /// passes read it, and BuildGame clears it.
    /// </summary>
    public const string GameVersion = "1.0.0";

    // The screens and managers of the Main scene, one object each under the MainUI canvas.
    static readonly Type[] MainManagers =
    {
        typeof(ExceptionHandler), typeof(SplashScreenUIManager), typeof(SplashScreenManager), typeof(UIManager),
        typeof(HUDUIManager), typeof(LoadingScreenUIManager), typeof(MessageScreenUIManager), typeof(HomeScreenUIManager),
        typeof(HomeScreenBackgroundManager), typeof(CustomizeProfileScreenUIManager), typeof(FactionSelectionScreenUIManager),
        typeof(SpeechBubbleManager), typeof(HelpBoxUIManager), typeof(HelpFAQUIManager), typeof(QuitConfirmScreenUIManager),
        typeof(MapManager), typeof(MapUIManager), typeof(PVPCreatureScreenUIManager), typeof(CreatureUnlockUIManager),
        typeof(BattleManager), typeof(Battle3DUIManager), typeof(BattleUIManager), typeof(BattleManagerLocal),
        typeof(BattleGenerator), typeof(EffectManager), typeof(RewardScreenUIManager), typeof(RewardTwirlManager),
        typeof(LevelUpUIManager), typeof(EnergyRefillUIManager), typeof(DeckBuilderUIManager),
        typeof(GuidedDeckBuilderUIManager), typeof(FullScreenUpgradeableUIManager), typeof(UpgradeResultsScreenUIManager),
        typeof(EnhanceScreenUIManager), typeof(EvolveScreenUIManager), typeof(SellScreenUIManager),
        typeof(CollectionsScreenUIManager), typeof(CollectionTabsController), typeof(CollectionsContentScreenUIManager),
        typeof(StoreScreenUIManager), typeof(NotEnoughCurrencyPopupManager), typeof(CardPackOpeningManager),
        typeof(DailyRewardUIManager), typeof(EventScreenUIManager), typeof(EventResultsScreenUIManager),
        typeof(SettingsScreenUIManager), typeof(InboxScreenUIManager),
    };

    // Scene 2 holds the same game UI and the tutorial's own managers.
    static readonly Type[] TutorialManagers = { typeof(TutorialManager), typeof(CutsceneManager), typeof(EnterNameUIManager) };

    /// <summary>
    /// The builders are passed as delegates, so nothing is built until the host invokes one. Scene
    /// 0 gets only a StartupManager; scenes 1 and 2 share BuildGame, and the flag adds the
    /// tutorial's managers.
    /// </summary>
    public static void Register()
    {
        // The startup scene holds a single object; none of the passes below run for it.
        EngineHost.RegisterScene(0, "Startup", () => new GameObject("StartupManager").AddComponent<StartupManager>());
        EngineHost.RegisterScene(1, "Main", () => BuildGame(false));
        EngineHost.RegisterScene(2, "Tutorial", () => BuildGame(true));
    }

    /// <summary>
    /// The passes depend on each other's results. Wire needs the managers to exist, since it finds
    /// them by type. TextsInPanel and AddWidgets fill only fields that are still empty, so
    /// references set by Wire are kept. FillIndexedArrays comes last and skips arrays that are
    /// already non-empty.
    /// </summary>
    static void BuildGame(bool tutorial)
    {
        var loader = new GameObject("SceneLoader").AddComponent<SceneLoader>();
        loader.gameManagerPrefab = GameManagerPrefab();
        loader.audioManagerPrefab = Prefab("AudioManager", typeof(AudioManager));
        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        var canvas = new GameObject("Canvas");
        canvas.tag = "MainUI";
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>();
        canvas.AddComponent<GraphicRaycaster>();
        var created = new List<Component>();
        // In the Tutorial scene the three tutorial managers come after the Main ones, under the
        // same canvas.
        foreach (Type type in tutorial ? MainManagers.Concat(TutorialManagers) : MainManagers)
        {
            var holder = new GameObject(type.Name);
            holder.transform.SetParent(canvas.transform, false);
            // Each manager's component is kept for the per-component passes at the end.
            created.Add(holder.AddComponent(type));
        }
        // AddWidgets walks the canvas through this entry and so reaches every manager object
        // beneath it.
        roots.Add(canvas);
        BuildMap();
        Wire();
        foreach (Component component in created) TextsInPanel(component);
        // The loop runs over a snapshot because AddWidgets can call Prefab, which appends to
        // roots. Enumerating the live list while it grows would throw, and prefabs made during
        // this pass are not walked themselves.
        foreach (GameObject root in roots.ToArray()) AddWidgets(root);
        foreach (Component component in created) FillIndexedArrays(component);
        // Clearing roots keeps a later BuildGame call from walking the previous scene's objects.
        roots.Clear();
    }

    // The objects the build made at the top (the canvas, the map, the prefabs), for the passes below.
    static readonly List<GameObject> roots = new List<GameObject>();

    // Components that instantiate or look into their own children: wherever a scene or prefab field
    // names one, it is made with what the code needs of it. A panel is kept hidden until the code
    // shows it, as the scenes keep them.
    static readonly Dictionary<Type, Action<Component>> Widgets = new Dictionary<Type, Action<Component>>
    {
        { typeof(PaginationDotView), c => ((PaginationDotView)c).dotPrefab = Prefab("Dot", typeof(Image)) },
        { typeof(RarityStarsManager), c => ((RarityStarsManager)c).starPrefab = Prefab("Star", typeof(Image)) },
        { typeof(CreatureHeartsManager), c => ((CreatureHeartsManager)c).creatureHeartPrefab = Prefab("Heart", typeof(Image)) },
        { typeof(ScrollRectSnap), c => c.gameObject.AddComponent<ScrollRect>() },
    };

    /// <summary>
    /// Walks the object depth-first and checks every public instance field of each of its
    /// components. A field is left alone if it already holds a Unity object, or if its type could
    /// hold the component itself. Children added here, including panels and widgets, are visited by
    /// the recursion below because it runs after the fields are handled.
    /// </summary>
    static void AddWidgets(GameObject go)
    {
        foreach (Component component in go.GetComponents<Component>())
            foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Action<Component> wire;
                // The `as UnityEngine.Object != null` test treats non-Unity values the same as
                // empty, so such fields fall through to the two checks below.
                if (field.GetValue(component) as UnityEngine.Object != null || field.FieldType.IsInstanceOfType(component)) continue;
                // This matches "Panel" anywhere in the name, which is looser than TextsInPanel's
                // EndsWith. No continue follows, but GameObject has no entry in Widgets, so the
                // field is skipped next.
                if (field.FieldType == typeof(GameObject) && field.Name.Contains("Panel")) field.SetValue(component, Hidden(component, field.Name));
                // Only the types in Widgets get a new child. For example, a PaginationDotView
                // field named dots becomes a child "dots" whose dotPrefab is a new "Dot" prefab
                // carrying an Image.
                if (!Widgets.TryGetValue(field.FieldType, out wire)) continue;
                var widget = new GameObject(field.Name);
                widget.transform.SetParent(go.transform, false);
                Component made = widget.AddComponent(field.FieldType);
                wire(made);
                field.SetValue(component, made);
            }
        foreach (Transform child in go.transform) AddWidgets(child.gameObject);
    }

    // Scene references the code looks into: objects that must carry a component, lists it indexes.
    static void Wire()
    {
        // The faction screen's two blockers are Image children, passed on as their GameObjects.
        var faction = Find<FactionSelectionScreenUIManager>();
        faction.facebookScreenBlocker = Child<Image>(faction, "facebookScreenBlocker").gameObject;
        faction.introLoadingScreenBlocker = Child<Image>(faction, "introLoadingScreenBlocker").gameObject;
        var background = Find<HomeScreenBackgroundManager>();
        background.newStarredBackgroundStars = Child<MeshRenderer>(background, "newStarredBackgroundStars").gameObject;
        background.newStarredBackgroundPurple = Child<MeshRenderer>(background, "newStarredBackgroundPurple").gameObject;
        background.newStarredBackgroundPurpleBottom = Child<MeshRenderer>(background, "newStarredBackgroundPurpleBottom").gameObject;
        // Six zero speeds, one per ring index that the background code reads.
        background.mandalaRingTurnSpeed = new float[6];
        var packs = Find<CardPackOpeningManager>();
        // A single card sprite child, so the pack opening code has one entry to index.
        packs.cardSprites = new List<Transform> { Child<Transform>(packs, "cardSprite") };
        // The list entries the screens instantiate, with what the code looks up on each.
        Find<Battle3DUIManager>().battleFormationCardSlotItemPrefab = Prefab("BattleFormationCardSlot", typeof(BattleFormationCardItem));
        var collections = Find<CollectionsScreenUIManager>();
        collections.collectionsSlotPrefab = Prefab("CollectionsSlot", typeof(CollectionCardSlotItem));
        collections.collectionsGridCellPrefab = Prefab("CollectionsGridCell");
        var deckBuilder = Find<DeckBuilderUIManager>();
        deckBuilder.formationSlotItemPrefab = Prefab("FormationSlotItem", typeof(DeckBuilderFormationSlotItem));
        deckBuilder.deckCardItemPrefab = Prefab("DeckCardItem", typeof(DeckBuilderDeckCardItem));
        var guided = Find<GuidedDeckBuilderUIManager>();
        // The guided deck builder shares the deck builder's two prefabs rather than having its
        // own.
        guided.formationSlotItemPrefab = deckBuilder.formationSlotItemPrefab;
        guided.deckCardItemPrefab = deckBuilder.deckCardItemPrefab;
        Find<EnhanceScreenUIManager>().enhanceItemPrefab = CardImagePrefab("EnhanceItem", typeof(EnhanceCardSlotItem));
        Find<EvolveScreenUIManager>().evolveItemPrefab = CardImagePrefab("EvolveItem", typeof(EvolveCardSlotItem));
        Find<SellScreenUIManager>().sellCardItemPrefab = CardImagePrefab("SellCardItem", typeof(SellCardEntryItem));
        var upgrade = Find<FullScreenUpgradeableUIManager>();
        upgrade.enhanceOptionPrefab = Prefab("EnhanceOption", typeof(EnhanceOptionSlotItem));
        upgrade.cardListItemPrefab = Prefab("CardListItem", typeof(UpgradeCardListItem)).GetComponent<UpgradeCardListItem>();
        var events = Find<EventScreenUIManager>();
        events.leaderboardEntryPrefab = Prefab("LeaderboardEntry", typeof(LeaderboardEntryItem));
        events.eventPlayerItemPrefab = Prefab("EventPlayerItem", typeof(PVPPlayerEntryItem));
        events.eventRewardItemPrefab = Prefab("EventRewardItem", typeof(EventRewardListItem));
        Find<HelpBoxUIManager>().helpBoxPrefab = Prefab("HelpBox", typeof(HelpBoxItem));
        var store = Find<StoreScreenUIManager>();
        store.cardsShopItemPrefab = Prefab("CardsShopItem", typeof(ShopCardItemEntry));
        store.cardFeatureItemPrefab = Prefab("CardFeatureItem", typeof(ShopCardItemEntry));
        store.candyShopItemPrefab = Prefab("CandyShopItem", typeof(ShopItemEntry));
        store.candyFeatureItemPrefab = Prefab("CandyFeatureItem", typeof(ShopItemEntry));
        store.fishheadShopItemPrefab = Prefab("FishheadShopItem", typeof(ShopItemEntry));
        store.fishheadFeatureItemPrefab = Prefab("FishheadFeatureItem", typeof(ShopItemEntry));
        // The daily reward prefab gets children named RewardImage and HeaderText, which the daily
        // reward code finds by name.
        var daily = Find<DailyRewardUIManager>().dailyRewardItemPrefab = Prefab("DailyRewardItem");
        Child<Image>(daily.transform, "RewardImage");
        Child<Text>(daily.transform, "HeaderText");
        var creatures = Find<PVPCreatureScreenUIManager>();
        creatures.playersLoadedPrefab = Prefab("PlayersLoaded", typeof(PVPPlayerEntryItem));
        // The partials run after the shared prefabs are assigned because some of them use those
        // prefabs. WireMap uses battleFormationCardSlotItemPrefab, WirePvp uses
        // eventRewardItemPrefab and WireTutorial uses deckCardItemPrefab. Calls to a partial with
        // no implementing declaration are dropped.
        WireLogin();
        WireTutorial();
        WireHome();
        WireMap();
        WirePvp();
        WireDeck();
        WireUpgrade();
        WireStore();
        WireServices();
        WireLocalBattle();
    }

    // What each job's screens need beyond the above, one file each (start/Scenes.<Job>.cs).
    static partial void WireLogin();
    static partial void WireTutorial();
    static partial void WireHome();
    static partial void WireMap();
    static partial void WirePvp();
    static partial void WireDeck();
    static partial void WireUpgrade();
    static partial void WireStore();
    static partial void WireServices();
    static partial void WireLocalBattle();

    // A screen with one panel keeps its texts in it, as the scenes do, so they hide with it.
    static void TextsInPanel(Component screen)
    {
        // Only public instance fields are considered, so private serialized panels and texts are
        // not handled here.
        FieldInfo[] fields = screen.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
        FieldInfo[] panels = fields.Where(f => f.FieldType == typeof(GameObject) && f.Name.EndsWith("Panel")).ToArray();
        // A screen with no field ending in "Panel", or with more than one, is left unchanged.
        if (panels.Length != 1) return;
        var panel = panels[0].GetValue(screen) as GameObject;
        // A null panel is created hidden and stored back in the field, so AddWidgets later finds
        // it already filled.
        if (panel == null) panels[0].SetValue(screen, panel = Hidden(screen, panels[0].Name));
        // For example, fields messagePanel and titleText would give a Text child named titleText
        // under messagePanel. A Text field that is already set is kept.
        foreach (FieldInfo text in fields.Where(f => f.FieldType == typeof(Text) && f.GetValue(screen) as Text == null))
            text.SetValue(screen, Child<Text>(panel.transform, text.Name));
    }

    // A panel that the scene keeps hidden until the code shows it.
    static GameObject Hidden(Component owner, string name)
    {
        // A new GameObject always carries a Transform, so Child returns that Transform and adds
        // nothing else.
        GameObject panel = Child<Transform>(owner, name).gameObject;
        panel.SetActive(false);
        return panel;
    }

    // A list entry whose card picture the code finds by name.
    static GameObject CardImagePrefab(string name, params Type[] components)
    {
        // CardImage is a child of the prefab, not of the prefab's components list.
        GameObject prefab = Prefab(name, components);
        Child<Image>(prefab.transform, "CardImage");
        return prefab;
    }

    /// <summary>
    /// This returns null when no such component exists, which is the case for TutorialManager in
    /// the Main scene; WireTutorial checks for that.
    /// </summary>
    static T Find<T>() where T : Component { return UnityEngine.Object.FindObjectOfType<T>(); }

    // A child object of the owner's carrying T (after the other components named).
    static T Child<T>(Component owner, string name, params Type[] others) where T : Component
    {
        // A new child is made on every call, even if the owner already has one with that name, so
        // each reference gets its own object.
        var go = new GameObject(name);
        go.transform.SetParent(owner.transform, false);
        // Components in others are added first, so if one of them is or derives from T it is
        // returned instead of a second T being added.
        foreach (Type type in others) go.AddComponent(type);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static GameObject GameManagerPrefab()
    {
        // Every service manager sits on this one prefab. AdvertisingManager's listener (set in
        // WireServices) therefore points at this same object.
        GameObject prefab = Prefab("GameManager", typeof(GameManager), typeof(NetworkController), typeof(AnalyticsManager),
            typeof(SocialManager), typeof(IAPManager), typeof(AchievementManager), typeof(EveryPlayManager), typeof(AdvertisingManager));
        var gm = prefab.GetComponent<GameManager>();
        gm.gameVersion = GameVersion;
        // The names file is read from the start folder under the application base directory; if
        // the file is missing, ReadAllText throws and the build stops.
        gm.namesTextFile = new TextAsset(System.IO.File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "start", "names.tsv")));
        // The image arrays follow the row order of their tables, so card row k's small image is at
        // index k and is named from its filename plus "_140".
        gm.smallCardImages = Data("Cards").Select(c => Blank(File(c) + "_140")).ToArray();
        gm.smallCollectionCardImages = Data("Cards").Select(c => Blank(File(c) + "_Shadow_140")).ToArray();
        gm.smallStackCardImages = Data("StackCards").Select(c => Blank(File(c) + "_140")).ToArray();
        // Five images per creature, for levels 1 to 5, so creature row k at level L sits at index
        // k*5 + L - 1.
        gm.smallCreatureImages = Data("MetaCreatures").SelectMany(c => Enumerable.Range(1, 5).Select(level => Blank(File(c) + "_140_" + level))).ToArray();
        // This runs after the image arrays are set, so only the prefab's other empty arrays get
        // blanks.
        FillIndexedArrays(gm);
        return prefab;
    }

    // The journey map: a node per quest of the server's data, a region per map region with three
    // path sections per quest, and an area per creature.
    static void BuildMap()
    {
        // Must run after the managers are created, because it looks up MapManager at the end.
        var map = new GameObject("Map");
        roots.Add(map);
        var quests = Data("Quests").ToList();
        foreach (JsonElement quest in quests)
        {
            var node = new GameObject("QuestNode" + Int(quest, "id")).AddComponent<QuestNodeController>();
            node.transform.SetParent(map.transform, false);
            node.questID = Int(quest, "id");
        }
        // GroupBy keeps the regions in the order each first appears in the quest table, and keeps
        // the quests within a region in table order.
        foreach (var region in quests.GroupBy(q => Int(q, "region")))
        {
            var controller = new GameObject("Region" + region.Key).AddComponent<QuestPathController>();
            controller.transform.SetParent(map.transform, false);
            controller.questPaths = region.Select(q => new QuestPath
            {
                questID = Int(q, "id"),
                pathSections = Enumerable.Range(0, 3).Select(i =>
                {
                    var section = new GameObject("PathSection" + Int(q, "id") + "_" + i);
                    section.transform.SetParent(controller.transform, false);
                    // Sections are spaced by quest id, so quest 4's three sections sit at z 12, 13
                    // and 14, with x 0, 1 and 2.
                    section.transform.localPosition = new Vector3(i, 0, Int(q, "id") * 3 + i);
                    return section;
                }).ToArray(),
            }).ToArray();
        }
        var mapManager = UnityEngine.Object.FindObjectOfType<MapManager>();
        // The area containers are made at the top level, not under the Map object, and one is made
        // per creature row.
        mapManager.areas = Data("MetaCreatures").Select(c => new CreatureArea { creatureID = Int(c, "id"), container = new GameObject("Area" + Int(c, "id")).transform }).ToArray();
    }

    static GameObject Prefab(string name, params Type[] components)
    {
        // Every prefab goes into roots, so AddWidgets fills its empty panel and widget fields as
        // well.
        GameObject prefab = EngineHost.CreatePrefab(name);
        foreach (Type type in components) prefab.AddComponent(type);
        roots.Add(prefab);
        return prefab;
    }

    // Arrays of scene references that the code indexes (stars, hearts, icons, colours...) hold six
    // blank elements where the scene has left them empty.
    static void FillIndexedArrays(Component component)
    {
        // Non-public fields count only when they carry SerializeField. Only one-dimensional arrays
        // of Color or of a Unity object type are filled.
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
        {
            Type element = field.FieldType.IsArray && field.FieldType.GetArrayRank() == 1 ? field.FieldType.GetElementType() : null;
            if (element == null || (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false))) continue;
            var current = (Array)field.GetValue(component);
            // An array that already has elements, such as the image arrays set in
            // GameManagerPrefab, is left as it is.
            if (current != null && current.Length > 0) continue;
            if (element != typeof(Color) && !typeof(UnityEngine.Object).IsAssignableFrom(element)) continue;
            // A field named pvpBars gets ten elements and every other field gets six. Each element
            // is named after the field plus its index, for example stars0 to stars5.
            Array blanks = Array.CreateInstance(element, field.Name == "pvpBars" ? 10 : 6);
            for (int i = 0; i < blanks.Length; i++) blanks.SetValue(BlankOf(element, field.Name + i, component.transform), i);
            field.SetValue(component, blanks);
        }
    }

    /// <summary>
    /// GameObject and component blanks are children of the owning component's object, so AddWidgets
    /// and FillIndexedArrays reach them through that object.
    /// </summary>
    static object BlankOf(Type type, string name, Transform parent)
    {
        if (type == typeof(Color)) return Color.white;
        if (type == typeof(Sprite)) return Blank(name);
        if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            if (type == typeof(GameObject)) return go;
            // A type the new object already carries, such as Transform, is returned as it is
            // instead of being added again.
            return go.GetComponent(type) ?? go.AddComponent(type);
        }
        // Any other Unity object type is made with its parameterless constructor.
        return Activator.CreateInstance(type);
    }

    static Sprite Blank(string name)
    {
        var sprite = new Sprite();
        sprite.name = name;
        return sprite;
    }

    // The server's master data, which the scene's art and map are made to match.
    static JsonElement data;

    /// <summary>
    /// The master data is parsed on the first call and then kept. A default JsonElement has
    /// ValueKind Undefined, which marks the not-yet-loaded state.
    /// </summary>
    static IEnumerable<JsonElement> Data(string table)
    {
        if (data.ValueKind == JsonValueKind.Undefined)
            data = JsonDocument.Parse(System.IO.File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "GameServer", "data.json"))).RootElement;
        // GetProperty throws if the table name is not in the data, and EnumerateArray throws if
        // the table is not an array.
        return data.GetProperty(table).EnumerateArray();
    }

    static string File(JsonElement row) { return row.GetProperty("filename").GetString(); }

    /// <summary>
    /// GetInt32 throws if the value is not a number that fits in an int.
    /// </summary>
    static int Int(JsonElement row, string key) { return row.GetProperty(key).GetInt32(); }
}
