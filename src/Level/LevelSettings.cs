/*
 * Scene bindings and data for one level: its index, camera, GUI, effects, sounds, controls, spawn
 * area and parameters, all of which LevelManager reads throughout the level.
 */
using System;
using Common.Components;
using Common.Effects;
using UnityEngine;
using Zombies.UI;

namespace Level
{
	[Serializable]
	public sealed class LevelSettings
	{
		public uint LevelIndex;

		public Camera MainCamera;

		public Transform GUIRoot;
		public EffectsSystem EffectsSystem;
		public CheerfulWords CheerfulWords;
		public LevelSounds LevelSounds;

		public GameObject CameraRig;
		public LevelProgressView ProgressView;
		public GameObject[] ControlsUI;
		public int ZombieReward;

		public Transform Plane;
		public float TileSize;
		public ColliderTrigger SpawnZoneCollider;
		public LevelParameters LevelParameters;
	}
}
