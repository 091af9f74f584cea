/*
 * Unit checks of the shared game rules, each test building its own objects through the container
 * and the runtime database instead of a loaded scene. They cover the container's first-wins
 * registration and dispose-on-clear, table and record lookups by id, and how the AI manager hands
 * the car to zombies as their follow target. They also cover speed-scaled damage dealt only across
 * sides, currency and ability arithmetic, the account's remote string format, and road texture
 * choice by level.
 */
using System.Linq;
using AI;
using Common.AccelerationSystem;
using Common.Components;
using Common.DamageSystem;
using Common.Economics;
using Common.GUI;
using Container;
using Data.Records;
using Units.Abilities;
using Units.Zombies;
using UnityEngine;
using ValviLix.UnityDatabase;
using ValviLix.UnityDatabase.Records;
using Xunit;
using Zombies.Application;

namespace Game.Tests
{
    public sealed class CoreRulesTests : GameTest
    {
        /// <summary>
        /// Acceleration controller whose model reports the speed given to the constructor;
        /// Accelerate does nothing, so the speed the damage adapter reads never changes.
        /// </summary>
        private sealed class Speed : IAccelerationController
        {
            public Speed(float speed) => AccelerationModel = new AccelerationModel(speed);
            public IAccelerationModel AccelerationModel { get; }
            public void Accelerate(float targetSpeed) { }
        }

        [Fact]
        public void ContainerKeepsTheFirstItemPerTypeAndDisposesOnClear()
        {
            // Both variables are typed IDisplayer, so the generic Add infers IDisplayer for both
            // and the second Add is expected to be ignored; Contains<Displayer> is false because
            // lookup goes by the registered type, not the concrete one.
            IDisplayer first = new Displayer(), second = new Displayer();
            ContainerManager.Add(first);
            ContainerManager.Add(second);
            Assert.Same(first, ContainerManager.Get<IDisplayer>());
            Assert.False(ContainerManager.Contains<Displayer>());
            Assert.Null(ContainerManager.Get<AIManager>());
            // Get with an argument hands back that argument when nothing of its type is
            // registered, and the next assertion shows it is not registered by doing so.
            var fallback = new AIManager();
            Assert.Same(fallback, ContainerManager.Get(fallback));
            Assert.False(ContainerManager.Contains<AIManager>());

            // Remove leaves the item alone; Clear disposes it, which drops a displayer's listeners.
            var shown = 0;
            second.DisplayViewer += _ => shown++;
            // Trace: AddOrReplace registers second, and Remove drops it without disposing, so the
            // Display call after it still reaches the listener (shown = 1); after Add and Clear
            // the listener is gone, so the later Display leaves shown at 1.
            ContainerManager.AddOrReplace(second);
            ContainerManager.Remove<IDisplayer>();
            second.Display(typeof(string));
            ContainerManager.Add(second);
            ContainerManager.Clear();
            second.Display(typeof(string));
            Assert.Equal(1, shown);
        }

        [Fact]
        public void TablesDatabaseFindsTablesAndRecords()
        {
            // Records come out in table order. Record 2 costs 500, and id 14 is past the car
            // records, so lookup returns null rather than throwing.
            var database = Database.RuntimeInstance;
            Assert.Equal(new[] { "01", "02", "03", "04" }, database.GetTable<CarRecord>().Records.Select(r => r.CarModel.CarId).Take(4));
            Assert.Equal(500f, database.GetRecord<CarRecord>(2).CarModel.Price);
            Assert.Null(database.GetRecord<CarRecord>(14));
            Assert.Null(database.GetTable<TableRecord>());
            var cars = database.GetTableDirectly<CarsTable>();
            // NextRecord steps to the following id; from 13, which the test treats as the last id,
            // and from the absent 14 there is none.
            Assert.Equal(3, cars.NextRecord(2).Id);
            Assert.Null(cars.NextRecord(13));
            Assert.Null(cars.NextRecord(14));

            // A database built from null answers every kind of lookup with null.
            IRuntimeDatabase empty = new RuntimeDatabase(null);
            Assert.Null(empty.GetTable<CarRecord>());
            Assert.Null(empty.GetRecord<CarRecord>(1));
            Assert.Null(empty.GetTableDirectly<CarsTable>());
        }

        [Fact]
        public void AIManagerHandsZombiesTheCarAsTarget()
        {
            // ComponentTests.Car registers a car, and a zombie created while it is registered gets
            // that car view's transform in its follow component.
            var car = ComponentTests.Car(out _, out var view);
            var ai = ContainerManager.Get<AIManager>();
            var changes = 0;
            ai.TargetsChanged += () => changes++;
            var chaser = ZombiesFactory.Create("Runner");
            Assert.Same(view.transform, Get(chaser.GetTransform().GetComponent<ComplexFollowComponent>(), "target"));
            // Deregistering the car raises TargetsChanged once, and zombies created after that get
            // no target.
            ai.DeregisterTarget(car);
            var alone = ZombiesFactory.Create("Walker");
            Assert.Equal(1, changes);
            Assert.Null(Get(alone.GetTransform().GetComponent<ComplexFollowComponent>(), "target"));

            // Registering again retargets without adding the zombie twice.
            ai.RegisterAI(chaser);
            Assert.Null(Get(chaser.GetTransform().GetComponent<ComplexFollowComponent>(), "target"));
            // AiTransforms keeps registration order and holds chaser only once, even though it was
            // registered twice.
            Assert.Equal(new[] { chaser.GetTransform(), alone.GetTransform() }, ai.AiTransforms);
        }

