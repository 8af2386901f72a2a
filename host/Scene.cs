// The start's scene: the objects the Unity scene would hold, with the inspector references the scripts read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class GameHost
{
    public static readonly string[] screenNames = { "UIMainMenu", "UIMap", "UIGame", "UIPause", "UIGameOver", "UIEditorMenu", "UIEditor", "UIEditorPause", "UIPublish", "UIShop", "UICostumes", "UISettings", "UIChangeName", "UIOpenChest", "UIChestInfo", "UIInfo", "UITournament", "UIDialogue", "UIDebugAd" };

    public GameObject gameState;
    public GameObject canvas;
    public GameObject mainCamera;
    public Dictionary<string, GameObject> named = new Dictionary<string, GameObject>();

    public void BuildScene()
    {
        EngineLoop.Reset();
        RegisterPrefabs();

        gameState = Add(Root("GameState"));
        gameState.AddComponent<GameState>();
        gameState.AddComponent<TrackManager>();
        gameState.AddComponent<SoundManager>();

        mainCamera = Add(Root("Main Camera", "MainCamera"));
        mainCamera.AddComponent<Camera>();
        mainCamera.AddComponent<MainCamera>();
        mainCamera.AddComponent<OnPrePostRender>();
        mainCamera.transform.position = new Vector3(0, 4, -4);
        mainCamera.transform.rotation = Quaternion.Euler(45, 0, 0);
        named["mainCamera"] = mainCamera;

        // The UI camera looks at the canvas so that UI world units are screen pixels.
        GameObject uiCamera = Add(Root("UICamera"));
        Camera uiCam = uiCamera.AddComponent<Camera>();
        uiCam.orthographic = true;
        uiCam.orthographicSize = UnityEngine.Screen.height / 2f;
        uiCamera.transform.position = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, -100f);
        named["UICamera"] = uiCamera;

        GameObject ball = Add(BallPrefab());
        ball.name = "Ball";
        named["ball"] = ball;

        // The ground lies below the tracks; a ball that lands on it is out of bounds.
        GameObject floor = Add(Root("Floor"));
        floor.transform.position = new Vector3(0, -0.5f, 0);
        floor.AddComponent<FloorAO>().floorSample = new GameObject("FloorSample");
        floor.GetComponent<FloorAO>().floorSample.transform.SetParent(floor.transform, false);
        named["floor"] = floor;

        GameObject stage = Add(Root("MainMenuScene"));
        stage.transform.position = new Vector3(0, 0, 100);
        named["mainMenuScene"] = stage;
        int cubes = 0;
        foreach (string state in Enum.GetNames(typeof(gameState)).Where(s => s == "Map" || s == "EditorMenu" || s == "Costumes" || s == "Outfits"))
        {
            GameObject cube = Part(stage, state + "Cube", new Vector3(-1.2f + 1.2f * cubes++, 0.3f, 0), Vector3.one * 0.6f, "TransparentFX");
            cube.AddComponent<CubeButton>().targetState = (gameState)Enum.Parse(typeof(gameState), state);
        }

        // The career map is a 3D path of slots at the world's origin, on two repeating floor strips.
        GameObject map = Add(Root("Map"));
        named["map"] = map;
        GameObject mapFloor0 = Part(map, "MapFloor0", Vector3.zero, new Vector3(20, 0.1f, 20), _collider: false);
        GameObject mapFloor1 = Part(map, "MapFloor1", Vector3.zero, new Vector3(20, 0.1f, 20), _collider: false);

        canvas = Add(Root("Canvas"));
        canvas.AddComponent<RectTransform>().sizeDelta = new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height);
        canvas.transform.position = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 0);
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<GameUI>();
        named["gameUI"] = canvas;
        foreach (string screenName in screenNames)
        {
            GameObject screen = Child(canvas, screenName, Type.GetType(screenName + ", Game"));
            named[screenName] = screen;
            // Each screen fills the canvas, so anchored panels (the editor's sidebar) sit at its edges.
            screen.GetComponent<RectTransform>().anchorMin = Vector2.zero;
            screen.GetComponent<RectTransform>().anchorMax = Vector2.one;
            screen.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            // The screens wake when first shown; the dialogue and the ad wake at load and switch off.
            if (screenName == "UIDialogue" || screenName == "UIDebugAd")
            {
                screen.AddComponent<DisableOnStart>();
            }
            else
            {
                screen.SetActive(false);
            }
        }
        // The aim circle round the ball: a press inside it aims, outside it turns the camera.
        GameObject dottedCircle = Child(canvas, "DottedCircle", typeof(Image));
        dottedCircle.GetComponent<RectTransform>().sizeDelta = new Vector2(500, 500);
        named["dottedCircle"] = dottedCircle;
        // The pause screen's resume button: a StateTransition back to play.
        Child(named["UIPause"], "ResumeButton", typeof(Button), typeof(StateTransition)).GetComponent<StateTransition>().selection = global::gameState.Game;
        GameObject menuCamera = new GameObject("MenuCamera");
        menuCamera.transform.position = stage.transform.position + new Vector3(0, 2.5f, -5f);
        menuCamera.transform.rotation = Quaternion.Euler(20, 0, 0);
        named["UIMainMenu"].GetComponent<UIMainMenu>().camera = menuCamera;
        named["UIMainMenu"].GetComponent<UIMainMenu>().buttonsLayerMask = 1 << LayerMask.NameToLayer("TransparentFX");
        named["UIMap"].GetComponent<UIMap>().mapFloor = new[] { mapFloor0, mapFloor1 };
        named["UIMap"].GetComponent<UIMap>().levelsLayerMask = 1 << LayerMask.NameToLayer("TransparentFX");
        foreach (FieldInfo field in typeof(SoundManager).GetFields().Where(f => f.FieldType == typeof(string)))
        {
            field.SetValue(gameState.GetComponent<SoundManager>(), "event:/" + field.Name);
        }
        mainCamera.GetComponent<OnPrePostRender>()._MSAA = MSAA.X1;
        gameState.GetComponent<TrackManager>().floorLayer = 1 << LayerMask.NameToLayer("Floor");
        UIShop shop = named["UIShop"].GetComponent<UIShop>();
        shop.gemIapIds = new[] { "gems.small", "gems.medium", "gems.large" };
        shop.gemValues = new[] { 50, 150, 500 };
        // The editor pause's buttons: back to the editor, and save and leave to the editor menu.
        Child(named["UIEditorPause"], "ResumeButton", typeof(Button), typeof(StateTransition)).GetComponent<StateTransition>().selection = global::gameState.Editor;
        Child(named["UIEditorPause"], "ExitButton", typeof(Button), typeof(StateTransition)).GetComponent<StateTransition>().selection = global::gameState.EditorMenu;

        foreach (GameObject root in roots)
        {
            foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                Wire(behaviour);
            }
        }
        foreach (GameObject root in roots)
        {
            Placeholders.Fill(root);
        }
        // The aim's power text shows on its backing; the pause screen's goal stars are small 3D models.
        UIGame uiGame = named["UIGame"].GetComponent<UIGame>();
        Nest(uiGame.powerTextBg, uiGame.powerText);
        foreach (GameObject star in named["UIPause"].GetComponent<UIPause>().stars)
        {
            star.AddComponent<MeshRenderer>();
        }
        SceneButtons();

        NestPanels();

        // The order Unity's script execution order gives: GameState first, the screens last.
        foreach (GameObject root in roots.Where(r => r != canvas))
        {
            root.SetActive(true);
        }
        canvas.SetActive(true);
    }

    // The scene's buttons and sliders wired to the screens' public methods, where no script of the game makes them.
    void SceneButtons()
    {
        foreach (string screenName in new[] { "UIMap", "UIEditorMenu", "UICostumes" })
        {
            SceneButton(named[screenName], "BackButton", null, -440, 860).gameObject.AddComponent<StateTransition>().selection = global::gameState.MainMenu;
        }
        SceneButton(named["UITournament"], "BackButton", null, -440, 860).gameObject.AddComponent<StateTransition>().selection = global::gameState.Map;
        UISettings settings = named["UISettings"].GetComponent<UISettings>();
        UIShop shop = named["UIShop"].GetComponent<UIShop>();
        SceneButton(named["UIMap"], "ShopButton", shop.Show, 440, 860);
        SceneButton(named["UIMap"], "SettingsButton", settings.Show, 440, 740);
        SceneButton(named["UIShop"], "CloseButton", shop.Hide);
        SceneButton(named["UISettings"], "CloseButton", settings.Hide);
        SceneButton(named["UISettings"], "ChangeNameButton", null).gameObject.AddComponent<StateTransition>().selection = global::gameState.ChangePlayerName;
        SceneButton(named["UISettings"], "SocialLinkButton", settings.Twitter);
        SceneButton(named["UISettings"], "StoreLinkButton", settings.BallKing);
        SceneButton(named["UISettings"], "CreditsButton", () => settings.CreditsButton(true));
        Label(settings.creditsHolder, "CreditsText", "Credits");
        SceneButton(settings.creditsHolder, "CloseButton", () => settings.CreditsButton(false));
        settings.batteryButton.onClick.AddListener(settings.BatteryButton);
        settings.sfxSlider.onValueChanged.AddListener(settings.OnSfxVolumeChange);
        settings.voxSlider.onValueChanged.AddListener(settings.OnVoxVolumeChange);
        settings.bgmSlider.onValueChanged.AddListener(settings.OnBgmVolumeChange);
        // The anti-aliasing slider: 0..3 is the sample count's exponent.
        Slider aa = Placeholders.Make(typeof(Slider), "AASlider", settings.transform) as Slider;
        aa.maxValue = 3f;
        aa.onValueChanged.AddListener(mainCamera.GetComponent<OnPrePostRender>().SwicthAA);

        UIMap map = named["UIMap"].GetComponent<UIMap>();
        map.UIWhatsNew.SetActive(false);
        Label(map.UIWhatsNewDialogue, "WhatsNewText", "What's New: new courses and outfits!");
        SceneButton(map.UIWhatsNewDialogue, "CloseButton", () => map.UIWhatsNew.SetActive(false));
        map.UIWhatsNewDialogue.transform.SetParent(map.UIWhatsNew.transform, false);
        GameObject tutorial = named["UIGame"].GetComponent<UIGame>().UITutorial;
        tutorial.SetActive(false);
        Label(tutorial, "TutorialText", "Press inside the circle, pull back to aim, release to shoot.");
    }

    // At _x, _y from the screen's centre: the map's and menus' buttons sit at the edges, clear of the taps on the world.
    Button SceneButton(GameObject _parent, string _name, UnityEngine.Events.UnityAction _onClick, float _x = 0, float _y = 0)
    {
        Button button = Placeholders.Make(typeof(Button), _name, _parent.transform) as Button;
        button.GetComponent<RectTransform>().anchoredPosition = new Vector2(_x, _y);
        if (_onClick != null)
        {
            button.onClick.AddListener(_onClick);
        }
        return button;
    }

    static void Label(GameObject _parent, string _name, string _text)
    {
        (Placeholders.Make(typeof(TextMeshProUGUI), _name, _parent.transform) as TextMeshProUGUI).text = _text;
    }

    GameObject Add(GameObject _root)
    {
        roots.Add(_root);
        return _root;
    }

    // Sets each null inspector field named after a scene object to that object, or to its component of the field's type.
    void Wire(MonoBehaviour _behaviour)
    {
        foreach (FieldInfo field in _behaviour.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (!named.TryGetValue(field.Name, out GameObject go) || (field.GetValue(_behaviour) as UnityEngine.Object) != null)
            {
                continue;
            }
            if (field.FieldType == typeof(GameObject))
            {
                field.SetValue(_behaviour, go);
            }
            else if (typeof(Component).IsAssignableFrom(field.FieldType))
            {
                field.SetValue(_behaviour, go.GetComponent(field.FieldType));
            }
        }
    }

    // Texts inside the panels that show and hide them (chest timers and prices, chest items), and the outfits
    // screen's button template: an inactive CostumeButton whose token badge holds its text and image.
    void NestPanels()
    {
        UIMap map = named["UIMap"].GetComponent<UIMap>();
        Nest(map.chestInfoUI, map.chestTimerText, map.chestGemsText);
        Nest(map.chestStarsProgressHolder, map.chestStarsStarsCount, map.chestStarsProgressFill);
        Nest(map.chestStarsTimerHolder, map.chestStarsTimerText, map.chestStarsGemCountText);
        Nest(map.chestFreeTimerHolder, map.chestFreeTimerText);
        UIOpenChest chest = named["UIOpenChest"].GetComponent<UIOpenChest>();
        Nest(chest.countHolder, chest.countText);
        Nest(chest.itemHolder, chest.itemImage, chest.itemCardNameText);
        Nest(chest.itemFillCountHolder, chest.itemFillCountText, chest.itemFillImage);
        Nest(chest.itemDescriptionHolder, chest.itemNameText, chest.itemCategoryText, chest.itemCountText, chest.itemFillCountHolder);
        UIChestInfo info = named["UIChestInfo"].GetComponent<UIChestInfo>();
        Nest(info.openButton, info.priceText);
        Nest(info.dialogue, info.titleText, info.timerText, info.openButton, info.adButton);
        UIShop shop = named["UIShop"].GetComponent<UIShop>();
        Nest(shop.gemHolder, shop.gemCountText);
        CostumeButton button = named["UICostumes"].GetComponent<UICostumes>().buttonTemplate;
        Nest(button.tokenHolder, button.tokenText, button.tokenImage);
        button.tokenColors = new[] { new Color(0.55f, 0.8f, 0.3f), new Color(0.25f, 0.55f, 1f), new Color(0.7f, 0.3f, 0.9f) };
        button.gameObject.SetActive(false);
    }

    static void Nest(GameObject _panel, params UnityEngine.Object[] _parts)
    {
        foreach (UnityEngine.Object part in _parts)
        {
            (part is Component c ? c.transform : ((GameObject)part).transform).SetParent(_panel.transform, false);
        }
    }
}
