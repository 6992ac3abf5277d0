/*
 * Sets up a new game: it replaces the global systems with a fresh game state, then shows a
 * tutorial toggle, a relaxed-mode toggle and one dropdown per difficulty setting. Each frame the
 * dropdown picks are copied into a working state to show the score multiplier. On start it asks
 * for a city name, builds a separate difficulty state from the dropdowns and hands everything to
 * the callback given to Initialize, first asking before overwriting an ironman save of that name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace RalsaNo
{
	public class NewGameWindowScript : WindowPanelBaseScript
	{
		public class NewGameSettingsData
		{
			public bool tutorial;
			public bool difficultyOverTime;
			public string cityName;
			public DifficultyManager.State difficulty;
		}

		public static NewGameSettingsData CurrentNewGameData;

		[SerializeField] private WidgetToggleScript tutorialToggle;
		[SerializeField] private WidgetToggleScript relaxedModeToggle;
		[SerializeField] private TextButtonSlabScript startButton;
		[SerializeField] private TextMeshProUGUI scoreText;
		[SerializeField] private SettingsDropdownScript difficultySettingPrefab;
		[SerializeField] private Transform difficultySettingParent;

		protected Action<NewGameSettingsData> action;
		protected Dictionary<string, SettingsDropdownScript> difficultySelections;
		protected DifficultyManager.State difficulty;

		private void Update()
		{
			// Skips frames until Initialize has created the working state and the dropdown
			// dictionary.
			if (difficulty == null)
				return;

			foreach (var kv in difficultySelections)
			{
				difficulty.difficultySettings[kv.Key] = kv.Value.SelectedKey;
			}

			// The "0%" format scales by 100, so a multiplier of 1.25 shows as "125%".
			scoreText.text = TextUtils.GetText("windows.newgame.score-mul", DifficultyManager.GetScoreMultiplier(difficulty).ToString("0%"));
		}

		public void Initialize(Action<NewGameSettingsData> action)
		{
			GlobalSystemsManager.DestroyInstance();
			GlobalSystemsManager.CreateNew(new GameState());
			
			Initialize(TextUtils.GetText("windows.newgame.title"));

			this.action = action;
			tutorialToggle.Initialize(TextUtils.GetText("windows.newgame.tutorial-label"), true);
			relaxedModeToggle.Initialize(TextUtils.GetText("windows.newgame.relaxed-mode-label"), false, RelaxedChanged);

			difficultySettingParent.DestroyChildren();
			difficulty = DifficultyManager.CreateDefaultState();
			difficultySelections = new Dictionary<string, SettingsDropdownScript>();
			foreach (var kv in DifficultyManager.GetAllDifficulties())
			{
				var settingId = kv.Key;
				var setting = kv.Value;
				var settingDropdown = difficultySettingPrefab.InstantiateChild<SettingsDropdownScript>(difficultySettingParent);
				var optionKeys = setting.possibleValues.Keys.ToList();
				// IndexOf yields -1 when the default value isn't among the option keys.
				var selectedIndex = optionKeys.IndexOf(setting.defaultValue);
				var optionValues = optionKeys.Select(x => TextUtils.GetText("difficulty.settings." + settingId + ".options." + x)).ToArray();
				var optionHovers = optionKeys.Select(x => setting.possibleValues[x].GetHover(settingId)).ToArray();
				
				settingDropdown.Initialize
				(
					optionKeys.ToArray(),
					optionValues,
					optionHovers,
					null,
					settingId,
					selectedIndex,
					"difficulty.settings"
				);
				
				// Keyed by setting id; Update, RelaxedChanged and ButtonClicked all read the picks
				// through this dictionary.
				difficultySelections[settingId] = settingDropdown;
			}

			startButton.Initialize(null, new UnityActions { onClick = ButtonClicked }, null);
		}

		protected void RelaxedChanged(bool val)
		{
			if (val)
			{
				// Finds the position of the "relaxed" option; First throws if this dropdown has no
				// such key.
				var selected = difficultySelections["global-difficulty-time"].OptionKeys
					.Select((x, index) => new { x, index })
					.Where(p => p.x == "relaxed")
					.Select(p => p.index)
					.First();
				difficultySelections["global-difficulty-time"].SetSelectedIndex(selected);
			}

			// Turning relaxed mode off keeps the current pick but lets the player change it again.
			difficultySelections["global-difficulty-time"].SetInteractive(!val);
		}

		protected void ButtonClicked()
		{
			GlobalSystemsManager.DestroyInstance();
			var defaultName = TextUtils.GetRandomNameFromPool("city-names");
			PanelManagerScript
				.OpenStringInput(TextUtils.GetText("windows.newgame.city-name-title"), TextUtils.GetText("windows.newgame.city-name-text"), defaultName, cityname =>
				{
					Debug.Log("City name: " + cityname);
					if (string.IsNullOrEmpty(cityname))
					{
						cityname = defaultName;
					}
					
					// A new state rather than the working field, so the data passed on isn't
					// touched by later Update writes.
					var difficulty = new DifficultyManager.State();
					foreach (var kv in difficultySelections)
					{
						difficulty.difficultySettings[kv.Key] = kv.Value.SelectedKey;
					}

					// The ironman check uses the final city name, so an empty entry is checked
					// under the default name.
					if (difficulty.IsIronman && SaveGameSystem.CheckIronmanSaveExists(cityname))
					{
						PanelManagerScript.OpenYesNoWindow("overwrite-ironman", cntnue =>
						{
							if (cntnue)
							{
								DoAction();
							}
						});
					}
					else
					{
						DoAction();
					}

					void DoAction()
					{
						action(new NewGameSettingsData
						{
							tutorial = tutorialToggle.IsOn,
							difficultyOverTime = difficulty.difficultySettings["global-difficulty-time"] != "relaxed",
							cityName = cityname,
							difficulty = difficulty,
						});
					}
				})
				.SetInputText(defaultName);
			// The window closes right after the name prompt opens, but the lambda still reads the
			// toggle and dropdowns later.
			Close();
		}
	}
}