        [Fact]
        public void DamageIsScaledByRelativeSpeedAndDealtOnlyAcrossSides()
        {
            // Trace: with no controllers registered the damage passes through unchanged (2). Both
            // facing forward at 20 and 15, the relative speed is 5, and 2 × 5 = 10. Once b faces
            // back the speeds add to 35, giving 70.
            var accelerations = new AccelerationManager();
            ContainerManager.Add(accelerations);
            Transform a = new GameObject("a").transform, b = new GameObject("b").transform;
            var adapter = new DamageAdapter();
            Assert.Equal(2f, adapter.AdaptBySpeed(a, b, 2f));
            accelerations.RegisterAccelerationController(new Speed(20f), a);
            accelerations.RegisterAccelerationController(new Speed(15f), b);
            Assert.Equal(10f, adapter.AdaptBySpeed(a, b, 2f), 3);
            b.forward = Vector3.back;
            Assert.Equal(70f, adapter.AdaptBySpeed(a, b, 2f), 3);

            // The zombie model is cloned, so the health change stays off the database record.
            var destroyables = new DestroyableManager();
            var zombie = Database.RuntimeInstance.GetRecord<ZombieRecord>(1).ZombieModel.Clone();
            var controller = new ZombieController(zombie, a.gameObject);
            destroyables.RegisterDestroyable(controller, a);
            // Damage with true is refused for this zombie and damage with false lands: 4 damage
            // leaves 6, so it starts at 10.
            Assert.False(destroyables.TakeDamage(a, 4f, true));
            Assert.True(destroyables.TakeDamage(a, 4f, false));
            Assert.Equal(6f, zombie.Health);
            destroyables.DeregisterDestroyable(controller);
            // After deregistering, and for a null transform, TakeDamage reports false.
            Assert.False(destroyables.TakeDamage(a, 4f, false));
            Assert.False(destroyables.TakeDamage(null, 4f, false));
        }

        [Fact]
        public void CurrenciesAbilitiesAndTheRemoteAccountFormat()
        {
            // Trace: starting at 10, Decrease(15) is allowed to go below zero to -5, and
            // Increase(0) still raises Changed, so two events are counted.
            var soft = EconomicsHelper.CreateCurrency("SC", 10);
            var changes = 0;
            soft.Changed += () => changes++;
            soft.Decrease(15);
            soft.Increase(0);
            Assert.Equal((-5f, 2), (soft.Current, changes));

            // Grade 0 and a grade without an entry leave the stat; others multiply it, on a clone only.
            var record = Database.RuntimeInstance.GetRecord<CarRecord>(1).CarModel;
            // Trace: speed grade 2 takes MaxMoveSpeed from 15 to 18, and health grade 1 sets both
            // start and current health to 125. Handling grade 7 has no entry, so rotation stays 1,
            // and acceleration stays 3.
            var car = record.Clone();
            car.Abilities.First(x => x.AbilityType == AbilitiesTypes.Speed).CurrentGradeLevel = 2;
            car.Abilities.First(x => x.AbilityType == AbilitiesTypes.Health).CurrentGradeLevel = 1;
            car.Abilities.First(x => x.AbilityType == AbilitiesTypes.Handling).CurrentGradeLevel = 7;
            car.ApplyAbilities();
            Assert.Equal((18f, 125f, 125f, 1f, 3f), (car.MaxMoveSpeed, car.StartHealth, car.Health, car.RotationSpeed, car.AccelerationSpeed));
            Assert.Equal((15f, 0), (record.MaxMoveSpeed, record.Abilities[0].CurrentGradeLevel));

            // One bought digit and one digit per ability grade, per car.
            var app = new ApplicationManager();
            ContainerManager.Add(app);
            // Each car takes six digits, one bought digit and five ability digits, 13 cars in all.
            // The first car's leading 1 marks it bought, and ability index 2 of the second car
            // lands at position 1 + 2 of its block: "000300".
            app.PlayerAccount.Cars.ElementAt(1).Abilities[2].CurrentGradeLevel = 3;
            Assert.Equal("100000" + "000300" + new string('0', 66), app.PlayerAccount.ToRemoteFormat());

            // The road texture follows the level and wraps past the last texture by swapping in another first one.
            var textures = new Texture[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
            // Level 2 takes the second texture and level 7 the third. Fields are set before
            // SetActive so the component finds them when it activates.
            foreach (var (level, expected) in new[] { (2u, textures[1]), (7u, textures[2]) })
            {
                app.RemotePlayerAccount.SetCurrentLevel(level);
                var road = Create<RendrerTextureSwapComponent>();
                var renderer = road.gameObject.AddComponent<MeshRenderer>();
                Set(road, "meshRenderer", renderer);
                Set(road, "source", textures.ToArray());
                road.gameObject.SetActive(true);
                Assert.Same(expected, renderer.material.mainTexture);
            }
        }
    }
}
