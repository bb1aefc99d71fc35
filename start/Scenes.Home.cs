// Home, the HUD, settings, profile, help and audio: the scene data their code reads.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void WireHome()
    {
        var home = Find<HomeScreenUIManager>();
        // The help button's speech bubble points from Home's panel, so it closes when Home hides.
        home.homePanel = Hidden(home, "homePanel");
        home.helpButtonSpeechBubbleAnchor = Child<Transform>(home.homePanel.transform, "helpButtonSpeechBubbleAnchor").gameObject;
        // The menu buttons: a click runs their On Click entry and their click sound.
        home.cardPackButton = MenuButton(home, "cardPackButton", home.CardPacksButtonPressed);
        home.deckBuilderButton = MenuButton(home, "deckBuilderButton", home.DeckBuilderButtonPressed);
        home.collectionsButton = MenuButton(home, "collectionsButton", home.CollectionButtonPressed);
        home.settingsButton = MenuButton(home, "settingsButton", home.SettingsButtonPressed);
        // The input fields sit in their panels, with the prompts the code compares against.
        home.feedbackPanel = Hidden(home, "feedbackPanel");
        home.feedbackEmailField = Child<InputField>(home.feedbackPanel.transform, "feedbackEmailField");
        home.feedbackEmailField.text = "EMAIL";
        home.feedbackMessageField = Child<InputField>(home.feedbackPanel.transform, "feedbackMessageField");
        home.feedbackMessageField.text = "Enter feedback...";
        var profile = Find<CustomizeProfileScreenUIManager>();
        profile.customizeProfilePanel = Hidden(profile, "customizeProfilePanel");
        profile.nameInputField = Child<InputField>(profile.customizeProfilePanel.transform, "nameInputField");
        // Each screen's help boxes: a marker per item, whose key is a term of the terms file.
        home.helpBoxItems = new[]
        {
            HelpItem(home.cardPackButton, "mTipBuyCards", HelpBoxTextBoxSimplePosition.Above, HelpBoxTextBoxShape.Wide2Line),
            HelpItem(home.deckBuilderButton, "mTipPutMoreCards", HelpBoxTextBoxSimplePosition.Below, HelpBoxTextBoxShape.Wide1Line),
            HelpItem(home.collectionsButton, "mTipEnhanceCard", HelpBoxTextBoxSimplePosition.Centered, HelpBoxTextBoxShape.Tall3Word),
        };
        Find<DeckBuilderUIManager>().helpBoxItems = HelpItems(Find<DeckBuilderUIManager>(), "mTipShortRangeFront", "mTipMediumRangeBack");
        Find<CollectionsScreenUIManager>().helpBoxItems = HelpItems(Find<CollectionsScreenUIManager>(), "mTipEnhanceCard");
        Find<SellScreenUIManager>().helpBoxItems = HelpItems(Find<SellScreenUIManager>(), "mSelectOneOrMoreCards");
        Find<StoreScreenUIManager>().helpBoxItems = HelpItems(Find<StoreScreenUIManager>(), "mTipBuyCards");
        Find<PVPCreatureScreenUIManager>().helpBoxItems = HelpItems(Find<PVPCreatureScreenUIManager>(), "mBattleCost");
        Find<PVPCreatureScreenUIManager>().pvpKeyHelpBoxItems = HelpItems(Find<PVPCreatureScreenUIManager>(), "trigOnePartTwo");
        Find<EventScreenUIManager>().helpBoxItems = HelpItems(Find<EventScreenUIManager>(), "hTopPlayer");
        // Every named sound effect has a clip of its name; the stingers play on the stinger source.
        var audio = Find<SceneLoader>().audioManagerPrefab.GetComponent<AudioManager>();
        foreach (FieldInfo field in typeof(AudioManager).GetFields().Where(f => f.FieldType == typeof(AudioEffect)))
            field.SetValue(audio, Effect(field.Name));
        audio.factionProjectileFire = Enum.GetNames(typeof(FactionType)).Skip(1).Select(f => Effect("projectileFire" + f)).ToArray();
        audio.factionProjectileHit = Enum.GetNames(typeof(FactionType)).Skip(1).Select(f => Effect("projectileHit" + f)).ToArray();
        // Each music source has a clip of its name.
        foreach (FieldInfo field in typeof(AudioManager).GetFields().Where(f => f.FieldType == typeof(AudioSource) && f.Name.StartsWith("bgm")))
        {
            var music = Child<AudioSource>(audio, field.Name);
            music.clip = Clip(field.Name);
            field.SetValue(audio, music);
        }
    }

    static GameObject MenuButton(Component owner, string name, UnityAction press)
    {
        var sound = Child<PlayAudioOnClick>(owner, name, typeof(Image), typeof(Button));
        sound.effectName = "menuButtonPressed";
        sound.GetComponent<Button>().onClick.AddListener(press);
        return sound.gameObject;
    }

    static HelpBoxItemComponents HelpItem(GameObject anchor, string key,
        HelpBoxTextBoxSimplePosition position = HelpBoxTextBoxSimplePosition.Below, HelpBoxTextBoxShape shape = HelpBoxTextBoxShape.Wide2Line)
    {
        return new HelpBoxItemComponents { objectToParentTo = anchor, helpBoxTextKey = key, helpBoxTextPos = position, helpBoxTextShape = shape };
    }

    // A marker on the screen for each key.
    static HelpBoxItemComponents[] HelpItems(Component screen, params string[] keys)
    {
        return keys.Select(key => HelpItem(Child<Transform>(screen, "helpAnchor" + key).gameObject, key)).ToArray();
    }

    static AudioClip Clip(string name)
    {
        var clip = new AudioClip();
        clip.name = name;
        return clip;
    }

    static AudioEffect Effect(string name)
    {
        return new AudioEffect { clips = new[] { Clip(name) }, sourceType = name.EndsWith("Sting") ? AudioEffect.SourceType.Stinger : AudioEffect.SourceType.Sfx };
    }
}
