/*
 * Keeps a ground plane under a moving car and fills the area ahead of it with zombies and
 * obstacles, per named type. Each name in the current level segment has one pending main-thread
 * timer. When that timer fires, an instance is reused from the name's queue of inactive transforms
 * or created, as long as fewer than the segment's Count are active, and the timer is rescheduled.
 * Objects leaving the spawn zone, which follows the car, are moved ahead again or parked in their
 * queue. Construct first, then call StartLevel, then Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Components;
using Common.DamageSystem;
using Common.Extensions;
using Container;
using Data.Records;
using ValviLix.UnityDatabase;
using UniRx;
using Random = UnityEngine.Random;
using Units.Obstacles;
using Units.Zombies;
using UnityEngine;

namespace Level
{
    public sealed class LevelGenerator : IDisposable
    {
        public event Action<ObstacleController> ObstacleRemoved = delegate { };
        
        public event Action<ZombieController> ZombieRemoved = delegate { };
        
        /// <summary>
        /// Pending timer that moves to the next segment; it is replaced each time a segment starts.
        /// </summary>
        private IDisposable segmentTimer;

        private LevelSegment currentSegment;

        private readonly Transform planeTransform;
        private readonly Transform carTransform;
        private readonly LevelSettings levelSettings;
        
        private readonly SimpleFollowComponent spawnZoneFollow;

        /// <summary>
        /// One pending spawn timer per zombie name; an entry is removed the next time scheduling
        /// finds the name missing from the current segment.
        /// </summary>
        private readonly Dictionary<string, IDisposable> spawnZombieDisposable;
        private readonly Dictionary<string, IDisposable> spawnObstacleDisposable;

        /// <summary>
        /// Every zombie transform this generator created, mapped to its name, whether active or
        /// pooled. Active counts per name are derived from this map through activeSelf, so
        /// deactivating an object is what frees its slot.
        /// </summary>
        private readonly Dictionary<Transform, string> generatedZombiesTransforms;
        /// <summary>
        /// Obstacle counterpart; unlike zombies, an obstacle is dropped from this map when it
        /// raises PreRemoved.
        /// </summary>
        private readonly Dictionary<Transform, string> generatedObstaclesTransforms;
        
        /// <summary>
        /// Inactive transforms per name, ready for reuse. Add throws on a duplicate name in the
        /// record table, and a name with no record has no queue.
        /// </summary>
        private readonly Dictionary<string, Queue<Transform>> zombiesPool;
        private readonly Dictionary<string, Queue<Transform>> obstaclesPool;

        private readonly IDisposable updater;

        private readonly DestroyableManager destroyableManager;

        public LevelGenerator(Transform carTransform, LevelSettings levelSettings)
        {
            this.carTransform = carTransform;
            this.levelSettings = levelSettings;

            planeTransform = levelSettings.Plane.transform;
            spawnZoneFollow = levelSettings.SpawnZoneCollider.gameObject.AddComponent<SimpleFollowComponent>();
            spawnZoneFollow.Init(carTransform, Observable.EveryGameObjectUpdate());
            spawnZombieDisposable = new Dictionary<string, IDisposable>();
            spawnObstacleDisposable = new Dictionary<string, IDisposable>();
            generatedZombiesTransforms = new Dictionary<Transform, string>();
            generatedObstaclesTransforms = new Dictionary<Transform, string>();
            
            zombiesPool = new Dictionary<string, Queue<Transform>>();

            // The destroyable manager is optional; without it, zombies are created but not
            // registered.
            if (ContainerManager.Contains<DestroyableManager>())
            {
                destroyableManager = ContainerManager.Get<DestroyableManager>();
            }

            var zombiesToPreCreate = Database.RuntimeInstance.GetTable<ZombieRecord>().Records.ToList();
            zombiesToPreCreate.ForEach(z =>
            {
                zombiesPool.Add(z.ZombieModel.ZombieName, new Queue<Transform>());
                
                // PreCreateAmount copies are made up front; zero or a negative amount creates none
                // but still leaves an empty queue.
                for (int i = z.PreCreateAmount; i > 0; i--)
                {
                    var zombie = ZombiesFactory.Create(z.ZombieModel.ZombieName);
                    zombie.PreRemoved += OnZombieWillRemove;
                    // Called before the offset below, so each pre-created zombie also gets a
                    // random yaw; its position is set again when it is dequeued.
                    SetSpawnPosition(zombie.GetTransform());
                    generatedZombiesTransforms[zombie.GetTransform()] = z.ZombieModel.ZombieName;
                    
                    if (destroyableManager != null)
                    {
                        destroyableManager.RegisterDestroyable(zombie, zombie.GetTransform());
                    }

                    // Shifted by -1000 on each axis and deactivated, so it is out of view and not
                    // counted as active until it is spawned.
                    zombie.GetTransform().position += Vector3.one * -1000;
                    zombie.GetTransform().gameObject.SetActive(false);
                    
                    zombiesPool[z.ZombieModel.ZombieName].Enqueue(zombie.GetTransform());
                }
            });

            obstaclesPool = new Dictionary<string, Queue<Transform>>();

            var obstaclesToPreCreate = Database.RuntimeInstance.GetTable<ObstacleRecord>().Records.ToList();
            // Obstacles get only empty queues; they are filled by objects leaving the spawn zone.
            obstaclesToPreCreate.ForEach(o =>
            {
                obstaclesPool.Add(o.ObstacleModel.ObstacleName, new Queue<Transform>());
            });
            
            levelSettings.SpawnZoneCollider.SomethingExit += OnSomethingExitSpawnZone;
            updater = Observable.EveryGameObjectUpdate().Subscribe(_ => { DoUpdate(); });
            ObstaclePresetFactory.Create(levelSettings.LevelParameters.WallsPresetId);
        }

        public void StartLevel()
        {
            // Spawning starts from the first segment: each name in it gets its own timer, and the
            // segment timer fires after SegmentTime seconds.
            currentSegment = levelSettings.LevelParameters.LevelSegments.FirstOrDefault();
            currentSegment.ZombiesParameters.ToList().ForEach(p => ScheduleZombieSpawn(p.Name));
            currentSegment.ObstaclesParameters.ToList().ForEach(p => ScheduleObstacleSpawn(p.Name));
            
            levelSettings.SpawnZoneCollider.Init();

            segmentTimer = Scheduler.Schedule(
                Scheduler.MainThread,
                Scheduler.MainThread.Now.AddSeconds(currentSegment.SegmentTime), 
                _ => UpdateSegment()
            );
        }

        /// <summary>
        /// Moves to the next segment and restarts timers for its names, which resets the pending
        /// delay of names that carry over. Names missing from the new segment fire once more, spawn
        /// nothing and drop their timers. On the last segment nothing is scheduled, so it stays
        /// current.
        /// </summary>
        private void UpdateSegment()
        {
            if (currentSegment == null)
            {
                return;
            }
            var currentSegmentId = levelSettings.LevelParameters.LevelSegments.IndexOf(currentSegment);
            if (currentSegmentId + 1 < levelSettings.LevelParameters.LevelSegments.Length)
            {
                currentSegment = levelSettings.LevelParameters.LevelSegments[currentSegmentId + 1];
                currentSegment.ZombiesParameters.ToList().ForEach(p => ScheduleZombieSpawn(p.Name));
                currentSegment.ObstaclesParameters.ToList().ForEach(p => ScheduleObstacleSpawn(p.Name));
                segmentTimer = Scheduler.Schedule(
                    Scheduler.MainThread,
                    Scheduler.MainThread.Now.AddSeconds(currentSegment.SegmentTime),
                    _ => UpdateSegment()
                );
            }
        }

        private void DoUpdate()
        {
            // simple follow
            var planeToCar = carTransform.position - planeTransform.position;
            // Moves only when the car is more than one tile away in straight-line distance. Each
            // axis then moves only if it is more than a tile away on that axis. With TileSize 10,
            // plane at (0,0,0) and car at (12,0,3), 153 exceeds 100: x becomes 10 and z stays 0. A
            // car at (8,0,8) passes the check (128) but moves neither axis.
            if (planeToCar.sqrMagnitude > levelSettings.TileSize * levelSettings.TileSize)
            {
                // Moves the plane one whole tile toward the car on each axis the car is a tile
                // away on, so the tiled texture stays aligned.
                var x = Mathf.Abs(planeToCar.x) <= levelSettings.TileSize ? planeTransform.position.x
                    : carTransform.position.x > planeTransform.position.x
                    ? planeTransform.position.x + levelSettings.TileSize
                    : planeTransform.position.x - levelSettings.TileSize;

                var z = Mathf.Abs(planeToCar.z) <= levelSettings.TileSize ? planeTransform.position.z
                    : carTransform.position.z > planeTransform.position.z
                    ? planeTransform.position.z + levelSettings.TileSize
                    : planeTransform.position.z - levelSettings.TileSize;

                planeTransform.position = new Vector3(x, planeTransform.position.y, z); 
            }
        }

        /// <summary>
        /// Fired by the name's timer and spawns at most one instance, only while the segment lists
        /// the name and fewer than Count of its instances are active. A pooled transform is used
        /// before a new one is made. The timer is rescheduled in every case.
        /// </summary>
        private void SpawnZombie(string zombieName)
        {
            var zombieParameters = currentSegment.ZombiesParameters.FirstOrDefault(z => z.Name == zombieName);
            if (zombieParameters != null && generatedZombiesTransforms.Count(z => z.Value == zombieName && z.Key.gameObject.activeSelf) < zombieParameters.Count)
            {
                if (zombiesPool[zombieName].Any())
                {
                    var pooledZombieTransform = zombiesPool[zombieName].Dequeue();
                    pooledZombieTransform.gameObject.SetActive(true);
                    SetSpawnPosition(pooledZombieTransform);
                }
                else
                {
                    // The pool is empty, so a new zombie is hooked to PreRemoved, tracked and
                    // registered like the pre-created ones.
                    var zombie = ZombiesFactory.Create(zombieName);
                    zombie.PreRemoved += OnZombieWillRemove;
                    SetSpawnPosition(zombie.GetTransform());
                    generatedZombiesTransforms[zombie.GetTransform()] = zombieName;
                    
                    if (destroyableManager != null)
                    {
                        destroyableManager.RegisterDestroyable(zombie, zombie.GetTransform());
                    }
                }
            }

            ScheduleZombieSpawn(zombieName);
        }

        /// <summary>
        /// Same rules as SpawnZombie; new obstacles are tracked but not registered with the
        /// destroyable manager.
        /// </summary>
        private void SpawnObstacle(string obstacleName)
        {
            var obstacleParameters = currentSegment.ObstaclesParameters.FirstOrDefault(o => o.Name == obstacleName);
            if (obstacleParameters != null && generatedObstaclesTransforms.Count(o => o.Value == obstacleName && o.Key.gameObject.activeSelf) < obstacleParameters.Count)
            {
                if (obstaclesPool[obstacleName].Any())
                {
                    var pooledObstacleTransform = obstaclesPool[obstacleName].Dequeue();
                    pooledObstacleTransform.gameObject.SetActive(true);
                    SetSpawnPosition(pooledObstacleTransform);
                }
                else
                {
                    var obstacle = ObstaclesFactory.Create(obstacleName);
                    obstacle.PreRemoved += OnObstacleWillRemove;
                    SetSpawnPosition(obstacle.GetTransform());
                    generatedObstaclesTransforms[obstacle.GetTransform()] = obstacleName;
                }
            }

            ScheduleObstacleSpawn(obstacleName);
        }

        /// <summary>
        /// Places the object on the front half of a circle of radius SpawnDistance around the car,
        /// in the car's own axes. x is uniform across the width, and z is the matching non-negative
        /// forward distance. With SpawnDistance 20 and x of 12, z is sqrt(400-144)=16. Rotate adds
        /// a random yaw to the current rotation.
        /// </summary>
        private void SetSpawnPosition(Transform transformToSpawn)
        {
            var x = Random.Range(-1.0f, 1.0f) * levelSettings.LevelParameters.SpawnDistance;
            
            var z = Mathf.Sqrt(
                levelSettings.LevelParameters.SpawnDistance * levelSettings.LevelParameters.SpawnDistance -
                x * x);
            
            transformToSpawn.position = carTransform.position + carTransform.forward * (z) + carTransform.right * x;
            transformToSpawn.Rotate(0, Random.Range(0f, 360f), 0);
        }

        /// <summary>
        /// The object is deactivated first, so it is not counted against its own cap. If the cap
        /// still allows it, it reappears ahead of the car at once and that name's timer restarts;
        /// otherwise it waits in the pool. Untracked transforms are ignored.
        /// </summary>
        private void OnSomethingExitSpawnZone(Transform other)
        {
            if (generatedZombiesTransforms.ContainsKey(other))
            {
                other.gameObject.SetActive(false);
                var zombieName = generatedZombiesTransforms[other];
                var zombieParameters = currentSegment.ZombiesParameters.FirstOrDefault(z => z.Name == zombieName);
                if (zombieParameters != null && generatedZombiesTransforms.Count(z => z.Value == zombieName && z.Key.gameObject.activeSelf) < zombieParameters.Count)
                {
                    SetSpawnPosition(other);
                    ScheduleZombieSpawn(zombieName);
                    other.gameObject.SetActive(true);
                }
                else
                {
                    zombiesPool[zombieName].Enqueue(other);
                }
                
                return;
            }

            if (generatedObstaclesTransforms.ContainsKey(other))
            {
                other.gameObject.SetActive(false);
                var obstacleName = generatedObstaclesTransforms[other];
                var obstacleParameters =
                    currentSegment.ObstaclesParameters.FirstOrDefault(z => z.Name == obstacleName);
                if (obstacleParameters != null && generatedObstaclesTransforms.Count(o =>
                        o.Value == obstacleName && o.Key.gameObject.activeSelf) < obstacleParameters.Count)
                {
                    SetSpawnPosition(other);
                    ScheduleObstacleSpawn(obstacleName);
                    other.gameObject.SetActive(true);
                }
                else
                {
                    obstaclesPool[obstacleName].Enqueue(other);
                }
            }
        }

        /// <summary>
        /// Only a tracked obstacle raises ObstacleRemoved, and only once, because its entry is
        /// removed first; removed obstacles are not returned to the pool.
        /// </summary>
        private void OnObstacleWillRemove(ObstacleController obstacle)
        {
            if (generatedObstaclesTransforms.ContainsKey(obstacle.GetTransform()))
            {
                generatedObstaclesTransforms.Remove(obstacle.GetTransform());
                ObstacleRemoved(obstacle);
            }
        }

        /// <summary>
        /// Listeners get the event before the zombie is deactivated and queued. Its transform stays
        /// in the tracking map, so it can be spawned again from the pool.
        /// </summary>
        private void OnZombieWillRemove(ZombieController zombie)
        {
            ZombieRemoved(zombie);
            zombie.GetTransform().gameObject.SetActive(false);
            zombiesPool[zombie.Name].Enqueue(zombie.GetTransform());
        }

        /// <summary>
        /// Keeps at most one pending timer per name: any previous one is disposed first, so each
        /// call restarts the SpawDelay countdown. The null placeholder is replaced or removed
        /// before returning. If the segment no longer lists the name, the entry is dropped and no
        /// timer is made.
        /// </summary>
        private void ScheduleZombieSpawn(string zombieName)
        {
            if (!spawnZombieDisposable.ContainsKey(zombieName)) 
                spawnZombieDisposable.Add(zombieName, null);
            else
                spawnZombieDisposable[zombieName].Dispose();

            var zombieParameters = currentSegment.ZombiesParameters.FirstOrDefault(z => z.Name == zombieName);

            if (zombieParameters == null)
            {
                spawnZombieDisposable.Remove(zombieName);
                return;
            }
                
            spawnZombieDisposable[zombieName] = Scheduler.Schedule(
                Scheduler.MainThread,
                Scheduler.MainThread.Now.AddSeconds(zombieParameters.SpawDelay), 
                _ => SpawnZombie(zombieName)
            );
        }
        
        /// <summary>
        /// Obstacle counterpart of ScheduleZombieSpawn, with the same rules.
        /// </summary>
        private void ScheduleObstacleSpawn(string obstacleName)
        {
            if (!spawnObstacleDisposable.ContainsKey(obstacleName)) 
                spawnObstacleDisposable.Add(obstacleName, null);
            else
                spawnObstacleDisposable[obstacleName].Dispose();

            var obstacleParameters = currentSegment.ObstaclesParameters.FirstOrDefault(z => z.Name == obstacleName);

            if (obstacleParameters == null)
            {
                spawnObstacleDisposable.Remove(obstacleName);
                return;
            }
            
            spawnObstacleDisposable[obstacleName] = Scheduler.Schedule(
                Scheduler.MainThread,
                Scheduler.MainThread.Now.AddSeconds(obstacleParameters.SpawDelay), 
                _ => SpawnObstacle(obstacleName)
            );
        }

        /// <summary>
        /// Stops spawn zone events, every pending spawn timer, the follower, the plane updater and
        /// the segment timer; spawned objects and pools are left in place.
        /// </summary>
        public void Dispose()
        {
            levelSettings.SpawnZoneCollider.SomethingExit -= OnSomethingExitSpawnZone;
            levelSettings.SpawnZoneCollider.Deinit();
            
            spawnZombieDisposable.Keys.ToList().ForEach(k =>
            {
                if (spawnZombieDisposable[k] != null)
                {
                    spawnZombieDisposable[k].Dispose();
                }
            });

            spawnObstacleDisposable.Keys.ToList().ForEach(k =>
            {
                if (spawnObstacleDisposable[k] != null)
                {
                    spawnObstacleDisposable[k].Dispose();
                }
            });

            if (spawnZoneFollow != null)
            {
                spawnZoneFollow.Deinit();
            }

            if (updater != null)
            {
                updater.Dispose();
            }

            if (segmentTimer != null)
            {
                segmentTimer.Dispose();
            }
        }
    }
}
