/*
 * Builds the three fixed scenes in code. Loader and Activation each consist of one canvas with a
 * few UI objects, which are handed to a single component. Game creates objects in dependency
 * order: camera and pooled templates, world effects, sound and cursor, phases, the HUD, the cursor
 * model, dialogues, credits, language selection, the map, tutorials and a hidden level list, and
 * last Navigation and GlobalControl, which take references made earlier. BuildMap lays out the map
 * from Map.Load and returns its group spots through an out array, which the Tutorials setup
 * indexes directly.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Puzzle.Scripts.Data.Text;
using Assets.Puzzle.Scripts.Effects;
using Assets.Puzzle.Scripts.Logic;
using Assets.Puzzle.Scripts.Menue;
using Assets.Puzzle.Scripts.Overall;
using Assets.Puzzle.Scripts.Utility;
using Assets.Puzzle.Scripts.Visual;
using Assets.Puzzle.Scripts.Visual.Base;
using Assets.Utilities.HelperComponents;
using FluffyUnderware.Curvy;
using Puzzle.Scripts.Data.Text;
using Puzzle.Scripts.Effects;
using Puzzle.Scripts.Logic;
using Puzzle.Scripts.Logic.Map;
using Puzzle.Scripts.Menue;
using Puzzle.Scripts.Menues;
using Puzzle.Scripts.Utility;
using Puzzle.Scripts.Utility.HelperComponents;
using Puzzle.Scripts.Utility.Pool;
using Puzzle.Scripts.Visual;
using Puzzle.Scripts.Visual.Base;
using Puzzle.Scripts.Visual.Dialog;
using Puzzle.Scripts.Visual.Models;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Build;
using Cursor = Puzzle.Scripts.Logic.Cursor;

namespace Host
{
    /// <summary>
    /// The scenes of the build settings, made in code as Unity's scene files would make them.
    /// </summary>
    internal static class Scenes
    {
        #region Loader

        public static void Loader()
        {
            var canvas = Go("Loader Canvas");
            canvas.AddComponent<Canvas>();
            // InitialRoutines gets the label named Loading on the canvas as its Text.
            Add<InitialRoutines>(Go("InitialRoutines"), "Text", Label("Loading", canvas.transform));
        }

        #endregion

        #region Activation

        public static void Activation()
        {
            var canvas = Go("Activation Canvas");
            canvas.AddComponent<Canvas>();
            // The key input field, the status label and the activate button are all children of
            // the same canvas. They go to GameplayAnalyticsInitialRoutines together with the
            // version string.
            var field = Ui("Key", canvas.transform, false).AddComponent<InputField>();
            Add<GameplayAnalyticsInitialRoutines>(Go("GameplayAnalyticsInitialRoutines"),
                "_version", "1.0.0",
                "_statusText", Label("Status", canvas.transform),
                "_inputField", field,
                "_activateButton", Button("Activate", canvas.transform, "Activate", false));
        }

        #endregion

        #region Game

        public static void Game()
        {
            // The camera sits 20 units above the origin and is turned 90 degrees about x. It
            // therefore looks straight down onto the y 0 plane, where levels put their tiles and
            // where Program's 'point' command aims.
            var camera = Go("Main Camera");
            camera.transform.position = new Vector3(0, 20, 0);
            camera.transform.rotation = Quaternion.Euler(90, 0, 0);
            var mainCamera = camera.AddComponent<Camera>();
            Go("EventSystem").AddComponent<EventSystem>();

            // Templates for PoolManager, kept under one parent. Each PoolData pairs a pool name
            // with its template and initial count: 4 pulses and 2 of each other kind.
            var prefabs = Go("Prefabs", null, false);
            var pulse = Go("Pulse", prefabs.transform);
            pulse.AddComponent<MeshRenderer>();
            pulse.AddComponent<Pulse>();
            var hint = Go("Tutorial Hint", prefabs.transform);
            hint.AddComponent<SpriteRenderer>();
            hint.AddComponent<Billboard>();
            var selectable = Go("Selectable PuzzleTile Cursor", prefabs.transform);
            selectable.AddComponent<SpriteRenderer>();
            Add<PoolManager>(Go("PoolManager"), "_toInstantiate", new[]
            {
                new PoolData { Name = "Pulse", Prefab = pulse, InitialNumber = 4 },
                new PoolData { Name = "Tutorial Hint", Prefab = hint, InitialNumber = 2 },
                new PoolData { Name = "Selectable PuzzleTile Cursor", Prefab = selectable, InitialNumber = 2 }
            });

            // The Area's transform is reused as the target of CameraTarget and of both energy
            // particle objects below.
            var area = Add<Area>(Go("Area"), "_range", new Vector2(10, 10));
            Add<CameraTarget>(Go("Camera Target"), "_proportion", 0.5f, "_targets", new[] { area.transform });
            Go("Field Center").AddComponent<FieldCenter>();
            var sparcles = Go("Game Field Sparcles");
            sparcles.AddComponent<ParticleSystem>();
            sparcles.AddComponent<GameFieldSparcles>();
            var distortion = Go("Distortion Wave");
            distortion.AddComponent<MeshRenderer>();
            Add<DistortionWave>(distortion, "_duration", 0.5f);
            Add<LevelAppear>(Go("Level Appear"), "_duration", 1f);
            Go("Fancy Finish").AddComponent<FancyFinish>();
            Go("Environment").AddComponent<EnvironmentManager>();
            Go("Screenshot Tool").AddComponent<ScreenshotTool>();
            Go("Linear Chain").AddComponent<LinearChain>();
            Go("Pulse Wave Manager").AddComponent<PulseWaveManager>();
            Go("Dialogue System").AddComponent<DialogueSystem>();
            Add<KeyStateObserver>(Go("Escape"), "_keyCode", KeyCode.Escape);
            Add<ChangeFontSetup>(Go("Font Setup"), "_generalFont", new Font());
            var startHint = Go("Start Hint");
            startHint.AddComponent<SpriteRenderer>();
            startHint.AddComponent<StartHint>();
            // Program.Print always reads a TextMesh, so this text is written whenever its object
            // is active and the text is new.
            Go("Start Hint Marker", startHint.transform).AddComponent<TextMesh>().text = "Start here";
            var energy = Go("Energy Particles");
            energy.AddComponent<ParticleSystem>();
            Add<EnergyParticles>(energy, "Target", area.transform);
            var energyDummy = Go("Energy Particles Dummy");
            energyDummy.AddComponent<ParticleSystem>();
            Add<EnergyParticlesDummy>(energyDummy, "Target", area.transform);
            // Kept so that Tutorials can receive the same LensDirtServiece further down.
            var lens = Add<LensDirtServiece>(Go("Lens Dirt"), "Target", new Texture2D());
            var ring = Go("Ring");
            ring.AddComponent<MeshFilter>();
            ring.AddComponent<MeshRenderer>();
            // AnimationCurve.Linear(0, 1, 1, 1) is flat, so visibility is 1 at both ends and
            // everywhere in between; the ring has radius 1, width 0.1 and 32 subdivisions.
            Add<Ring>(ring, "_radius", 1f, "_witdh", 0.1f, "_subdivisions", 32, "_visibility", AnimationCurve.Linear(0, 1, 1, 1), "_color", Color.white);
            Add<Rotation>(Go("Rotation"), "_speed", 10f, "_axis", Vector3.up);
            Add<SimpleRotation>(Go("Simple Rotation"), "_speed", 10f, "_vector", Vector3.up);
            var floating = Go("Floating Ring");
            Add<FloatingRing>(floating, "_ringTransform", Go("Ring Body", floating.transform).transform, "_shadowTransform", Go("Ring Shadow", floating.transform).transform,
                "_speed", 1f, "_range", new Vector2(0.1f, 0.2f), "_shadowMultiplier", 2f);
            var eye = Go("Eye");
            Add<Eye>(eye, "_eyeSprite", Go("Eye Sprite", eye.transform).AddComponent<SpriteRenderer>(),
                "_eyeLightSprite", Go("Eye Light", eye.transform).AddComponent<SpriteRenderer>(), "_raysSprite", Go("Rays", eye.transform).AddComponent<SpriteRenderer>());

            var effects = Go("Effects Collection");
            // Each effect object gets its ParticleSystem before its SoulEffect, and the four
            // results go to EffectsCollection under their field names.
            SoulEffect Effect(string name)
            {
                var go = Go(name, effects.transform);
                go.AddComponent<ParticleSystem>();
                return go.AddComponent<SoulEffect>();
            }
            Add<EffectsCollection>(effects, "SoulSparcleAppear", Effect("Soul Sparcle Appear"), "SoulSparcleDissolve", Effect("Soul Sparcle Dissolve"),
                "SoulAppear", Effect("Soul Appear"), "SoulDissolve", Effect("Soul Dissolve"));

            var sound = Go("Sound Manager");
            sound.AddComponent<AudioSource>();
            // Each audio source lives on its own child of the sound manager, in addition to the
            // manager's own source.
            AudioSource Source(string name) => Go(name, sound.transform).AddComponent<AudioSource>();
            Add<SoundManager>(sound, "_mainTheme", Source("Main Theme"), "_pulseTone", Source("Pulse Tone"), "_soulBreating", Source("Soul Breating"));

            // One Settings object, whose curve holds a constant 1, is handed to Cursor as both the
            // mouse settings and the gamepad settings.
            var cursorSettings = new Cursor.Settings();
            Set(cursorSettings, "_proportion", AnimationCurve.Linear(0, 1, 1, 1));
            var cursor = Add<Cursor>(Go("Cursor"), "_range", 3f, "_mouseSettings", cursorSettings, "_gamepadSettings", cursorSettings);

            // phases and backgrounds
            var introPhase = Go("Intro Phase", null, false);
            introPhase.AddComponent<Intro>();
            Animator(introPhase, ("Play", null, 1.5f, "Finished"));
            var basicPhase = Go("Basic Phase");
            basicPhase.AddComponent<SpriteRenderer>();
            basicPhase.AddComponent<BackgroundDeco>();
            var universalPhase = Go("Universal Phase", null, false);
            var undefinedPhase = Go("Undefined Phase", null, false);
            var mixedPhase = Go("Mixed Phase", null, false);
            var phaseBlendGo = Go("Phase Blend");
            var black = Go("Black Particles", phaseBlendGo.transform).AddComponent<ParticleSystem>();
            Animator(phaseBlendGo, ("Play", null, 0.2f, "EmitParticles"), ("Play", null, 0.3f, "Switch"));
            // PhaseBlend receives all four phase objects and the particle system on its own child.
            // The same PhaseBlend is later passed to the map and to Tutorials.
            var phaseBlend = Add<PhaseBlend>(phaseBlendGo, "_basic", basicPhase, "_universal", universalPhase, "_undefined", undefinedPhase, "_mixed", mixedPhase, "_blackPartciles", black);
            // One material object, passed as this same reference to both the map and Tutorials.
            var mightyEye = new Material();

            // the in-game HUD
            var hudCanvas = Ui("HUD Canvas", null);
            // The HUD, dialogue and map canvases use the main camera as their world camera; the
            // credits and language canvases are given none.
            hudCanvas.AddComponent<Canvas>().worldCamera = mainCamera;
            var inGameHud = Ui("In Game HUD", hudCanvas.transform);
            var turnDisplay = Add<TurnDisplay>(Ui("Turn Display", inGameHud.transform), "_text", Label("Moves", inGameHud.transform));
            var leftPanel = Ui("Left Panel", inGameHud.transform);
            // Placed at (100, 540) with a size of 200 by 400 before LeftMenuePanel is added.
            leftPanel.transform.position = new Vector3(100, 540, 0);
            ((RectTransform)leftPanel.transform).sizeDelta = new Vector2(200, 400);
            leftPanel.AddComponent<LeftMenuePanel>();
            var mapButton = Button("Map Button", leftPanel.transform, "Map");
            var hintButton = Button("Hint Button", leftPanel.transform, "Hint");
            var tutorialButton = Button("Tutorial Button", leftPanel.transform, "Tutorial");
            mapButton.gameObject.AddComponent<ButtonHoverEffect>();
            // HeadUpDisplay collects the turn display, the three panel buttons and the panel
            // itself.
            Add<HeadUpDisplay>(inGameHud, "_turnDisplay", turnDisplay, "_levelSelectionButton", mapButton, "_hintButton", hintButton, "_tutorialRepeatButton", tutorialButton, "_leftPanel", leftPanel);
            var progress = Ui("Progress", inGameHud.transform);
            // Each target soul uses its own transform as its target position.
            ProgressTargetSoul TargetSoul(string name)
            {
                var go = Image(name, progress.transform, false).gameObject;
                return Add<ProgressTargetSoul>(go, "_targetPosition", go.transform);
            }
            Image Bar(string name) => Image(name, progress.transform);
            // Two progress parts, 0 and 1, each with its own bar, required-score label and target
            // soul, in addition to the overall bar and the raw and computed score labels.
            Add<MathProgressDisplay>(progress, "_progressbar", Bar("Progress Bar"), "_rawScore", Label("Raw Score", progress.transform),
                "_computedScore", Label("Score", progress.transform), "_progressbarPart0", Bar("Progress Bar 0"), "_requiredScore0", Label("Required Score 0", progress.transform),
                "_progressTargetSoul0", TargetSoul("Target Soul 0"), "_progressbarPart1", Bar("Progress Bar 1"), "_requiredScore1", Label("Required Score 1", progress.transform),
                "_progressTargetSoul1", TargetSoul("Target Soul 1"));
            Image("Multiplier Dot", progress.transform).gameObject.AddComponent<MultiplierDotBehaviour>();
            var lastSparcle = Go("Last Energy Sparcle").AddComponent<ParticleSystem>();
            // ScoreManager gets the progress object itself, whose MathProgressDisplay is added
            // just above.
            Add<ScoreManager>(Go("Score Manager"), "_lastEnergySparcle", lastSparcle, "_progressDisplayGameObject", progress);
            // Made here under the in-game HUD but used only further down, where it is handed to
            // Tutorials.
            var skipMarker = Label("Skip Tutorial", inGameHud.transform, "Right click to skip", false).gameObject;

            // the cursor's model
            var cursorModel = Ui("Cursor Model", hudCanvas.transform);
            Image Part(string name) => Image(name, cursorModel.transform);
            ParticleSystem Particles(string name) => Go(name, cursorModel.transform).AddComponent<ParticleSystem>();
            var mousePointer = Image("Mouse Pointer", cursorModel.transform).gameObject;
            // Every part of the cursor model, whether image, text or particle system, is a child
            // of Cursor Model on the HUD canvas.
            Add<CursorModel>(cursorModel, "_fractionImage", Part("Fraction"), "_movementDirectionImage", Part("Movement Direction"),
                "_numberOfChnagesText", Label("Number Of Changes", cursorModel.transform), "_selectionProgressImage", Part("Selection Progress"),
                "_mouseCursor", Ui("Mouse Cursor", cursorModel.transform), "_mousePointer", mousePointer, "_fullView", Ui("Full View", cursorModel.transform),
                "_fractionChargeEffect", Particles("Fraction Charge"), "_energyLooseEffect", Particles("Energy Loose"), "_sparcle", Part("Sparcle"), "_ring", Part("Ring Image"));

            // dialogues
            var dialogCanvas = Ui("Dialog Canvas", null);
            dialogCanvas.AddComponent<Canvas>().worldCamera = mainCamera;
            Image("Menue Cursor", dialogCanvas.transform).gameObject.AddComponent<MenueCursor>();
            var balloon = Ui("Speech Balloon", dialogCanvas.transform);
            Animator(balloon);
            Label("Speech", balloon.transform);
            balloon.AddComponent<SpeechBalloon>();
            var description = Ui("Description Panel", dialogCanvas.transform);
            Animator(description);
            var panel = Ui("Panel", description.transform);
            var presets = panel.AddComponent<RectTransformPresets>();
            var center = new Vector2(0.5f, 0.5f);
            // Five presets, for y values 1, 0.75, 0.5, 0.25 and 0, each built from the points (0,
            // y) and (1, y) and the centre (0.5, 0.5).
            presets.Presets.AddRange(new[] { 1f, 0.75f, 0.5f, 0.25f, 0f }.Select(y => new RectTransformPresets.Preset(new Vector2(0, y), new Vector2(1, y), center)));
            Label("Description", panel.transform);
            Add<DescriptionPanel>(description, "_panel", panel.transform);
            var choices = Ui("Choice Panel", dialogCanvas.transform);
            Animator(choices);
            var outline = Ui("Choice Outline", choices.transform);
            outline.AddComponent<ChoiceOutline>();
            Animator(outline, ("ResetVisibility", true, 0.05f, "BeginHide"), ("ResetVisibility", true, 0.1f, "HideComplete"), ("ResetVisibility", true, 0.2f, "ShowComplete"),
                ("Visible", false, 0.1f, "PermanentHidden"));
            var lines = Ui("Choices", choices.transform);
            var line = Label("Choice", lines.transform);
            line.gameObject.AddComponent<EventTrigger>();
            // ChoicePanel gets the outline's Animator component and the single choice label, which
            // carries an EventTrigger for pointer events.
            Add<ChoicePanel>(choices, "_outlineAnimator", outline.GetComponent<Animator>(), "_textLine", line);

            // credits and language selection
            var creditsCanvas = Ui("Credits Canvas", null);
            creditsCanvas.AddComponent<Canvas>();
            // Each text of a section becomes its own label named Credits on the credits canvas, so
            // every section is an array of labels.
            Text[] Section(params string[] texts) => texts.Select(t => Label("Credits", creditsCanvas.transform, t, false)).ToArray();
            Add<Credits>(creditsCanvas, "_background", Image("Credits Background", creditsCanvas.transform, false), "_textColor", Color.white,
                "_gameByText", Section("A game by the developers of Program"), "_translatorsText", Section("Translations by the developers of Program"),
                "_specialThanksText", Section("Special thanks to every tester"), "_additionalThanksText", Section("Thanks to our families"),
                "_playerThanksText", Section("Thank you for playing"), "_versionText", Label("Credits Version", creditsCanvas.transform, "", false));
            var languageCanvas = Ui("Language Canvas", null);
            languageCanvas.AddComponent<Canvas>();
            var content = Ui("Languages", languageCanvas.transform, false);
            var cancel = Button("Cancel", languageCanvas.transform, "Cancel", false);
            var languageBackground = Image("Language Background", languageCanvas.transform, false);
            var languageSelection = Add<LanguageSelection>(languageCanvas, "_background", languageBackground,
                "_content", content, "_cancelButton", cancel.gameObject);
            // Cancel calls LanguageSelection.Cancel. Each language button calls Select with its
            // own language name, since the foreach variable is captured fresh on each iteration.
            cancel.onClick.AddListener(languageSelection.Cancel);
            foreach (var language in Languages())
                Button(language, content.transform, language).onClick.AddListener(() => languageSelection.Select(language));
            // The title label under the background gets a LocalisedText with that key.
            Add<LocalisedText>(Label("Language Title", languageBackground.transform).gameObject, "_key", "mm_Op_1.3");

            // the map
            var mapCanvas = Ui("Map Canvas", null);
            mapCanvas.AddComponent<Canvas>().worldCamera = mainCamera;
            var mapHud = Ui("Map HUD", mapCanvas.transform, false);
            var leaveButton = Button("Leave", Ui("Leave Panel", mapHud.transform).transform, "Back");
            Add<MapHeadUpDisplay>(mapHud, "_leaveTheMapButton", leaveButton, "_numberOfSoulsText", Label("Souls", mapHud.transform));
            // BuildMap fills groupSpots, which the Tutorials setup below indexes.
            BuildMap(mapCanvas.transform, phaseBlend, mightyEye, out var groupSpots);

            // tutorials
            var tutorials = Go("Tutorials");
            // Empty transforms under Tutorials that serve only as positions.
            Transform Spot(string name) => Go(name, tutorials.transform).transform;
            var dummy = Ui("Cursor Dummy", hudCanvas.transform, false);
            Animator(dummy, ("Show", null, 0.1f, "ResetNumberOfChanges"), ("ShowWithSmallProgress", null, 0.1f, "ResetNumberOfChanges"),
                ("ProgressBriefing", null, 1f, "ProgressBriefingIsDone"), ("ChargeBriefing", null, 0.5f, "IncreaseNumberOfChanges"), ("ChargeBriefing", null, 1f, "ChargeBriefingIsDone"));
            Add<CursorDummy>(dummy, "_numberOfChangesText", Label("Dummy Changes", dummy.transform));
            var soul = Image("Soul", hudCanvas.transform, false).gameObject;
            Add<SoulLight>(soul, "_speed", 1f, "_minAlpha", 0.5f, "_maxAlpha", 1f, "_alphaSwitchSpeed", 1f);
            var soulRise = Go("Soul Rise", null, false);
            Add<SoulRise>(soulRise, "_soul", soul);
            Animator(soulRise);
            var whiteSoulShard = Image("White Soul Shard", hudCanvas.transform, false);
            var hintDummy = Button("Hint Dummy", hudCanvas.transform, "Hint", false).gameObject;
            var nextLevelMarker = Ui("Next Level Marker", mapCanvas.transform, false);
            // groupSpots indexes 0 to 7 are used, so Map.Load must give at least eight groups, or
            // this throws IndexOutOfRangeException. Group 0 is the first set, groups 1, 2 and 4
            // form the second sets, and groups 3, 5, 6 and 7 the last sets; group 7 is also the
            // final level group spot.
            Add<Tutorials>(tutorials, "_score0Position", Spot("Score 0"), "_score1Position", Spot("Score 1"), "_cursorDummy", dummy.GetComponent<CursorDummy>(),
                "_whiteSoulShard", whiteSoulShard, "_lensDirtServiece", lens,
                "_hintButtonCenter", Spot("Hint Center"), "_tutorialRepeatButtonCenter", Spot("Tutorial Center"), "_hintDummyButton", hintDummy,
                "_tutorialRepeatButtonButton", Button("Tutorial Dummy", hudCanvas.transform, "Tutorial", false).gameObject, "_rawScoreSumPos", Spot("Raw Score Sum"), "_rawScoreMultiplierPos", Spot("Raw Score Multiplier"),
                "_movesPos", new[] { Spot("Moves 0"), Spot("Moves 1") }, "_coulCounterCenter", Spot("Soul Counter"),
                "_firstSet", groupSpots[0].gameObject, "_secondSets", new[] { groupSpots[1].gameObject, groupSpots[2].gameObject, groupSpots[4].gameObject },
                "_lastSets", new[] { groupSpots[3].gameObject, groupSpots[5].gameObject, groupSpots[6].gameObject, groupSpots[7].gameObject },
                "_nextLevelMarker", nextLevelMarker, "_soulRise", soulRise, "_soul", soul, "_phaseBlend", phaseBlend, "_mightyEyeMaterial", mightyEye,
                "_inGameHud", inGameHud, "_finalLevelGroupSpotButton", groupSpots[7], "_skipTutorialMarker", skipMarker);

            // the old level list, hidden
            var levelSelection = Go("Level Selection", null, false);
            // The level button template sits under its own parent object, and LevelSelection
            // receives it together with the scroll container.
            var levelButton = Button("Level Button", Go("Level Button Prefab", levelSelection.transform, false).transform, "Level");
            var scroll = Ui("Level Scroll", levelSelection.transform);
            scroll.AddComponent<MoveScrollRect>();
            Add<LevelSelection>(levelSelection, "_levelButtonPrefab", levelButton.gameObject, "_buttonsContainer", scroll);

            // Navigation gets the intro and basic phases separately and the other three phases as
            // one array.
            Add<Navigation>(Go("Navigation"), "_introPhase", introPhase, "_basicPhase", basicPhase, "_otherPhases", new[] { universalPhase, undefinedPhase, mixedPhase },
                "_inGameHud", inGameHud);
            // Added last, after every object it refers to exists, with logging on from Warning
            // level and achievements on.
            Add<GlobalControl>(Go("Global Control"), "_inGameHud", inGameHud, "_mapHud", mapHud, "_versionText", Label("Version", hudCanvas.transform),
                "_mainCamera", mainCamera, "_enableLogging", true, "_logType", LogType.Warning, "_enableAchievements", true);
        }

        /// <summary>The languages of the string table, for the language buttons.</summary>
        private static IEnumerable<string> Languages()
        {
            // If the string table asset is missing, no language buttons are made. Otherwise every
            // top-level key of the JSON object is taken as a language name, and a top-level value
            // that is not an object makes the cast throw.
            var table = Resources.Load<TextAsset>("Text/stringTable");
            return table == null ? new string[0] : ((Dictionary<string, object>)MiniJSON.Json.Deserialize(table.text)).Keys;
        }

        /// <summary>The map: a spot for each level group of map.json and a spot for each of its levels.</summary>
        private static Map BuildMap(Transform canvas, PhaseBlend phaseBlend, Material mightyEye, out LevelGroupSpotButton[] groupSpots)
        {
            // Builds the map under the given canvas: a group spot and a row of level spots for
            // each group, a spline and its walkers, one category spot, the model's connection
            // images and the markers. Map is added last, because it refers to all of these.
            var go = Ui("Map", canvas);
            // Map.Load supplies the groups, each with its id, required souls and level names, as
            // well as the category names used below.
            var overview = Map.Load();
            var groupsRoot = Ui("Level Groups", go.transform);
            var levelsRoot = Ui("Levels", go.transform);
            var spline = Ui("Levels Spline", go.transform).AddComponent<CurvyUISpline>();
            Ui("Spline Start", spline.transform);
            // The spline runs from its start child at the origin to its end child 400 units along
            // x.
            Ui("Spline End", spline.transform).transform.localPosition = new Vector3(400, 0, 0);
            var splineLine = Ui("Spline Line", go.transform);
            splineLine.AddComponent<LineRenderer>();
            // The line renderer samples 8 points over the whole spline, from 0 to 1.
            Add<CurvyLineRenderer>(splineLine, "_spline", spline, "_pointsNumber", 8, "_start", 0f, "_end", 1f, "_width", 1f);
            // The UI walker is given position 0.5 on the spline and the world walker 0.25.
            Add<CurvyUiSplineWalker>(Ui("Spline Walker", go.transform), "_spline", spline, "_position", 0.5f);
            Add<CurvySplineWalker>(Go("World Spline Walker", go.transform), "_spline", spline, "_position", 0.25f);
            // One spot per group in Map.Load's order, returned to the caller through groupSpots.
            groupSpots = new LevelGroupSpotButton[overview.Groups.Count];
            for (var i = 0; i < overview.Groups.Count; i++)
            {
                var group = overview.Groups[i];
                var spot = Button("Group " + group.Id, groupsRoot.transform);
                // Four group spots per row, 200 apart, with rows 300 apart: group 5 (i = 5) lands
                // at (400, 600).
                spot.transform.localPosition = new Vector3(200 + 200 * (i % 4), 300 + 300 * (i / 4), 0);
                Label("Required Souls " + group.Id, spot.transform, group.RequiredSouls.ToString());
                // Position spreads the groups along the spline in eighths: group 5 gets 0.625.
                groupSpots[i] = Add<LevelGroupSpotButton>(spot.gameObject, "CategoryIdx", i, "Name", group.Id, "CurvyUiSpline", spline, "Position", i / 8f,
                    "DisabledSprite", new Sprite(), "EnabledSprite", new Sprite(), "EnabledCompletedSprite", new Sprite());
                var levels = Ui(group.Id, levelsRoot.transform);
                for (var j = 0; j < group.Levels.Count; j++)
                {
                    var level = Button("Level " + group.Levels[j], levels.transform);
                    // The levels of a group sit in one row at height 800, 250 apart: the third
                    // level (j = 2) is at x 800.
                    level.transform.localPosition = new Vector3(300 + 250 * j, 800, 0);
                    Image Soul(string name) => Image(name, level.transform, false);
                    // Each level spot has two soul images and two sparcle images, matching its
                    // MaxNumberOfSouls of 2, and is given its group and level indexes.
                    Add<LevelSpotButton>(level.gameObject, "_souls", new[] { Soul("Soul 0"), Soul("Soul 1") }, "_soulSparcles", new[] { Soul("Sparcle 0"), Soul("Sparcle 1") },
                        "CategoryIdx", i, "LevelIdx", j, "LevelName", group.Levels[j], "MaxNumberOfSouls", 2);
                }
            }
            var cathegory = Button("Cathegory Spot", go.transform);
            // Only one category spot is made, for the first category name, or for null when there
            // is none.
            Add<CathegorySpotButton>(cathegory.gameObject, "Idx", 0, "CathegoryName", overview.Cathegories.FirstOrDefault());
            var model = Ui("Map Model", go.transform);
            Animator(model, ("Show", null, 0.5f, "AppearAnimationFinished"), ("Hide", null, 0.5f, "HideAnimationFinished"));
            Image Line(string name) => Image(name, model.transform);
            // MapModel gets one image for each of its _X_to_Y fields, named the same way.
            Add<MapModel>(model, "_00_to_01", Line("00-01"), "_00_to_1A0", Line("00-1A0"), "_00_to_1B0", Line("00-1B0"), "_1A0_to_1A1", Line("1A0-1A1"),
                "_1B0_to_1B1", Line("1B0-1B1"), "_1A0_to_20", Line("1A0-20"), "_1B0_to_20", Line("1B0-20"), "_01_to_21", Line("01-21"),
                "_20_to_21", Line("20-21"), "_1A1_to_21", Line("1A1-21"), "_1B1_to_21", Line("1B1-21"));
            var selectCathegory = Animator(Ui("Select Cathegory Marker", go.transform));
            var selectedLevel = Animator(Ui("Selected Level Marker", go.transform));
            // Map receives the two roots, the spline, the phase blend, the four markers and the
            // shared material, all made above.
            return Add<Map>(go, "_levelGroupsRoot", groupsRoot, "_levelsRoot", levelsRoot, "_levelsSpline", spline, "_phaseBlend", phaseBlend,
                "_selectedCathegoryMarker", Ui("Selected Cathegory Marker", go.transform), "_selectCathegoryMarker", selectCathegory,
                "_selectedLevelMarker", selectedLevel, "_nextLevelToPlayMarker", Ui("Next Level To Play Marker", go.transform), "_mightyEyeMaterial", mightyEye);
        }

        #endregion
    }
}
