/*
 * Serializable save-game data: GameState gathers one state object per game manager, and its
 * constructor creates each of them empty so a new game never starts with a null section. The .NET
 * serialization callbacks run in a fixed order. Just before writing, the camera's seen texture is
 * copied into seenTexture. After writing, that array is dropped again. After reading, the bytes go
 * to CameraFogRender, and any section absent from older saves is replaced with a default.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo.State {
/// <summary>
/// Saved flow-field description: an entity filter id plus target grid positions; the constructor
/// keeps the given list reference rather than copying it.
/// </summary>
[Serializable]
public class FlowFieldMetadataState {

	public int entityFilterId;
	public List<GridPosition> sortedTargets;

	public FlowFieldMetadataState(int entityFilterId, List<GridPosition> sortedTargets) {
		this.entityFilterId = entityFilterId;
		this.sortedTargets = sortedTargets;
	}

}

[Serializable]
public class FlowFieldMoveSystemState {

	public FlowFieldMoveSystemState() {
	}

}

[Serializable]
public class GameState {

	public TypeIdsManagerState typeIdsManagerState;
	public ObjectIdsManagerState objectIdsManagerState;
	/// <summary>
	/// A second, separate ObjectIdsManagerState instance, so unit ids are tracked apart from map
	/// object ids.
	/// </summary>
	public ObjectIdsManagerState unitIdsManagerState;
	public TimeManagerState timeManagerState;
	public MapManagerState mapManagerState;
	public GlobalStorageSystem.State globalStorageSystemState;
	public ResearchManager.State researchManagerState;
	public BuildManagerState buildManagerState;
	/// <summary>
	/// Holds the PlayerMissionSystem state even though the field is named for the tutorial.
	/// </summary>
	public PlayerMissionSystem.State tutorialState;
	public ActiveAbilitiesManager.State activeAbilitiesManagerState;
	public PlayerCharacter.State playerCharacterState;
	public StatusEffectsSystem.State statusEffectsState;
	public GamepediaWindowScript.SeenState gamepediaSeenState;
	public ModifiersManager.State modifiersManagerState;
	public GameStatistics gameStats;
	public ScoreManager.State scoreManagerState;
	public CraftingManager.State craftingManagerState;
	public DifficultyManager.State difficultyManagerState;
	public bool tutorialFinished;
	public int seed;
	public bool increasingDifficulty;
	public bool tutorialsDisabled;
	public string cityName;
	/// <summary>
	/// Filled only while serializing and cleared right after, so during play it is normally null.
	/// </summary>
	public byte[] seenTexture;
	public string[] gameModes;

	public GameState() {
		typeIdsManagerState = new TypeIdsManagerState();
		objectIdsManagerState = new ObjectIdsManagerState();
		unitIdsManagerState = new ObjectIdsManagerState();
		timeManagerState = new TimeManagerState();
		mapManagerState = new MapManagerState();
		globalStorageSystemState = new GlobalStorageSystem.State();
		researchManagerState = new ResearchManager.State();
		buildManagerState = new BuildManagerState();
		tutorialState = new PlayerMissionSystem.State();
		activeAbilitiesManagerState = new ActiveAbilitiesManager.State();
		playerCharacterState = new PlayerCharacter.State();
		statusEffectsState = new StatusEffectsSystem.State();
		gamepediaSeenState = new GamepediaWindowScript.SeenState();
		modifiersManagerState = new ModifiersManager.State();
		scoreManagerState = new ScoreManager.State();
		craftingManagerState = new CraftingManager.State();
		difficultyManagerState = new DifficultyManager.State();
		gameStats = new GameStatistics();
		tutorialsDisabled = false;
		tutorialFinished = false;
		// New games start with tutorials enabled and not finished, and with increasingDifficulty
		// on.
		increasingDifficulty = true;
	}

	[OnSerializing]
	void OnSerializingMethod(StreamingContext ctx) {
		// The null-conditional chain makes seenTexture null when SystemsManager or its
		// CameraScript is missing, and the save then stores no texture.
		seenTexture = SystemsManager.Instance?.CameraScript?.GetSeenTexture();
	}

	[OnSerialized]
	void ClearSerializationData(StreamingContext ctx) {
		// Runs after the object has been written, so the texture bytes stay only in the saved
		// stream.
		seenTexture = null;
	}

	[OnDeserialized]
	void OnDeserializedMethod(StreamingContext context) {
		// Runs before the null checks below, so the fog renderer receives the loaded bytes, or
		// null when the save held none.
		CameraFogRender.loadedSeenTexBytes = seenTexture;

		if (gameStats == null) {
			// compatibility for old savegames without GameStatistics
			gameStats = new GameStatistics();
		}

		// The same fallback applies to each section that older saves may lack.
		if (modifiersManagerState == null) {
			modifiersManagerState = new ModifiersManager.State();
		}
		
		if (scoreManagerState == null) {
			scoreManagerState = new ScoreManager.State();
		}

		if (craftingManagerState == null) {
			craftingManagerState = new CraftingManager.State();
		}

		// A null or empty name from any save becomes the placeholder text.
		if (string.IsNullOrEmpty(cityName)) {
			cityName = "Unnamed City";
		}

		// The pause setting is seeded only when the whole section is missing; saves that already
		// have difficulty state keep their stored settings.
		if (difficultyManagerState == null) {
			difficultyManagerState = new DifficultyManager.State();
			difficultyManagerState.difficultySettings["pause-in-menus"] = "normal"; // default value for previous game behaviour
		}
	}
}

}
