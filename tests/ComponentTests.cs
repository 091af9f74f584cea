/*
 * Drives gameplay components and UI views frame by frame through the engine loop, checking their
 * positions, angles, counters and events. Shared helpers install the input manager, set the four
 * virtual stick axes, build the car with its managers, and make rigidbodies that colliders can
 * see. Small nested viewers expose protected grid calls. Services come from ContainerManager and
 * input from static CrossPlatformInputManager and Input state, so each test sets up what it uses.
 * Dispose clears the static back-button handler before the base teardown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI;
using Common.AccelerationSystem;
using Common.Components;
using Common.Control;
using Common.Control.Strategy;
using Common.DamageSystem;
using Common.Economics;
using Common.FSM;
using Common.GUI;
using Container;
using Data.Records;
using Units.Cars;
using Units.Obstacles;
using Units.Zombies;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityLibrary.Debugging;
using UnityStandardAssets.CrossPlatformInput;
using ValviLix.UnityDatabase;
using Xunit;
using Zombies.Application.Install.States;
using Zombies.UI;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public sealed class ComponentTests : GameTest
    {
        public override void Dispose()
        {
            // OnBackButtonClicked is static. Without this, a handler left by the back-button test
            // would be called in later tests.
            NativeWindowView.OnBackButtonClicked = null;
            base.Dispose();
        }

        /// <summary>
        /// Enters CreateInputStrategyState directly. The strategy it applies first is a
        /// VirtualJoystickStrategy, which the joystick test casts to.
        /// </summary>
        private static InputManager InstallInput()
        {
            ((IState)new CreateInputStrategyState()).OnEnterState();
            return ContainerManager.Get<InputManager>();
        }

        private static void Axes(float lx, float ly, float rx, float ry)
        {
            CrossPlatformInputManager.SetAxis(InputManager.LEFT_HORIZONTAL_AXIS_NAME, lx);
            CrossPlatformInputManager.SetAxis(InputManager.LEFT_VERTICAL_AXIS_NAME, ly);
            CrossPlatformInputManager.SetAxis(InputManager.RIGHT_HORIZONTAL_AXIS_NAME, rx);
            CrossPlatformInputManager.SetAxis(InputManager.RIGHT_VERTICAL_AXIS_NAME, ry);
        }

        /// <summary>
        /// Passes when the two vectors differ by less than 0.001 units. The actual value serves as
        /// the failure message.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, actual.ToString());

        private static T New<T>() where T : Component => new GameObject().AddComponent<T>();

        /// <summary>
        /// DeltaAngle from 0 maps eulerAngles.y into -180..180, so a turn of -8 degrees reads as -8
        /// rather than 352.
        /// </summary>
        private static float Yaw(Component c) => Mathf.DeltaAngle(0f, c.transform.eulerAngles.y);

        /// <summary>The car as LevelInstaller builds it.</summary>
        internal static CarController Car(out CarModel model, out CarView view)
        {
            ContainerManager.AddOrReplace<IDisplayer>(new Displayer());
            ContainerManager.AddOrReplace(new DestroyableManager());
            ContainerManager.AddOrReplace(new AccelerationManager());
            ContainerManager.AddOrReplace(new AIManager());
            model = Database.RuntimeInstance.GetRecord<CarRecord>(1).CarModel.Clone();
            view = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Car")).GetComponent<CarView>();
            var car = new CarController(model, view);
            ContainerManager.Get<DestroyableManager>().RegisterDestroyable(car, view.transform);
            ContainerManager.Get<AccelerationManager>().RegisterAccelerationController(car, view.transform);
            ContainerManager.Get<AIManager>().RegisterTarget(car);
            return car;
        }

        private static Rigidbody Body(Vector3 position, Vector3 velocity)
        {
            var body = New<Rigidbody>();
            // The collider lets triggers and walls detect the body. The velocity is set directly
            // rather than reached by force.
            body.gameObject.AddComponent<Collider>();
            body.transform.position = position;
            body.velocity = velocity;
            return body;
        }

        private static void Press(KeyCode key)
        {
            // The key is held for one 0.05 s frame and released for another, so each call is a
            // single press spanning 0.1 s.
            Input.SetKey(key, true);
            EngineLoop.Step(0.05f);
            Input.SetKey(key, false);
            EngineLoop.Step(0.05f);
        }

        /// <summary>
        /// Counts DoUpdate polls and Dispose calls, so the test can see when InputManager stops
        /// polling a replaced strategy.
        /// </summary>
        private sealed class Probe : IControlStrategy
        {
            public int Polls, Disposals;
            public event Action LeftButtonDown, RightButtonDown, AltLeftButtonDown, AltRightButtonDown;
            public event Action<Vector2> LeftManipulatorDirectionChanged, RightManipulatorDirectionChanged;
            public void DoUpdate() => Polls++;
            public void Dispose() => Disposals++;
        }

        private sealed class Panel : BaseViewer
        {
        }

        private sealed class Grid : BaseViewerWithViewers<Text>
        {
            public void Make(int count) => CreateViewers(count);
        }

        /// <summary>
        /// After the base Show, one viewer is made per whole unit of the currency's Current,
        /// truncated by the int cast. A Current of 3 gives three viewers.
        /// </summary>
        private sealed class CurrencyGrid : BaseTargetViewerWithViewers<ICurrency, Text>
        {
            public override void Show(ICurrency target)
            {
                base.Show(target);
                CreateViewers((int)target.Current);
            }
        }

        [Fact]
        public void InputManagerPollsTheJoystickThenTheKeyboard()
        {
            var input = InstallInput();
            var joystick = (VirtualJoystickStrategy)input.GetStrategy();
            Vector2 left = default, right = default;
            int altDowns = 0, altUps = 0;
            joystick.LeftManipulatorDirectionChanged += v => left = v;
            joystick.RightManipulatorDirectionChanged += v => right = v;
            joystick.AltLeftButtonDown += () => altDowns++;
            joystick.AltLeftButtonUp += () => altUps++;
            // Left stick (0.5, 1), right stick (0, -1). The alt-left button is held through one
            // 0.2 s step and released in the next, which the counts below see as two down events
            // and one up event.
            Axes(0.5f, 1f, 0f, -1f);
            CrossPlatformInputManager.SetButtonDown(InputManager.ALT_LEFT_BUTTON_NAME);
            Step(0.2f);
            CrossPlatformInputManager.SetButtonUp(InputManager.ALT_LEFT_BUTTON_NAME);
            Step(0.2f);
            Assert.True(left == new Vector2(0.5f, 1f) && right == new Vector2(0f, -1f));
            Assert.Equal(2, altDowns);
            Assert.Equal(1, altUps);

            // A new strategy disposes the old one, which is polled no more.
            var probe = new Probe();
            var changes = new List<IControlStrategy>();
            input.StrategyChanged += () => changes.Add(input.GetStrategy());
            // The probe is polled during its 0.1 s step, then disposed once when the keyboard
            // replaces it. StrategyChanged reports each new strategy in order.
            input.ApplyStrategy(probe);
            Step(0.1f);
            var keyboard = new KeyboardStrategy();
            input.ApplyStrategy(keyboard);
            Assert.Equal(new IControlStrategy[] { probe, keyboard }, changes);
            Assert.Equal(1, probe.Disposals);

            keyboard.LeftManipulatorDirectionChanged += v => left = v;
            keyboard.RightManipulatorDirectionChanged += v => right = v;
            // A and D cancel each other, leaving W as straight up on the left stick. The right
            // stick takes the raw mouse position, (120, 340).
            Input.SetKey(KeyCode.W, true);
            Input.SetKey(KeyCode.D, true);
            Input.SetKey(KeyCode.A, true);
            Input.SetMousePosition(new Vector3(120f, 340f));
            Step(0.1f);
            Assert.True(left == Vector2.up && right == new Vector2(120f, 340f));
            // One poll in all shows that the disposed probe was not polled during the keyboard's
            // step.
            Assert.Equal(1, probe.Polls);
        }

        [Fact]
        public void TheCarSteersBySpeedAndItsFreedTailCoasts()
        {
            InstallInput();
            var car = Car(out _, out var view);

            // Turn per frame: TurnRate * speed * dt * 40 = 1 * 5 * 0.1 * 40 = 20 degrees.
            Axes(0f, 1f, 1f, 0f);
            Step(0.1f);
            Assert.Equal(20f, Yaw(view), 2);

            // Without a target the tail coasts on at the car's top speed.
            var tail = view.GetTail().transform.position;
            car.RemoveTail();
            Step(1f);
            // The tail position was captured before RemoveTail. It moves 15 units a second for 1
            // s, so 15 units along world forward.
            Near(tail + Vector3.forward * 15f, view.GetTail().transform.position);
        }

        [Fact]
        public void MoveAndRotateComponentsFollowTheSticksAndButtons()
        {
            InstallInput();
            var mover = Body(Vector3.zero, Vector3.zero);
            // AccelerationModel(4f) sets the mover's speed. When reversing below, its velocity is
            // forward * -4.
            mover.gameObject.AddComponent<MoveComponent>().Init(mover, new AccelerationModel(4f), Vector2.zero);
            var rotator = New<RotateComponent>();
            rotator.Init(2f);
            var limited = New<LimitedRotateComponent>();
            limited.Init(2f);

            // 2 * 0.1 * 40 = 8 degrees a frame; the limited one steers only with the move stick off centre.
            Axes(0f, 0f, 1f, 0f);
            Step(0.1f);
            Assert.Equal(8f, Yaw(rotator), 2);
            Assert.Equal(0f, Yaw(limited), 2);

            // Reversing mirrors the limited steer and drives the body backward.
            Axes(0f, -1f, 1f, 0f);
            Step(0.1f);
            Assert.Equal(16f, Yaw(rotator), 2);
            // The rotator keeps turning right, 8 + 8 = 16 degrees. The limited one turns the
            // mirrored way, to -8.
            Assert.Equal(-8f, Yaw(limited), 2);
            Near(mover.transform.forward * -4f, mover.velocity);

            Axes(0f, 0f, 0f, 0f);
            // Holding the left button with both sticks centred brings the rotator back to 0
            // degrees.
            CrossPlatformInputManager.SetButtonDown(InputManager.LEFT_BUTTON_NAME);
            Step(0.2f);
            Assert.Equal(0f, Yaw(rotator), 2);

            rotator.Deinit();
            Step(0.1f);
            Assert.Equal(0f, Yaw(rotator), 2);
        }

        [Fact]
        public void FollowersForcesAndTiltsTrackTheirTargets()
        {
            var target = new GameObject("target").transform;
            target.position = new Vector3(10f, 0f, 0f);
            var copier = New<SimpleFollowComponent>();
            copier.Init(target, null);
            var chaser = New<ComplexFollowComponent>();
            chaser.Init(target, null, 5f, 180f);
            var pushed = New<DirectedForceComponent>();
            // A model of 3 on direction (0, 0, 2) gives a speed of 3 * 2 = 6. Over the 0.5 s of
            // turning below, that moves the body 3 units along z.
            pushed.Init(new AccelerationModel(3f), new Vector3(0f, 0f, 2f));
            var spinner = New<Rotate>();

            var tilt = Create<TiltOnRotationComponent>("tilt", target);
            tilt.gameObject.SetActive(true);
            var trail = Create<TrailComponent>("trail");
            Set(trail, "carTransform", target);
            trail.gameObject.SetActive(true);

            // The target turns 5 degrees a frame for half a second, then holds still.
            for (var i = 0; i < 5; i++)
            {
                target.Rotate(0f, 5f, 0f);
                EngineLoop.Step(0.1f);
            }
            // After half a second the copier sits on the target, and tilt and trail have moved
            // away from rest while the target turns. The spinner has turned 50 degrees, 100 a
            // second.
            Near(target.position, copier.transform.position);
            Assert.True(tilt.transform.localEulerAngles.z > 1f);
            Assert.True(trail.transform.localPosition.y > 1f);
            Near(new Vector3(0f, 0f, 3f), pushed.transform.position);
            Assert.Equal(50f, spinner.transform.eulerAngles.y, 2);

            // Three still seconds later the chaser has reached the target from 10 units away, and
            // tilt and trail have settled back to rest.
            Step(3f);
            Assert.True((chaser.transform.position - target.position).sqrMagnitude < 1f);
            Assert.True(Mathf.Abs(Mathf.DeltaAngle(0f, tilt.transform.localEulerAngles.z)) < 0.5f);
            Assert.True(trail.transform.localPosition.y < 0.01f);

            // Deinit stops the push: the body's velocity is zero after the next step.
            pushed.Deinit();
            Step(0.2f);
            Assert.Equal(Vector3.zero, pushed.GetComponent<Rigidbody>().velocity);
        }

        [Fact]
        public void TheCarHurtsZombiesAndIsHurtAndSlowedOnContact()
        {
            // The zombie starts 4 units ahead on z, in the car's path.
            Car(out var model, out var view);
            var destroyed = new List<IDestroyableController>();
            ContainerManager.Get<DestroyableManager>().Destroyed += destroyed.Add;
            var zombie = ZombiesFactory.Create("Walker");
            ContainerManager.Get<DestroyableManager>().RegisterDestroyable(zombie, zombie.GetTransform());
            zombie.GetTransform().position = new Vector3(0f, 0f, 4f);
            var removed = 0;
            zombie.PreRemoved += _ => removed++;

            // Each side deals its damage unscaled, as the zombie has no acceleration model.
            Step(1f);
            // After one second the contact has removed the zombie once and raised Destroyed for
            // it. The car is down from 100 to 90 health, and the zombie is left with 10.
            Assert.Equal(1, removed);
            Assert.Equal(new IDestroyableController[] { zombie }, destroyed);
            Assert.Equal(90f, model.Health);
            Assert.Equal(10f, zombie.DestroyableModel.Health);

            // At its top speed of 15 the car hits a barrel, which slows it by 20 % and breaks.
            Step(3f);
            var barrel = ObstaclesFactory.Create("Barrel").GetTransform().gameObject;
            barrel.transform.position = view.transform.position + new Vector3(0f, 0f, 6f);
            // The loop ends as soon as the destroyed barrel compares to false. Its 20 frames of
            // 0.1 s give the car 2 s to cover the 6 units.
            for (var i = 0; i < 20 && barrel; i++)
            {
                EngineLoop.Step(0.1f);
            }
            Assert.True(barrel == null);
            // 15 less 20 % is 12.
            Assert.Equal(12f, model.CurrentMoveSpeed, 3);
        }

        [Fact]
        public void TriggersReportOnlyWhileArmedAndTheGasTankRunsOut()
        {
            var zone = New<ColliderTrigger>();
            Assert.True(zone.GetComponent<Collider>().isTrigger);
            var entered = new List<Transform>();
            var exited = new List<Transform>();
            zone.SomethingEnter += entered.Add;
            zone.SomethingExit += exited.Add;
            var body = Body(new Vector3(0f, 0f, -5f), new Vector3(0f, 0f, 10f));
            // The body passes the zone once each way. Only the crossings between Init and Deinit
            // are reported: one enter and one exit.
            Step(0.5f);
            zone.Init();
            Step(0.5f);
            body.velocity = -body.velocity;
            Step(0.5f);
            zone.Deinit();
            Step(0.5f);
            Assert.Equal(new[] { body.transform }, entered);
            Assert.Equal(new[] { body.transform }, exited);

            // TargetTrigger reports a target within its distance every frame, until Deinit or its destruction.
            var detections = 0;
            var watcher = New<TargetTrigger>();
            var target = new GameObject("target").transform;
            target.position = new Vector3(0f, 0f, 5f);
            watcher.Init(target, 4f, () => detections++);
            // At distance 5 the target is beyond the range of 4. At 3 it is inside and counted
            // during the next step, two detections in all. After Deinit there are no more.
            Step(0.2f);
            target.position = new Vector3(0f, 0f, 3f);
            Step(0.2f);
            watcher.Deinit();
            Step(0.2f);
            Assert.Equal(2, detections);
            watcher.Init(target, 4f, () => detections++);
            Object.Destroy(watcher.gameObject);
            Step(0.1f); // the frame it is destroyed at the end of
            // Counting restarts after the destruction frame. The re-armed but destroyed watcher
            // reports nothing.
            detections = 0;
            Step(0.2f);
            Assert.Equal(0, detections);

            // A wall turns what enters it along its own axis and pushes obstacles on by its width.
            var wall = New<WallComponent>();
            wall.gameObject.AddComponent<Collider>().isTrigger = true;
            wall.transform.position = new Vector3(50f, 0f, 0f);
            var obstacle = Body(wall.transform.position, Vector3.zero);
            obstacle.isKinematic = true;
            obstacle.gameObject.layer = LayerMask.NameToLayer("Obstacle");
            var passer = Body(wall.transform.position, Vector3.zero);
            passer.isKinematic = true;
            passer.transform.forward = Vector3.left;
            Step(0.3f);
            // The obstacle, on the Obstacle layer, is moved 7 along z from the wall's (50, 0, 0)
            // and turned to face +x. The passer on the default layer stays on the wall and keeps
            // facing left.
            Near(new Vector3(50f, 0f, 7f), obstacle.transform.position);
            Near(Vector3.right, obstacle.transform.forward);
            Near(wall.transform.position, passer.transform.position);
            Near(Vector3.left, passer.transform.forward);

            var tank = New<GasTankComponent>();
            var view = Create<GasTankView>();
            var fuel = New<Image>();
            var low = Create<Image>("low");
            Set(view, "fuelLevelImage", fuel);
            Set(view, "lowLevelIndicator", low);
            view.gameObject.SetActive(true);
            var runOuts = 0;
            tank.FuelRunOut += () => runOuts++;
            view.Show(tank);
            // Init(2) gives two seconds of fuel. After 1 s half is left, the low indicator is on
            // by 1.9 s, and at 2.4 s the tank is empty with FuelRunOut fired once.
            tank.Init(2f);
            Step(1f);
            Assert.Equal(0.5f, fuel.fillAmount, 3);
            Assert.False(low.gameObject.activeSelf);
            Step(0.9f);
            Assert.True(low.gameObject.activeSelf);
            Step(0.5f);
            Assert.Equal(0f, fuel.fillAmount);
            Assert.Equal(1, runOuts);
        }

        [Fact]
        public void ViewersControllerRoutesDisplayRequestsToItsViewers()
        {
            var root = Create<ViewersController>("ui");
            var health = Create<HealthView>("health", root.transform);
            Set(health, "healthText", New<Text>());
            var panel = Create<Panel>("panel", root.transform);
            var shown = Create<Panel>("shown", root.transform);
            Set(shown, "hideOnAwake", false);
            // Viewers hide themselves on activation unless hideOnAwake is cleared, so only the one
            // named shown stays visible.
            foreach (var viewer in new Component[] { health, panel, shown }) viewer.gameObject.SetActive(true);
            root.gameObject.SetActive(true);
            Assert.False(health.gameObject.activeSelf || panel.gameObject.activeSelf);
            Assert.True(shown.gameObject.activeSelf);

            var displayer = ContainerManager.Get<IDisplayer>();
            var model = Database.RuntimeInstance.GetRecord<CarRecord>(1).CarModel.Clone();
            displayer.Display<IDestroyableModel>(model);
            // The car model starts at 100 health, so 30 damage shows 70 in the health view already
            // on display.
            model.TakeDamage(30f);
            Assert.True(health.gameObject.activeSelf);
            Assert.Equal("70", ((Text)Get(health, "healthText")).text);
            displayer.Display(typeof(Panel));
            Assert.True(panel.gameObject.activeSelf);

            // Hiding by target uses its exact type: a CarModel does not hide the IDestroyableModel viewer.
            displayer.Hide((object)model);
            Assert.True(health.gameObject.activeSelf);
            displayer.Hide(typeof(IDestroyableModel));
            displayer.Hide(typeof(Panel));
            Assert.False(health.gameObject.activeSelf || panel.gameObject.activeSelf);

            // A new controller replaces the displayer; destroying it removes it.
            var second = New<ViewersController>();
            Assert.NotSame(displayer, ContainerManager.Get<IDisplayer>());
            Object.Destroy(second.gameObject);
            Step(0.1f);
            Assert.False(ContainerManager.Contains<IDisplayer>());

            var prefab = New<Text>();
            var grid = Create<Grid>("grid");
            var layout = New<GridLayoutGroup>();
            Set(grid, "viewerPrefab", prefab);
            Set(grid, "grid", layout);
            grid.gameObject.SetActive(true);
            // Make(0) adds nothing, and Make(2) adds two Text children to the layout.
            grid.Make(0);
            grid.Make(2);
            Assert.Equal(2, layout.transform.childCount);

            var currencyGrid = Create<CurrencyGrid>("currencies");
            Set(currencyGrid, "viewerPrefab", prefab);
            Set(currencyGrid, "grid", layout);
            currencyGrid.gameObject.SetActive(true);
            // The currency grid shares the same layout. Its three viewers for a Current of 3 join
            // the grid's two, giving 5 Text children.
            currencyGrid.Show(EconomicsHelper.CreateCurrency("SC", 3));
            Assert.Equal(5, layout.transform.Cast<Transform>().Count(t => t.GetComponent<Text>()));
        }

        [Fact]
        public void BackButtonRaisesItsEventOrQuitsAndWindowsHandleIt()
        {
            // With a listener wired in the scene each press only raises it; with none a double press quits.
            var wired = Create<NativeBackButton>();
            var clicks = 0;
            var onClick = new UnityEvent();
            onClick.AddPersistentListener(() => clicks++);
            Set(wired, "onClick", onClick);
            wired.gameObject.SetActive(true);
            Press(KeyCode.Escape);
            Press(KeyCode.Escape);
            Assert.Equal(2, clicks);
            Assert.False(Application.IsQuitting);

            var bare = Create<NativeBackButton>();
            Set(bare, "onClick", new UnityEvent());
            bare.gameObject.SetActive(true);
            Press(KeyCode.Escape);
            Step(0.5f);
            Press(KeyCode.Escape);
            // The first two presses start 0.6 s apart and do not quit. The third follows the
            // second by 0.1 s and does.
            Assert.False(Application.IsQuitting);
            Press(KeyCode.Escape);
            Assert.True(Application.IsQuitting);

            // NativeWindowView: a set handler, else the exit dialog (also while time is paused); 1 s between presses.
            var popup = Create<PopupView>();
            foreach (var name in new[] { "rateButton", "rateLaterButton", "rateNeverButton", "yesButton", "noButton", "okButton" })
                Set(popup, name, new GameObject(name).AddComponent<Button>());
            foreach (var name in new[] { "rateWindow", "dialogWindow", "messageWindow" })
                Set(popup, name, new GameObject(name));
            Set(popup, "dialogTitle", New<Text>());
            Set(popup, "dialogMessage", New<Text>());
            popup.gameObject.SetActive(true);
            var dialog = (GameObject)Get(popup, "dialogWindow");
            dialog.SetActive(false);
            var window = Create<NativeWindowView>();
            Set(window, "nativePopup", popup);
            window.gameObject.SetActive(true);
            var handled = 0;
            // Presses 0.1 s apart reach the handler once, because the second falls within the 1 s
            // gap.
            NativeWindowView.OnBackButtonClicked = () => handled++;
            Press(KeyCode.Escape);
            Press(KeyCode.Escape);
            Assert.Equal(1, handled);
            NativeWindowView.OnBackButtonClicked = null;
            // With time paused, the 1 s step still clears the gap. The press then shows the exit
            // dialog, whose message names the product.
            Time.timeScale = 0f;
            Step(1f);
            Press(KeyCode.Escape);
            Step(0.1f);
            Assert.True(dialog.activeSelf);
            Assert.Equal("Exit " + Application.productName + "?", ((Text)Get(popup, "dialogMessage")).text);
        }

        [Fact]
        public void DebugOverlaysDrawOnlyInDebugBuilds()
        {
            var fps = New<FpsCounter>();
            // Two seconds of 1/32 s frames show 32 at font size 80. A second of 0.125 s frames
            // then shows 8 at size 160, in red.
            Step(2f, 1f / 32f);
            Assert.Contains("32", GUILayout.DrawnLabels);
            Assert.Equal(80, GUI.skin.label.fontSize);
            Step(1f, 0.125f);
            Assert.Contains("8", GUILayout.DrawnLabels);
            Assert.Equal(160, GUI.skin.label.fontSize);
            Assert.True(GUI.color == Color.red);
            fps.gameObject.SetActive(false);

            var setter = Create<FPSSetter>();
            Set(setter, "targetFrameRate", 30);
            setter.gameObject.SetActive(true);
            // On activation, the component's targetFrameRate field is applied to
            // Application.targetFrameRate.
            Assert.Equal(30, Application.targetFrameRate);

            var version = Create<VersionIndicator>();
            // The TextAsset's text supplies the version, drawn as the label Version 1.4.2 twice
            // within one 0.1 s frame.
            Set(version, "file", new TextAsset("1.4.2"));
            version.gameObject.SetActive(true);
            EngineLoop.Step(0.1f);
            Assert.Equal(new[] { "Version 1.4.2", "Version 1.4.2" }, GUILayout.DrawnLabels);
            version.gameObject.SetActive(false);
            // With isDebugBuild false, a new VersionIndicator draws no label.
            Debug.isDebugBuild = false;
            New<VersionIndicator>();
            EngineLoop.Step(0.1f);
            Assert.Empty(GUILayout.DrawnLabels);

            var reporter = new GameObject("reporter");
            reporter.AddComponent<Reporter>();
            reporter.AddComponent<ReporterGUI>();
            // The reporter draws the three messages with their color markup and their warning and
            // error prefixes, even with isDebugBuild still false.
            ImportantDebug.Log("saved");
            ImportantDebug.LogWarning("slow");
            ImportantDebug.LogError("lost");
            EngineLoop.Step(0.1f);
            Assert.Equal(new[] { "<color=green>saved</color>", "Warning: <color=yellow>slow</color>", "Error: <color=red>lost</color>" }, GUILayout.DrawnLabels);
        }
    }
}
