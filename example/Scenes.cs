// The host's scene builders: each makes in code the objects that the engine's scene file would hold,
// with the fields and button handlers wired as the scene's inspector would.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The contest server's address, a setting: the stand-in on this machine.</summary>
    public static string ContestServerUrl = Environment.GetEnvironmentVariable("CONTEST_SERVER_URL") ?? "http://127.0.0.1:18080/api";

    /// <summary>
    /// Scene names as Main and the controllers' move buttons pass them; Host.Start copies this
    /// whole table into Engine.Scenes before building one.
    /// </summary>
    public static readonly Dictionary<string, Action> All = new Dictionary<string, Action>
    {
        ["LauncherScene"] = Launcher,
        ["StageScene"] = Stage,
        ["PlayStageScene"] = PlayStage,
        ["BattleScene"] = Battle,
        ["PlayBattleScene"] = PlayBattle,
        ["TurretScene"] = TurretScene,
        ["TankScene"] = TankScene,
    };

    // ---- helpers ----
    static GameObject Obj(string name, GameObject parent = null, bool active = true)
    {
        // The new object starts as a root at the origin and is moved under parent on the next
        // line.
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        // Objects built inactive hold back their behaviours' Awake and OnEnable until something
        // activates them, and Host commands that look for active objects skip them.
        if (!active) go.SetActive(false);
        return go;
    }
    static GameObject Panel(string name, GameObject parent, bool active = true, float width = 400, float height = 300)
    {
        var go = Obj(name, parent, active);
        // Swaps the plain transform for a RectTransform of the given size; Label, Btn and Field
        // use 200 by 40, 160 by 40 and 300 by 40.
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        return go;
    }
    static GameObject Label(string name, GameObject parent, string text = "", bool active = true)
    {
        var go = Panel(name, parent, active, 200, 40);
        go.AddComponent<Text>().text = text;
        return go;
    }
    static GameObject Btn(string name, GameObject parent, UnityAction onClick, bool active = true)
    {
        var go = Panel(name, parent, active, 160, 40);
        go.AddComponent<Image>();
        // This listener is all the click handling; Host's click command invokes onClick directly
        // after checking IsInteractable.
        go.AddComponent<Button>().onClick.AddListener(onClick);
        return go;
    }
    static InputField Field(string name, GameObject parent)
    {
        var go = Panel(name, parent, true, 300, 40);
        // Every field gets a child named "Text" holding a Text, so several objects share that name
        // and Host.ShowAll leaves these children out because their parent has an InputField.
        Label("Text", go);
        return go.AddComponent<InputField>();
    }
    static GameObject Effect(GameObject go, VISUALEFFECT effect)
    {
        // Returns the object it was given, so a call can be chained with AddComponent as the
        // Launcher does.
        go.AddComponent<AnimationController>().visualEffect = effect;
        return go;
    }
    /// <summary>
    /// Prefabs are plain objects under a holder built inactive, so their behaviours never start; an
    /// Instantiate clone copies the prefab's own active flag, which is true, and so comes out
    /// active.
    /// </summary>
    static GameObject Prefab(string name, GameObject holder) => Obj(name, holder);
    /// <summary>A scene started on its own, not from the launcher, gets the launcher's game manager.</summary>
    static void EnsureManager()
    {
        // The cast to object compares the raw reference, so a destroyed manager still held in the
        // field counts as present.
        if ((object)GameManager.manager == null) Obj("Game Manager").AddComponent<GameManager>();
    }

    // ---- LauncherScene: mode choice, team sign-in, help pages and the demo tank ----
    static void Launcher()
    {
        // The launcher always adds its own manager, without the check the other game scenes make
        // through EnsureManager.
        Obj("Game Manager").AddComponent<GameManager>();
        Obj("Main Camera");
        var subCamera = Obj("Sub Camera");
        var prefabs = Obj("Prefabs", null, false);
        var launcherGo = Obj("Launcher Controller");
        var launcher = launcherGo.AddComponent<LauncherController>();
        var canvas = Panel("Canvas", null, true, 1280, 720);

        var console = Panel("Console Area", canvas);
        // Init Controller stays a root object and reaches the console area only through this
        // field.
        var init = Obj("Init Controller").AddComponent<InitController>();
        init.consoleArea = console;

        // Title and Logo get an Image after the effect component, added to the object Effect
        // returned.
        Effect(Panel("Title", canvas), VISUALEFFECT.BLINK).AddComponent<Image>();
        Effect(Label("Press Start", canvas, "Select a mode"), VISUALEFFECT.BLINK);
        Effect(Label("Splash", canvas, "Battle TORBEMEX"), VISUALEFFECT.HIDESLOW);
        Effect(Panel("Logo", canvas), VISUALEFFECT.SHRINK).AddComponent<Image>();
        var tip = Panel("Tip", canvas, true, 160, 40);
        tip.AddComponent<Image>();
        // The CustomEventController is added while the argument is built, so the Tip button calls
        // ClickToDisable on the Tip object itself.
        tip.AddComponent<Button>().onClick.AddListener(tip.AddComponent<CustomEventController>().ClickToDisable);

        launcher.versionText = Label("Version Text", canvas);
        // The array order matches ClickModeButton's argument: 0 Stage, 1 Battle, 2 Help.
        launcher.modeButtons = new[]
        {
            Btn("Stage", canvas, () => launcher.ClickModeButton(0)),
            Btn("Battle", canvas, () => launcher.ClickModeButton(1)),
            Btn("Help", canvas, () => launcher.ClickModeButton(2)),
        };
        Btn("Exit", canvas, launcher.ClickExitButton);

        // The sign-in fields and the Start button sit under Login Area, so while it is inactive
        // Host's click and type commands can't reach them.
        var login = Effect(Panel("Login Area", canvas), VISUALEFFECT.EXPAND);
        var idInput = Field("TeamID", login);
        var keyInput = Field("TeamKey", login);
        var start = Btn("Start", login, launcher.ClickStartButton);

        // Starts hidden; Close only deactivates it, and OnlyForErrorPopup is given the same Start
        // button the launcher holds.
        var error = Effect(Panel("Error Popup", canvas, false), VISUALEFFECT.APPEARFROMTOP);
        Label("Error Message", error);
        Btn("Close", error, () => error.SetActive(false));
        error.AddComponent<OnlyForErrorPopup>().startButton = start;

        var confirm = Effect(Panel("Confirm Popup", canvas, false), VISUALEFFECT.APPEARFROMBOTTOM);
        Label("Confirm Message", confirm);
        Btn("Yes", confirm, launcher.EnterMode);
        // No closes the confirm popup and gives the Start button back, so another sign-in can be
        // tried.
        Btn("No", confirm, () => { launcher.DisableConfirmPopup(); launcher.EnableStartButton(); });

        // Built inactive, so the auth controller's Awake, OnEnable and Start wait until its object
        // is activated; baseUrl takes CONTEST_SERVER_URL when that variable is set.
        var authGo = Obj("Auth Controller", null, false);
        var auth = authGo.AddComponent<AuthController>();
        auth.launcherController = launcherGo;
        auth.idInput = idInput;
        auth.keyInput = keyInput;
        auth.errorPopup = error;
        auth.confirmPopup = confirm;
        auth.baseUrl = ContestServerUrl;

        // The play ground holding the demo tank starts inactive; the help and launcher controllers
        // both get it, the same sub camera and the same demo area.
        var playGround = Obj("Play Ground", null, false);
        var demoArea = Effect(Panel("Demo Area", canvas, false), VISUALEFFECT.APPEARFROMLEFT);
        var demoTankGo = Obj("Demo Tank", playGround);
        var demoTank = demoTankGo.AddComponent<DemoTank>();
        // The demo tank's prefabs sit in the inactive Prefabs holder made at the top of the scene.
        demoTank.missilePrefab = Prefab("Missile", prefabs);
        demoTank.smartMissilePrefab = Prefab("Smart Missile", prefabs);
        demoTank.blastPrefab = Prefab("Blast", prefabs);
        demoTank.commandInput = Field("Command", demoArea);
        demoTank.submitButton = Btn("Submit", demoArea, demoTank.ClickSubmitButton);

        var helpGo = Effect(Panel("Help Area", canvas, false), VISUALEFFECT.APPEARFROMRIGHT);
        var help = helpGo.AddComponent<HelpController>();
        help.helpArea = helpGo;
        var pages = new List<GameObject>();
        // Eleven pages named Help Page 1 to 11, stored at indices 0 to 10.
        for (int i = 1; i <= 11; i++) pages.Add(Label($"Help Page {i}", helpGo, $"Help page {i}"));
        help.helpPages = pages.ToArray();
        // The page index each tab opens: Tab 1 goes to index 0, Tab 3 to index 3 (Help Page 4),
        // Tab 5 to index 10, the last page.
        int[] tabPages = { 0, 1, 3, 8, 10 };
        var tabs = new List<GameObject>();
        for (int i = 0; i < tabPages.Length; i++)
        {
            // Copied on each pass because a C# for variable is one variable for the whole loop; a
            // lambda reading tabPages[i] would run with i at 5, past the array's end.
            int page = tabPages[i];
            tabs.Add(Btn($"Tab {i + 1}", helpGo, () => help.MoveToPage(page)));
        }
        help.selectButtons = tabs.ToArray();
        help.previousButton = Btn("Previous", helpGo, help.ClickPreviousButton);
        help.nextButton = Btn("Next", helpGo, help.ClickNextButton);
        Btn("Demo", helpGo, help.ClickDemoButton);
        help.subCamera = subCamera;
        help.demoArea = demoArea;
        help.playGround = playGround;
        help.demoTank = demoTankGo;

        // The launcher is wired last, once every object it refers to exists; BuildScene holds back
        // lifecycle calls until the builder returns, so no Awake sees these fields unset.
        launcher.subCamera = subCamera;
        launcher.demoArea = demoArea;
        launcher.playGround = playGround;
        launcher.authController = authGo;
        launcher.loginArea = login;
        launcher.startButton = start;
        launcher.errorPopup = error;
        launcher.confirmPopup = confirm;
        launcher.helpArea = helpGo;
    }

    // ---- StageScene: the signed-in user and the stage buttons ----
    static void Stage()
    {
        // Adds a manager only when the static field holds no reference at all.
        EnsureManager();
        // The network controller is built inactive, and the stage controller gets only its object.
        var network = Obj("Network Controller", null, false);
        network.AddComponent<NetworkController>();
        var stage = Obj("Stage Controller").AddComponent<StageController>();
        stage.networkController = network;
        var canvas = Panel("Canvas", null, true, 1280, 720);
        // The user area starts hidden, with its User Info label inside.
        stage.userArea = Panel("User Area", canvas, false);
        Label("User Info", stage.userArea);
        // Six buttons, Stage 0 to Stage 5; n is copied for the same capture reason as the help
        // tabs, so Stage 3 calls ClickStageButton(3).
        for (int i = 0; i <= 5; i++)
        {
            int n = i;
            Btn($"Stage {i}", canvas, () => stage.ClickStageButton(n));
        }
        Btn("Back", canvas, () => stage.ClickMoveButton("LauncherScene"));
        Btn("Full Screen", canvas, stage.ClickExpandButton);
        Btn("Exit", canvas, stage.ClickExitButton);
    }

    static Material[] TankMaterials()
    {
        // The order fixes each index, 0 Blue up to 5 Yellow; PlayStage relies on it when it fills
        // matBlue to matYellow.
        string[] colours = { "Blue", "Red", "Green", "Orange", "Skyblue", "Yellow" };
        var materials = new Material[6];
        for (int i = 0; i < 6; i++) materials[i] = new Material($"Tank {colours[i]}");
        return materials;
    }

    /// <summary>A tank model: the "tank_tower" child carries the material.</summary>
    static GameObject TankModel(string name, GameObject holder)
    {
        var tank = Prefab(name, holder);
        // Only the tank_tower child gets a renderer; the tank object itself has none.
        Obj("tank_tower", tank).AddComponent<MeshRenderer>();
        return tank;
    }

    static GameObject TankPrefab(GameObject holder)
    {
        // A tank model with a Tank behaviour, whose three projectile prefabs are made beside it in
        // the same holder.
        var tankGo = TankModel("Tank", holder);
        var tank = tankGo.AddComponent<Tank>();
        tank.missilePrefab = Prefab("Missile", holder);
        tank.smartMissilePrefab = Prefab("Smart Missile", holder);
        tank.blastPrefab = Prefab("Blast", holder);
        return tankGo;
    }

    static GameObject PlayerPanel(string name, GameObject parent, bool active = true)
    {
        var panel = Panel(name, parent, active, 250, 150);
        panel.AddComponent<Image>();
        // Each of the six rows is a Label with an Image added, so each row carries both a Text and
        // a colour.
        foreach (var child in new[] { "Player Name", "Tank Health", "Missiles", "Smart Missiles", "Turn Count", "Command Box" })
        {
            var label = Label(child, panel);
            label.AddComponent<Image>();
        }
        return panel;
    }

    static MapController MapControllerObject(GameObject holder, GameObject camera, GameObject playGround)
    {
        // The map controller is a root object; its tank prefab is a bare model without the Tank
        // behaviour that TankPrefab adds.
        var map = Obj("Map Controller").AddComponent<MapController>();
        map.mainCamera = camera;
        map.playGround = playGround;
        map.tankPrefab = TankModel("Map Tank", holder);
        map.turretPrefab = Prefab("Turret", holder);
        map.facilityPrefab = Prefab("Facility", holder);
        map.grassPrefab = Prefab("Grass", holder);
        map.waterPrefab = Prefab("Water", holder);
        map.sandPrefab = Prefab("Sand", holder);
        map.bogPrefab = Prefab("Bog", holder);
        map.treesPrefab = Prefab("Trees", holder);
        map.rocksPrefab = Prefab("Rocks", holder);
        return map;
    }

    static GameObject[] SpeedButtons(GameObject parent, Action<int> setSpeed)
    {
        var buttons = new GameObject[6];
        for (int i = 0; i < 6; i++)
        {
            int n = i;
            // Speed 0 to Speed 5 each pass their own number, copied into n as in the other button
            // loops.
            buttons[i] = Btn($"Speed {i}", parent, () => setSpeed(n));
        }
        return buttons;
    }

    // ---- PlayStageScene: one practice stage or one evaluation step ----
    static void PlayStage()
    {
        EnsureManager();
        var prefabs = Obj("Prefabs", null, false);
        var camera = Obj("Main Camera");
        var playGround = Obj("Play Ground");
        // The map controller gets the same camera and play ground as the game controller below.
        var map = MapControllerObject(prefabs, camera, playGround);
        var controllerGo = Obj("Play Stage Controller");
        var play = controllerGo.AddComponent<PlayStageController>();
        // Game Controller, Score Register and the popups start inactive, and PlayStageController
        // holds their objects.
        var gameGo = Obj("Game Controller", null, false);
        var game = gameGo.AddComponent<GameController>();
        var canvas = Panel("Canvas", null, true, 1280, 720);

        var mainScreen = Panel("Main Screen", canvas);
        Panel("Screen Background", mainScreen);
        // Three frame panels for the controller, all active at first.
        play.wholeFrame = Panel("Whole Frame", canvas);
        play.halfFrame = Panel("Half Frame", canvas);
        play.miniFrame = Panel("Mini Frame", canvas);
        play.codeEditor = Panel("Code Editor", canvas);
        // Stage name and notification start as inactive labels; the notification label is also
        // handed to the game controller.
        play.stageName = Label("Stage Name", canvas, "", false);
        play.speedButtons = SpeedButtons(canvas, play.SetSpeed);
        play.notification = Label("Notification", canvas, "", false);
        Btn("Options", canvas, play.ClickOptionButton);
        // Both panels are Labels, so each carries a Text.
        var debugging = Label("Debugging Panel", canvas);
        var bottomFrame = Label("Bottom Frame", canvas, "", false);

        play.overlay = Panel("Overlay", canvas, false);
        var popup = Panel("Popup", canvas, false);
        play.popup = popup;
        play.popupTitle = Panel("Popup Title", popup);
        play.popupTitle.AddComponent<Image>();
        // One title sprite per stage, Stage 0 Title to Stage 5 Title, matching the six stage
        // buttons of StageScene.
        play.POPUP_TITLE_IMAGES = new Sprite[6];
        for (int i = 0; i < 6; i++) play.POPUP_TITLE_IMAGES[i] = new Sprite { name = $"Stage {i} Title" };
        play.starIcons = new GameObject[3];
        // Three star panels with Images, stored in order Star 1 to Star 3.
        for (int i = 0; i < 3; i++) { play.starIcons[i] = Panel($"Star {i + 1}", popup); play.starIcons[i].AddComponent<Image>(); }
        // Index 0 is the failed image and index 1 the cleared one.
        play.resultImages = new[] { Label("Failed Image", popup, "Failed"), Label("Cleared Image", popup, "Cleared") };
        Btn("Retry", popup, play.ClickRetryButton);
        Btn("Return", popup, play.ClickReturnButton);

        play.options = Panel("Options Panel", canvas, false);
        // The popup and the options panel both have a Return button calling ClickReturnButton;
        // were both active, Host's click would take the first one found in hierarchy order.
        Btn("Resume", play.options, play.ClickResumeButton);
        Btn("Return", play.options, play.ClickReturnButton);

        var evalPopup = Panel("Eval Popup", canvas, false);
        play.evalPopup = evalPopup;
        play.evalStageList = Label("Eval Stage List", evalPopup, "", false);
        play.evalFailed = Label("Eval Failed", evalPopup, "Failed", false);
        play.evalSuccess = Label("Eval Success", evalPopup, "Success", false);
        play.evalMessage = Label("Eval Message", evalPopup, "", false);
        play.staticMessage = Label("Static Message", evalPopup, "", false);
        // Skip and Main start inactive inside the inactive Eval Popup, so Host can click them only
        // after both they and the popup are activated; ScoreRegister holds the same two objects.
        play.evalSkipButton = Btn("Skip", evalPopup, play.GoNextStage, false);
        play.evalMainButton = Btn("Main", evalPopup, play.ClickReturnButton, false);
        play.hintPopup = Panel("Hint Popup", canvas, false);
        play.socreGuide = Panel("Score Guide", canvas, false);
        // The evaluation star prefab, kept in the holder with an Image.
        play.starPrefab = Prefab("Eval Star", prefabs);
        play.starPrefab.AddComponent<Image>();

        // ScoreRegister gets the same eval message, static message and eval buttons as
        // PlayStageController, so both refer to the same objects.
        var scoreGo = Obj("Score Register", null, false);
        var score = scoreGo.AddComponent<ScoreRegister>();
        score.playStageController = controllerGo;
        score.evalMessage = play.evalMessage;
        score.staticMessage = play.staticMessage;
        score.evalSkipButton = play.evalSkipButton;
        score.evalMainButton = play.evalMainButton;

        // The controllers are linked through their GameObjects, not their components.
        play.mapController = map.gameObject;
        play.gameController = gameGo;
        play.scoreRegister = scoreGo;

        game.playStageController = controllerGo;
        game.mapController = map.gameObject;
        game.mainScreen = mainScreen;
        game.notification = play.notification;
        game.debuggingPanel = debugging;
        game.bottomFrame = bottomFrame;
        game.mainCamera = camera;
        game.playGround = playGround;
        // Built before the two lines that read its Tank behaviour, so the game controller and
        // every cloned tank share one missile prefab and one blast prefab.
        game.tankPrefab = TankPrefab(prefabs);
        // The preview tank is a model without a Tank behaviour.
        game.demoTankPrefab = TankModel("Preview Tank", prefabs);
        game.missilePrefab = game.tankPrefab.GetComponent<Tank>().missilePrefab;
        game.blastPrefab = game.tankPrefab.GetComponent<Tank>().blastPrefab;
        game.playerPanelPrefab = PlayerPanel("Player Panel", prefabs);
        // matBlue to matYellow are the same Material objects as tankMaterials[0] to [5], in
        // TankMaterials' order.
        game.tankMaterials = TankMaterials();
        game.matBlue = game.tankMaterials[0];
        game.matRed = game.tankMaterials[1];
        game.matGreen = game.tankMaterials[2];
        game.matOrange = game.tankMaterials[3];
        game.matSkyblue = game.tankMaterials[4];
        game.matYellow = game.tankMaterials[5];
    }

    // ---- BattleScene: up to six clients join team A or B ----
    static void Battle()
    {
        EnsureManager();
        var prefabs = Obj("Prefabs", null, false);
        var battle = Obj("Battle Controller").AddComponent<BattleController>();
        // As in StageScene, the network controller is inactive and reached only through this
        // field.
        var network = Obj("Network Controller", null, false);
        network.AddComponent<NetworkController>();
        var canvas = Panel("Canvas", null, true, 1280, 720);
        battle.networkController = network;
        battle.mainScreen = Panel("Main Screen", canvas);
        // The team labels sit under Main Screen, so deactivating it hides them too.
        battle.teamA = Label("Team A", battle.mainScreen, "Team A");
        battle.teamB = Label("Team B", battle.mainScreen, "Team B");
        var alert = Panel("Alert Popup", canvas, false);
        Label("Alert Message", alert);
        // OK only deactivates the alert.
        Btn("OK", alert, () => alert.SetActive(false));
        battle.alertPopup = alert;
        battle.tankPrefab = TankPrefab(prefabs);
        // The player box prefab is a Label in the inactive holder.
        battle.playerBoxPrefab = Label("Player Box", prefabs);
        // Map 1 and Map 2 pass indices 0 and 1.
        battle.mapButtons = new[] { Btn("Map 1", canvas, () => battle.ClickBattleIndex(0)), Btn("Map 2", canvas, () => battle.ClickBattleIndex(1)) };
        Btn("Back", canvas, () => battle.ClickMoveButton("LauncherScene"));
        Btn("Full Screen", canvas, battle.ClickExpandButton);
        Btn("Go", canvas, battle.ClickGoButton);
        Btn("Exit", canvas, battle.ClickExitButton);
    }

    // ---- PlayBattleScene: the battle of the tanks that joined ----
    static void PlayBattle()
    {
        EnsureManager();
        var prefabs = Obj("Prefabs", null, false);
        var camera = Obj("Main Camera");
        var map = MapControllerObject(prefabs, camera, Obj("Play Ground"));
        var controllerGo = Obj("Play Battle Controller");
        var play = controllerGo.AddComponent<PlayBattleController>();
        // The battle game controller starts inactive and is reached through play.bGameController.
        var gameGo = Obj("B Game Controller", null, false);
        var game = gameGo.AddComponent<BGameController>();
        var canvas = Panel("Canvas", null, true, 1280, 720);

        // Six inactive panels, Player Panel 1 to 6, added in order to the game controller's list
        // at indices 0 to 5.
        for (int i = 1; i <= 6; i++) game.playerPanels.Add(PlayerPanel($"Player Panel {i}", canvas, false));
        game.turretPanel0 = Label("Turret Panel A", canvas);
        game.turretPanel1 = Label("Turret Panel B", canvas);
        game.debuggingPanel = Label("Debugging Panel", canvas);
        // Six materials in TankMaterials' order, Blue at index 0.
        game.tankMaterials = TankMaterials();
        game.playBattleController = controllerGo;
        game.mapController = map.gameObject;

        play.mapController = map.gameObject;
        play.bGameController = gameGo;
        play.stageName = Label("Stage Name", canvas, "", false);
        play.speedButtons = SpeedButtons(canvas, play.SetSpeed);
        Btn("Options", canvas, play.ClickOptionButton);
        play.overlay = Panel("Overlay", canvas, false);
        play.popup = Panel("Popup", canvas, false);
        Label("Result", play.popup);
        Btn("Return", play.popup, play.ClickReturnButton);
        play.options = Panel("Options Panel", canvas, false);
        Btn("Resume", play.options, play.ClickResumeButton);
        Btn("Return", play.options, play.ClickReturnButton);
        // Both arrows are children of the popup and start inactive, so they are active in the
        // hierarchy only once they and the popup are both activated.
        play.leftArrow = Panel("Left Arrow", play.popup, false);
        play.rightArrow = Panel("Right Arrow", play.popup, false);
    }

    /// <summary>Sets a serialized field, private ones too, as the inspector does.</summary>
    public static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// Obj attaches the parent first, so the position set here is in world space even under a
    /// parent.
    /// </summary>
    public static GameObject Box(string name, string tag, Vector3 position, Vector3 scale, GameObject parent = null)
    {
        var go = Obj(name, parent);
        go.tag = tag;
        go.transform.position = position;
        go.transform.localScale = scale;
        go.AddComponent<BoxCollider>();
        return go;
    }

    /// <summary>An effect that removes itself once its particle systems have played.</summary>
    static GameObject EffectPrefab(string name, GameObject holder)
    {
        // The root carries the self-removing behaviour and two child particle systems, Sparks
        // lasting 1 s and Smoke 1.5 s.
        var effect = Prefab(name, holder);
        effect.AddComponent<ParticleSystemDestroyAfterFinished>();
        Obj("Sparks", effect).AddComponent<ParticleSystem>().duration = 1f;
        Obj("Smoke", effect).AddComponent<ParticleSystem>().duration = 1.5f;
        return effect;
    }

    static GameObject Target(string name, Vector3 position, GameObject holder, GameObject canvas)
    {
        // Each target is a 2 by 2 by 2 box tagged Target; centred at height 1, its base sits at
        // height 0, the top of the ground box.
        var target = Box(name, "Target", position, new Vector3(2, 2, 2));
        var damage = target.AddComponent<TargetDamageBehaviour>();
        // Set reaches these fields even when private; each target gets its own explosion prefab,
        // "Target 1 Explosion" for Target 1.
        Set(damage, "maxHealth", 300f);
        Set(damage, "explosionEffect", EffectPrefab($"{name} Explosion", holder));
        Set(target.AddComponent<TargetUIUpdate>(), "txtCurrentHealth", Label($"{name} Health", canvas).GetComponent<Text>());
        return target;
    }

    /// <summary>The grenade turret with its prefabs, texts, sounds and barrel animation, wired.</summary>
    static GrenadeTurretController Turret(GameObject parent, GameObject holder, GameObject canvas)
    {
        // Tower, Barrel Holder and the two spawn points nest in that order, so turning the tower
        // or the barrel holder carries the spawn points with it.
        var turretGo = Obj("Grenade Turret", parent);
        var turret = turretGo.AddComponent<GrenadeTurretController>();
        var tower = Obj("Tower", turretGo);
        // Local offsets add up: with the turret at the origin and nothing rotated, Grenade Spawn
        // sits at (0, 1.5, 1.5) and Fire Effect Spawn at (0, 1.5, 1.6).
        tower.transform.localPosition = new Vector3(0, 1, 0);
        var barrel = Obj("Barrel Holder", tower);
        barrel.transform.localPosition = new Vector3(0, 0.5f, 0);
        var spawn = Obj("Grenade Spawn", barrel);
        spawn.transform.localPosition = new Vector3(0, 0, 1.5f);
        var fireSpawn = Obj("Fire Effect Spawn", barrel);
        fireSpawn.transform.localPosition = new Vector3(0, 0, 1.6f);
        turret.transformTurretTower = tower.transform;
        turret.transformBarrelHolder = barrel.transform;
        turret.transformGrenadeSpawn = spawn.transform;
        turret.transformFireEffectSpawn = fireSpawn.transform;
        turret.useTowerRotationBoundaries = true;
        turret.towerRotationBoundary = 45;
        turret.towerRotationSpeed = 30;
        turret.barrelHolderRotationBoundaries = new Vector2(0, 60);
        turret.barrelHolderRotationSpeed = 20;
        turret.grenadePoolSize = 3;
        turret.allowGrenadePoolRollOver = true;
        turret.maxGrenadeAmmo = 8;
        turret.startGrenadeAmmo = 4;
        turret.fireFrequency = 1;

        // The grenade prefab, scaled to 0.3, with mass 1, a capsule collider and its controller,
        // kept in the inactive holder.
        var grenade = Prefab("Grenade", holder);
        grenade.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        grenade.AddComponent<Rigidbody>().mass = 1;
        grenade.AddComponent<CapsuleCollider>();
        var grenadeController = grenade.AddComponent<GrenadeController>();
        grenadeController.launchImpulseForce = 15;
        grenadeController.explosionRadius = 5;
        grenadeController.maxExplosionDamage = 250;
        grenadeController.grenadeModel = Obj("Grenade Model", grenade);
        // Grenade explosions and the turret's fire effect use separate EffectPrefab objects.
        grenadeController.explosionEffectPrefab = EffectPrefab("Explosion", holder);
        turret.grenadePrefab = grenade;
        turret.fireEffectPrefab = EffectPrefab("Fire Effect", holder);
        turret.crosshairPrefab = Prefab("Crosshair", holder);

        // The arc calculator prefab gets its marker and hit-checker prefabs through fields that
        // Set reaches even when private.
        var arc = Prefab("Arc Calculator", holder);
        var calculator = arc.AddComponent<ArcDisplayCalculator>();
        Set(calculator, "displayPrefab", Prefab("Arc Marker", holder));
        var hitChecker = Prefab("Hit Checker", holder);
        hitChecker.AddComponent<HitChecker>();
        Set(calculator, "hitCheckerPrefab", hitChecker);
        turret.arcDisplayCalculatorPrefab = arc;

        // The UI details object is a root, linked to the turret only by the field set next.
        var details = Obj("Turret UI Details").AddComponent<TurretUIDetails>();
        Set(details, "grenadeTurretController", turret);
        Set(details, "txtCurrentAmmo", Label("Ammo Text", canvas).GetComponent<Text>());
        Set(details, "txtCurrentDistanceToTarget", Label("Distance Text", canvas).GetComponent<Text>());
        Set(details, "txtCurrentFlightTime", Label("Flight Time Text", canvas).GetComponent<Text>());

        // The sound controller and AudioSource go on the turret root; the animation trigger and
        // its Animator go on the barrel holder.
        var sound = turretGo.AddComponent<TurretSoundController>();
        Set(sound, "sndFireGrenade", new AudioClip("fire grenade"));
        Set(sound, "sndEmptyTurret", new AudioClip("empty turret"));
        Set(sound, "sndReloadedTurret", new AudioClip("reloaded turret"));
        turretGo.AddComponent<AudioSource>();
        var animation = barrel.AddComponent<TurretBarrelAnimationTrigger>();
        Set(animation, "animBarrelMotion", barrel.AddComponent<Animator>());
        // Firing calls the sound and then the barrel animation, in the order added; empty and
        // reloaded each call one sound.
        turret.OnFiredGrenade.AddListener(sound.fnc_playFireSound);
        turret.OnFiredGrenade.AddListener(animation.fnc_playFireGrenadeAnim);
        turret.OnEmpty.AddListener(sound.fnc_playEmptySound);
        turret.OnReloaded.AddListener(sound.fnc_playReloadSound);
        return turret;
    }

    // ---- TurretScene: the grenade turret, keyboard driven, and two targets ----
    static void TurretScene()
    {
        // Neither this scene nor TankScene calls EnsureManager, so started from Host they run
        // without a GameManager.
        var holder = Obj("Prefabs", null, false);
        var canvas = Panel("Canvas", null, true, 1280, 720);
        // Centred at (0, -0.5, 10) with size 20 by 1 by 30, the ground's top is at height 0 and it
        // spans x from -10 to 10 and z from -5 to 25, under both targets at z 12 and 18.
        Box("Ground", "Ground", new Vector3(0, -0.5f, 10), new Vector3(20, 1, 30));
        Target("Target 1", new Vector3(0, 1, 12), holder, canvas);
        Target("Target 2", new Vector3(5, 1, 18), holder, canvas);
        // Here the turret is a root; TankScene puts the same build under the tank.
        var turret = Turret(null, holder, canvas);
        // The key input controller gets the turret only through its turretCntrl field.
        Set(Obj("Key Input Controller").AddComponent<KeyInputController>(), "turretCntrl", turret);
    }

    // ---- TankScene: the same turret on a drivable tank ----
    static void TankScene()
    {
        var holder = Obj("Prefabs", null, false);
        var canvas = Panel("Canvas", null, true, 1280, 720);
        // A 200 by 200 ground whose top is at height 0.
        Box("Ground", "Ground", new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200));
        var tank = Obj("Tank");
        var body = tank.AddComponent<Rigidbody>();
        body.mass = 10;
        body.drag = 1;
        // Freezing the Y position keeps the tank's height fixed.
        body.constraints = RigidbodyConstraints.FreezePositionY;
        var mover = tank.AddComponent<TankMover>();
        // Parented to the tank, the turret follows the tank's position and rotation.
        var turret = Turret(tank, holder, canvas);
        var input = tank.AddComponent<TankInputController>();
        // The input controller reaches the turret and the mover only through these two fields.
        Set(input, "turretCntrl", turret);
        Set(input, "tankMover", mover);
    }
}
