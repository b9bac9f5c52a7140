/*
 * Keeps a top-score list for each game mode, loads it asynchronously from storage and shows up to
 * ten rows for the selected mode. The constructor adds one menu entry for each mode index from 0
 * to 3, creates the rows, shows freshly initialized data and starts a load. Each frame, Update
 * polls that load and redraws when it finishes or when the selected menu entry changes. Submit
 * first waits for any busy load, then inserts a qualifying score into the current mode's list,
 * keeps the list in descending order, trims it and starts a save. ShowScores reads the lists into
 * the rows while holding a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Daldevio.LanderApp;
using FarseerPhysics.DemoBaseXNA.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Lander
{
	/// <summary>
	/// Shows the best scores of each game mode and keeps them in storage.
	/// </summary>
	internal sealed class HighScoreScreen : GameMenuScreen, IComparer<HighScoreEntry>
	{
		#region Constants
		/// <summary>
		/// Number of rows created, and the length Submit trims each mode's list back to.
		/// </summary>
		const int MaxScores = 10;
		#endregion

		#region Private member variables
		HighScoreData highScoreData;
		bool highScoresReady;
		/// <summary>
		/// Index into HighScoreData.HighScores of the list being shown; Update keeps it equal to
		/// the selected menu entry index.
		/// </summary>
		int highScoresMode;
		Sprite background;
		/// <summary>
		/// Pending load or save. BeginLoad replaces it, and UpdateHighScores resets it after taking
		/// a load result.
		/// </summary>
		Geometry.StorageRequest<HighScoreData> highScoreStore;
		/// <summary>
		/// Added to the row index to pick the list element, and used again to compute the displayed
		/// rank.
		/// </summary>
		int listOffset;

		// One row per shown score.
		HighScoreRow[] listEntries = new HighScoreRow[MaxScores];
		/// <summary>
		/// Taken by ShowScores while it copies highScoreData into the rows.
		/// </summary>
		object loadingMutex = new object();
		string defaultPlayerName = "You";

		#endregion

		#region Initialization
		public HighScoreScreen()
			: base("High Scores")
		{
			// Starting from initialized data gives ShowScores and Submit lists to read before the
			// stored data arrives.
			highScoreData = new HighScoreData();
			highScoreData.Initialize();

			// Mode entries are added in GameModes order, so an entry's index equals its mode
			// value; Update relies on this when it copies SelectedEntry into highScoresMode.
			for (int i = 0; i < 4; i++)
			{
				SetModeMenu((GameModes)i);
			}

			for (int i = 0; i < MaxScores; i++)
			{
				listEntries[i] = new HighScoreRow(Layer);
			}
			// Draws the initialized data before the load started on the next line has finished.
			ShowScores();
			BeginLoad();

			background = CreateSprite(UiSpriteAtlas.SpriteTypes.MenuB, 640, 648);
			background.IsVisible = true;
		}

		private static readonly string filename = "Highscores.xml";


		/// <summary>
		/// Deserializes a HighScoreData from the stream into highScoreData with DTD processing
		/// prohibited. It returns true whenever deserialization returns, and serializer errors come
		/// out as exceptions.
		/// </summary>
		private bool LoadHighScoreData(Stream stream)
		{
			XmlSerializer xml = new XmlSerializer(typeof(HighScoreData));
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Prohibit;
			using (XmlReader reader = XmlReader.Create(stream, settings))
			{
				highScoreData = xml.Deserialize(reader) as HighScoreData;
			}
			return true;
		}

		/// <summary>
		/// Resets the high scores.
		/// </summary>
		public void ResetScores()
		{
			// Replaces the lists of all modes with fresh data, then saves it (no save in trial
			// mode) and redraws.
			highScoreData = new HighScoreData();
			highScoreData.Initialize();
			SaveHighScoreData();
			ShowScores();
		}


		/// <summary>
		/// Adds a menu entry that selects the given mode.
		/// </summary>
		private void SetModeMenu(GameModes mode)
		{
			MenuEntry modeMenuEntry;

			modeMenuEntry = new MenuEntry(mode.ToString());
			// The lambda captures this call's mode parameter, so each entry selects its own mode.
			modeMenuEntry.Selected += (o, e) => { OnModeMenu(mode); };

			MenuEntries.Add(modeMenuEntry);
		}

		/// <summary>
		/// Mode menu handler
		/// </summary>
		private void OnModeMenu(GameModes mode)
		{
			highScoresMode = (int)mode;
			ShowScores();
		}

		/// <summary>
		/// Loads the highscores on each of the list entries
		/// </summary>
		private void ShowScores()
		{
			lock (loadingMutex)
			{
				// Example: with three scores and listOffset 0, rows 0 to 2 get ranks 1 to 3 and
				// rows 3 to 9 are hidden. With a null or empty list, row 0 shows the placeholder
				// with rank and score 0, and SetValues hides the score because it isn't above
				// zero.
				List<HighScoreEntry> highScoresList = highScoreData.HighScores[highScoresMode];
				int count = highScoresList == null ? 0 : highScoresList.Count;

				for (int i = 0; i < MaxScores; i++)
				{
					int listIndex = i + listOffset;
					bool scoresPresent = count > listIndex && i < highScoresList.Count;
					if (scoresPresent)
					{
						HighScoreEntry score = highScoresList[listIndex];
						listEntries[i].SetValues(i, i + listOffset + 1, score.Score, score.PlayerName);
					}
					else if (i == 0)
					{
						listEntries[i].SetValues(i, 0, 0, "No high scores yet!");
					}
					else
					{
						listEntries[i].Hide();
					}
				}
			}
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			bool needsUpdate = false;

			// Show the highscores of the selected mode
			if (highScoresMode != SelectedEntry)
			{
				// Moving the menu cursor is enough to switch modes; no Selected event is needed.
				highScoresMode = SelectedEntry;
				needsUpdate = true;
			}

			// A poll that doesn't block; it returns true once a load result has been taken, so the
			// rows get redrawn with the loaded data.
			needsUpdate |= UpdateHighScores(false);

			if (needsUpdate)
			{
				ShowScores();
			}

			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}

		/// <summary>
		/// With waitForLoad false, returns false while no result is loaded. With true, it blocks on
		/// LoadedEvent only if the store is busy, and otherwise also returns false. Once a result
		/// is taken, the store is reset so the same result isn't consumed twice.
		/// </summary>
		private bool UpdateHighScores(bool waitForLoad)
		{
			Geometry.XmlDataSlot<HighScoreData> result = highScoreStore;
			if (!result.IsLoaded)
			{
				if (!waitForLoad || !highScoreStore.IsBusy)
				{
					return false;
				}
				result.LoadedEvent.WaitOne();
			}
			var newHighScoreData = result.Data;
			// Data that is null or lacks exactly four mode lists is ignored, and the current data
			// stays.
			if (newHighScoreData != null && newHighScoreData.HighScores != null && newHighScoreData.HighScores.Count == 4)
			{
				highScoreData = newHighScoreData;
			}
			highScoreStore.Reset();

			if (highScoreData == null)
			{
				highScoreData = new HighScoreData();
				highScoreData.Initialize();
			}
			return true;
		}

		/// <summary>
		/// Tests whether a given score should appear in the highscore list
		/// of the current mode and, if asked to, stores it there.
		/// </summary>
		public bool Submit(int score, bool saveScore)
		{
			// A score of zero or less never qualifies and never waits for loading.
			if (score <= 0)
			{
				return false;
			}

			// Wait until the list is loaded before adding new scores.
			UpdateHighScores(true);

			int m = (int)GameSession.Instance.Mode;

			List<HighScoreEntry> modeList = highScoreData.HighScores[m];

			// A score qualifies if it beats any stored score, or if the list still has room.
			// Example: with ten scores whose lowest is 500, a score of 500 fails and 501 passes.
			bool exceedsCurrentScore = false;
			for (int i = 0; i < modeList.Count; ++i)
			{
				if (modeList[i].Score < score)
				{
					exceedsCurrentScore = true;
					break;
				}
			}

			if (!exceedsCurrentScore && modeList.Count >= MaxScores)
			{
				return false;
			}

			// With saveScore false the call is only a test and leaves the list unchanged.
			if (saveScore)
			{
				App.Input.GamerStorageManager gamer = GameSession.Instance.GetDelayedAction().GetSlot(GameSession.Instance.optionalPlayer.Value);
				string playerName;
				if (gamer != null && gamer.Gamer != null)
				{
					playerName = gamer.Gamer.Gamertag;
				}
				else
				{
					// Used when there is no storage slot for the player, or no gamer in that slot.
					playerName = "Guest";
				}

				// Add the new high score...
				HighScoreEntry newEntry = new HighScoreEntry { PlayerName = playerName, Score = score };
				// Compare sorts scores in descending order. List.Sort isn't stable, so equal
				// scores may come out in either order.
				modeList.Add(newEntry);

				// Re-sort the updated list...
				modeList.Sort(this);

				// Trim the list down to the top MaxScores...
				if (modeList.Count > MaxScores)
				{
					// Only one entry was added, so removing the last (lowest) entry restores the
					// MaxScores limit.
					modeList.RemoveAt(modeList.Count - 1);
				}

				// Save the updated high scores to storage...
				SaveHighScoreData();

				ShowScores();

			}

			return true;
		}

		/// <summary>
		/// Saves the high scores to the default shared location.
		/// </summary>
		private void SaveHighScoreData()
		{
			// In trial mode no save starts, and changes last only in memory.
			if (Guide.IsTrialMode)
			{
				return;
			}
			highScoreStore.BeginSave(GameSession.Instance.GetScheduler(), highScoreData, filename);
		}
		#endregion

		/// <summary>
		/// Check the current high score (eg game beat current top)
		/// </summary>
		internal bool IsNewHighScore(int newTimeScore)
		{
			// Only the top entry is compared, because Submit keeps the lists in descending order.
			// With an empty list, any positive score counts as new.
			if (newTimeScore <= 0)
			{
				return false;
			}
			int hsMode = (int)GameSession.Instance.Mode;
			List<HighScoreEntry> list = highScoreData.HighScores[hsMode];

			if (list.Count == 0)
			{
				return true;
			}

			return list[0].Score < newTimeScore;
		}

		/// <summary>
		/// Returns a positive value when x scores lower, so higher scores sort first.
		/// </summary>
		public int Compare(HighScoreEntry x, HighScoreEntry y)
		{
			if (x.Score < y.Score) return 1;
			if (x.Score > y.Score) return -1;
			return 0;
		}

		/// <summary>
		/// Each call replaces the previous request and starts reading the file from the session's
		/// save folder on the scheduler; UpdateHighScores picks up the result.
		/// </summary>
		internal void BeginLoad()
		{
			highScoreStore = new Geometry.StorageRequest<HighScoreData>(GameSession.Instance.GetStorage(), GameSession.Instance.SaveDataFolder);
			highScoreStore.BeginLoad(GameSession.Instance.GetScheduler(), filename);
		}

		#region Local type
		/// <summary>
		/// The three text overlays of one row: rank, score and name.
		/// </summary>
		private sealed class HighScoreRow
		{
			public HighScoreRow(App.Input.MenuBase factory)
			{
				RankEntry = factory.AddOverlay(0, 1, Color.White, 6, 0, 0);
				ScoreEntry = factory.AddOverlay(0, 1, Color.White, 20, 0, 0);
				NameEntry = factory.AddOverlay(0, 1, Color.White, 20, 0, 0);
			}

			public void SetValues(int listIndex, int rank, int score, string name)
			{
				NameEntry.Visible = true;

				// Rows sit 40 units apart starting at 170, so row 2 is at 250.
				int top = 170 + listIndex * 40;

				RankEntry.Position = new Vector2(700f, top);
				ScoreEntry.Position = new Vector2(1152f, top);
				ScoreEntry.Scale = App.Input.SortOrder.Unsorted;
				NameEntry.Position = new Vector2(450f, top);

				RankEntry.Visible = false;
				RankEntry.SetText(rank.ToString());
				ScoreEntry.SetText(score.ToString());
				NameEntry.SetText(name);
				// Hiding a zero score lets the placeholder row show only its message.
				ScoreEntry.Visible = score > 0;
			}

			public void Hide()
			{
				ScoreEntry.Visible = false;
				NameEntry.Visible = false;
				RankEntry.Visible = false;
			}

			public App.Input.RevealingText RankEntry;
			public App.Input.RevealingText ScoreEntry;
			public App.Input.RevealingText NameEntry;
		}
		#endregion
	}
}
