/*
 * Shows a per-track best-time table and fetches online leaderboards for the screen's buttons.
 * LoadContent creates four hidden buttons and fills entries from LIVESupport for track 0.
 * HandleInput cycles the track with wraparound and reloads entries, and Draw renders entries as a
 * table under a title naming the track. Separately, gameState drives the online flow: Update
 * starts a best-time read once the game reports READY and the screen is Idle, and the button
 * handlers start new reads or page turns after moving to a Waiting state. The async callbacks
 * store the LeaderboardReader, move Waiting to Viewing and reveal buttons, falling back to Error
 * after a failed read and Idle after a failed page turn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using quarato.Zenrerix;
using System;
using System.Collections.Generic;
using System.Text;
using quarato.XNA;

namespace quarato.CroMagRally.Screens
{
	// Displays the per-track leaderboards and lets the user page through them.
	public class LeaderboardsScreen : quarato.XNA.ScreenManager.GameScreen
	{
		/// <summary>
		/// Online read progress: each Waiting state becomes its matching Viewing state when a
		/// callback completes, and Viewing turns back into Waiting when a page is requested. Idle
		/// lets Update start a fresh best-time read; Error is set only when a full read fails, and
		/// it blocks that automatic read.
		/// </summary>
		private enum GameState
		{
			Error,
			WaitingForBestScoreLeaderboard,
			ViewingBestScoreLeaderboard,
			WaitingForBestTimeLeaderboard,
			ViewingBestTimeLeaderboard,
			Idle,
		}

		/// <summary>
		/// Leaderboard ids passed as the second argument of LeaderboardIdentity.Create, paired with
		/// the BestTimeLifeTime and BestScoreLifeTime keys.
		/// </summary>
		private const int BestTimeLeaderboard = 0;
		private const int BestScoreLeaderboard = 1;
		private const int LeaderboardPageSize = 5;		// number of entries on a leaderboard page
		static readonly StringBuilder headerString = new StringBuilder(); // leaderboard state text
		
		SpriteFont titleFont;
		SpriteFont mainFont;
		SpriteFont detailFont;
		Texture2D backgroundTexture;
		Texture2D leftShoulder;
		Texture2D rightShoulder;

		List<quarato.XNA.Button> buttonList = new List<quarato.XNA.Button>();
		quarato.XNA.Button bestScoresButton;
		quarato.XNA.Button bestTimesButton;
		quarato.XNA.Button pageUpButton;
		quarato.XNA.Button pageDownButton;

		GameState gameState = GameState.Idle;				// leaderboard data download state
		int currentTrack = 0;								// what track we're currently viewing
		/// <summary>
		/// Assigned only by LeaderboardReadCallback; the page handlers and page callbacks then
		/// reuse it, so it stays null until the first read completes.
		/// </summary>
		LeaderboardReader leaderboardReader;
		/// <summary>
		/// Rows shown by DrawBestTimeLeaderboard; LIVESupport.LoadLeaderboard refills it whenever
		/// the track changes.
		/// </summary>
		List<LIVESupport.LeaderboardEntry2> entries = new List<LIVESupport.LeaderboardEntry2>();
		
		public LeaderboardsScreen()
		{
			// The screen appears at once but takes one second to leave; Draw multiplies every
			// color by TransitionAlpha so text and background fade with it.
			TransitionOnTime  = TimeSpan.FromSeconds(0.0);
			TransitionOffTime = TimeSpan.FromSeconds(1.0);
		}

		public override void LoadContent()
		{
			EnabledGestures = GestureType.VerticalDrag | GestureType.Flick | GestureType.DragComplete;

			ContentManager content = ScreenManager.Game.Content;
			backgroundTexture = content.Load<Texture2D>(@"Screens\LeaderboardBackground");

			leftShoulder = content.Load<Texture2D>(@"xboxControllerLeftShoulder");
			rightShoulder = content.Load<Texture2D>(@"xboxControllerRightShoulder");

			titleFont = content.Load<SpriteFont>(@"Font\MenuTitle");
			mainFont = content.Load<SpriteFont>(@"Font\MenuHeader");
			detailFont = content.Load<SpriteFont>(@"Font\MenuDetail");

			// Create our buttons
			bestTimesButton = new quarato.XNA.Button(ScreenManager.GraphicsDevice, mainFont, Strings.race);
			// Buttons sit in one row at y 420, each 154 wide: 5 to 159 and 164 to 318, then a
			// wider gap before 402 to 556 and 561 to 715. All start hidden and are made visible
			// only by the read and page callbacks.
			bestTimesButton.Position = new Vector2(5, 420);
			bestTimesButton.Size = new Vector2(154, 50);
			bestTimesButton.IsVisible = false;
			bestTimesButton.OnClick += OnBestTimeButtonClicked;
			buttonList.Add(bestTimesButton);
			
			bestScoresButton = new quarato.XNA.Button(ScreenManager.GraphicsDevice, mainFont, Strings.gather_lower);
			bestScoresButton.Position = new Vector2(164, 420);
			bestScoresButton.Size = new Vector2(154, 50);
			bestScoresButton.IsVisible = false;
			bestScoresButton.OnClick += OnBestScoreButtonClicked;
			buttonList.Add(bestScoresButton);

			pageUpButton = new quarato.XNA.Button(ScreenManager.GraphicsDevice, mainFont, Strings.page_up);
			pageUpButton.Position = new Vector2(402, 420);
			pageUpButton.Size = new Vector2(154, 50);
			pageUpButton.IsVisible = false;
			pageUpButton.OnClick += OnPageUpButtonClicked;
			buttonList.Add(pageUpButton);

			pageDownButton = new quarato.XNA.Button(ScreenManager.GraphicsDevice, mainFont, Strings.page_down);
			pageDownButton.Position = new Vector2(561, 420);
			pageDownButton.Size = new Vector2(154, 50);
			pageDownButton.IsVisible = false;
			pageDownButton.OnClick += OnPageDownButtonClicked;
			buttonList.Add(pageDownButton);

			// Fills entries for track 0 so the first Draw already has rows; HandleInput repeats
			// this call after every track change.
			LIVESupport.LoadLeaderboard(currentTrack, entries);

			base.LoadContent();
		}
		
		public override void  Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			C12Game game = C12Game.Game;
			// Requires both READY and Idle, and switches to a Waiting state before BeginRead, so
			// later frames do not start a second read while this one is outstanding. The gamer is
			// passed as the async state because each callback acts only when that state is a
			// SignedInGamer.
			if (game.Gamestate == C12Game.LIVEState.READY && gameState == GameState.Idle)
			{
				SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];
				gameState = GameState.WaitingForBestTimeLeaderboard;
				LeaderboardIdentity leaderboardId = LeaderboardIdentity.Create(LeaderboardKey.BestTimeLifeTime, BestTimeLeaderboard);
				LeaderboardReader.BeginRead(leaderboardId, gamer, LeaderboardPageSize, LeaderboardReadCallback, gamer);
			}
		}

		public override void Draw(GameTime gameTime)
		{
			// Draw the background
			Color backgroundColor = Color.White * TransitionAlpha;
			// The background is stretched to the whole viewport, while all text is placed from
			// TitleSafeArea.
			Rectangle fullscreen = ScreenManager.GraphicsDevice.Viewport.Bounds;
			ScreenManager.SpriteBatch.Begin();
			ScreenManager.SpriteBatch.Draw(backgroundTexture, fullscreen, backgroundColor);

			headerString.Clear();
			headerString.AppendFormat("({0})", Strings.race);
			
			DrawBestTimeLeaderboard();

			// Draw our title column
			Vector2 p = new Vector2(C12Game.Game.GraphicsDevice.Viewport.TitleSafeArea.Left, C12Game.Game.GraphicsDevice.Viewport.TitleSafeArea.Top);
			// HandleInput keeps currentTrack between 0 and NUM_SAVEABLETRACKS - 1, and it indexes
			// gTrackNames for the title.
			ScreenManager.SpriteBatch.DrawString(titleFont, string.Format("High Scores ({0})", GlobalMembersInfobar.gTrackNames[currentTrack]), p, backgroundColor);

			ScreenManager.SpriteBatch.End();

			base.Draw(gameTime);
		}

		// Draws the entries in the best times leaderboard
		protected void DrawBestTimeLeaderboard()
		{
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
			// The header row sits 100 pixels below the top of the title-safe area; the other
			// columns use fixed x values 540, 760 and 940 whatever the viewport width.
			Vector2 position = new Vector2(C12Game.Game.GraphicsDevice.Viewport.TitleSafeArea.Left, C12Game.Game.GraphicsDevice.Viewport.TitleSafeArea.Top + 100);
			string name;
			spriteBatch.DrawString(mainFont, Strings.gamer, position, Color.Turquoise * TransitionAlpha);

			position.X = 540.0f;
			spriteBatch.DrawString(mainFont, Strings.best_time, position, Color.Turquoise * TransitionAlpha);

			position.X = 760.0f;
			spriteBatch.DrawString(mainFont, "Position", position, Color.Turquoise * TransitionAlpha);

			position.X = 940.0f;
			spriteBatch.DrawString(mainFont, "Date", position, Color.Turquoise * TransitionAlpha);

			// Together with the next line this moves down by exactly one detailFont.LineSpacing
			// from the header row and resets x; with a LineSpacing of 30 and the header at Top +
			// 100, the first entry is drawn at Top + 130.
			position.Y += detailFont.LineSpacing - 20;

			position = new Vector2(C12Game.Game.GraphicsDevice.Viewport.TitleSafeArea.Left, position.Y + 20);

			for (int index = 0; index < entries.Count; index++)
			{
			   LIVESupport.LeaderboardEntry2 entry = entries[index];

				name = entry.Name;

				position.X = C12Game.Game.GraphicsDevice.Viewport.TitleSafeArea.Left;

				// A row is highlighted in yellow when its name equals the gamertag of the gamer
				// signed in at ControllingPlayer; with no gamer signed in there, the null check
				// makes every row white.
				bool isOwnEntry = Gamer.SignedInGamers[(PlayerIndex)ControllingPlayer] != null && name == Gamer.SignedInGamers[(PlayerIndex)ControllingPlayer].Gamertag;
				Color color = isOwnEntry ? Color.Yellow * TransitionAlpha : Color.White * TransitionAlpha;

				// Draw the gamertag
				spriteBatch.DrawString(detailFont, name, position, color);

				// Time
				position.X = 540.0f;
				StringBuilder temp = new StringBuilder();
				// Minutes and seconds are padded to two digits and milliseconds to three, so 1
				// minute, 5 seconds and 42 ms becomes 01:05.042.
				temp.AppendFormat("{0:D2}:{1:D2}{2}{3:D3}", entry.Time.Minutes, entry.Time.Seconds, ".", entry.Time.Milliseconds);
				spriteBatch.DrawString(detailFont, temp, position, color);

				// Position
				position.X = 760.0f;
				spriteBatch.DrawString(detailFont, entry.position.ToString(), position, color);

				// date completed
				position.X = 940.0f;
				spriteBatch.DrawString(detailFont, entry.Date.ToShortDateString(), position, color);

				// Entry rows are spaced 4 pixels tighter than the font's LineSpacing.
				position.Y += detailFont.LineSpacing - 4;
			}
		}

		public override void HandleInput(quarato.XNA.ScreenManager.InputState input, GameTime gameTime)
		{
			base.HandleInput(input, gameTime);
			PlayerIndex index;

			// Look for any idle back button presses. This uses the new button
			// support added to GamePadState, which allows us to handle presses of
			// the start and back buttons in to the common ScreenManager code.
			if (input.IsBackButtonPressed(ControllingPlayer.Value) ||
				input.IsNewButtonPress(Buttons.Back, ControllingPlayer, out index))
			{
				// The sound plays before ExitScreen starts the one-second off transition set in
				// the constructor.
				quarato.Zenrerix.GlobalMembersAudio.OAL_PlaySound2D_Parms(Zenrerix.SoundEffectNum.SND_MenuBack, (-0.5f), quarato.Zenrerix.GlobalMembersRandom.RandomRange_Float((0.66f), (1.0f)), (1f), false, (
					true));

				ExitScreen();
			} else
			{
				// Change track selection
				if (input.IsNewButtonPress(Buttons.LeftShoulder, ControllingPlayer, out index) ||
					input.IsNewButtonPress(Buttons.DPadLeft, ControllingPlayer, out index) ||
					input.IsNewButtonPress(Buttons.LeftThumbstickLeft, ControllingPlayer, out index))
				{
					// Wraps around: moving left from track 0 goes to NUM_SAVEABLETRACKS - 1, and
					// the right-hand branch below wraps the last track back to 0.
					if (currentTrack == 0)
						currentTrack = C12Game.NUM_SAVEABLETRACKS - 1;
					else
						currentTrack--;
					quarato.Zenrerix.GlobalMembersAudio.OAL_PlaySound2D_Parms((Zenrerix.SoundEffectNum.SND_MenuBack), (-0.5f), quarato.Zenrerix.GlobalMembersRandom.RandomRange_Float((0.66f), (1.0f)), (1f), false, (true));
					// Reloads entries for the new track; gameState and any online reader are left
					// unchanged.
					LIVESupport.LoadLeaderboard(currentTrack, entries);
				}

				// Change track selection
				if (input.IsNewButtonPress(Buttons.RightShoulder, ControllingPlayer, out index) ||
					input.IsNewButtonPress(Buttons.DPadRight, ControllingPlayer, out index) ||
					input.IsNewButtonPress(Buttons.RightThumbstickRight, ControllingPlayer, out index))
				{
					if (currentTrack == C12Game.NUM_SAVEABLETRACKS - 1)
						currentTrack = 0;
					else
						currentTrack++;
					quarato.Zenrerix.GlobalMembersAudio.OAL_PlaySound2D_Parms((Zenrerix.SoundEffectNum.SND_MenuBack), (-0.5f), quarato.Zenrerix.GlobalMembersRandom.RandomRange_Float((0.66f), (1.0f)), (1f), false, (true));
					LIVESupport.LoadLeaderboard(currentTrack, entries);
				}
			}
		}
		
		// Called when the score button is clicked.
		protected void OnBestScoreButtonClicked(object sender)
		{
			SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];

			// Update our UI
			bestScoresButton.IsVisible = false;
			// All four buttons stay hidden until LeaderboardReadCallback runs; it shows the score
			// and time buttons again, and shows the page buttons only if the reader can page.
			bestTimesButton.IsVisible = false;
			pageUpButton.IsVisible = false;
			pageDownButton.IsVisible = false;

			// Fetch our leaderboard information
			gameState = GameState.WaitingForBestScoreLeaderboard;
			// Same flow as the time button but with the BestScoreLifeTime key and id 1; the
			// Waiting state set just above tells the callback which Viewing state to enter.
			LeaderboardIdentity leaderboardId = LeaderboardIdentity.Create(LeaderboardKey.BestScoreLifeTime, BestScoreLeaderboard);
			LeaderboardReader.BeginRead(leaderboardId, gamer, LeaderboardPageSize, LeaderboardReadCallback, gamer);
		}

		// Called when the time button is clicked.
		protected void OnBestTimeButtonClicked(object sender)
		{
			SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];

			// Update our UI
			bestScoresButton.IsVisible = false;
			bestTimesButton.IsVisible = false;
			pageUpButton.IsVisible = false;
			pageDownButton.IsVisible = false;

			// Fetch our leaderboard information
			gameState = GameState.WaitingForBestTimeLeaderboard;
			// Restarts the best-time read from its first page, and leaderboardReader is replaced
			// when the callback completes.
			LeaderboardIdentity leaderboardId = LeaderboardIdentity.Create(LeaderboardKey.BestTimeLifeTime, BestTimeLeaderboard);
			LeaderboardReader.BeginRead(leaderboardId, gamer, LeaderboardPageSize, LeaderboardReadCallback, gamer);
		}


		protected void OnPageUpButtonClicked(object sender)
		{
			SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];

			// Update our UI
			bestScoresButton.IsVisible = false;
			bestTimesButton.IsVisible = false;
			pageUpButton.IsVisible = false;
			pageDownButton.IsVisible = false;

			// Misc cleanup before we do the next loading
			switch (gameState)
			{
				// Turns Viewing back into the matching Waiting state so the page callback can
				// return it to Viewing; any other state is left as it is.
				case GameState.ViewingBestScoreLeaderboard:
					gameState = GameState.WaitingForBestScoreLeaderboard;
					break;
				case GameState.ViewingBestTimeLeaderboard:
					gameState = GameState.WaitingForBestTimeLeaderboard;
					break;
			}

			// Load our next page
			try
			{
				// leaderboardReader is only set after a read completes. The try block keeps a
				// failed or early call here from escaping the click handler. In that case the
				// screen drops back to Idle, as a failed page turn does, and Update reads again.
				leaderboardReader.BeginPageUp(LeaderboardPageUpCallback, gamer);
			}
			catch (Exception)
			{ gameState = GameState.Idle; }
		}


		protected void OnPageDownButtonClicked(object sender)
		{
			SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];

			// Update our UI
			bestScoresButton.IsVisible = false;
			bestTimesButton.IsVisible = false;
			pageUpButton.IsVisible = false;
			pageDownButton.IsVisible = false;

			// Misc cleanup before we do the next loading
			switch (gameState)
			{
				case GameState.ViewingBestScoreLeaderboard:
					gameState = GameState.WaitingForBestScoreLeaderboard;
					break;
				case GameState.ViewingBestTimeLeaderboard:
					gameState = GameState.WaitingForBestTimeLeaderboard;
					break;
			}

			// Load our next page
			try
			{
				// Same guard as page-up: any exception here returns the screen to Idle, and Update
				// then reads the best-time board again from the start.
				leaderboardReader.BeginPageDown(LeaderboardPageDownCallback, gamer);
			}
			catch (Exception)
			{ gameState = GameState.Idle; }
		}

		//////////
		// ASYNCHRONOUS CALLBACKS
		//////////

		// Callback which fires once our leaderboard data download is complete.
		// We store it in a variable, and then switch to our main state. 
		protected void LeaderboardReadCallback(IAsyncResult result)
		{
			// Results without a SignedInGamer as their async state are ignored entirely, leaving
			// gameState and the button visibility unchanged.
			SignedInGamer gamer = result.AsyncState as SignedInGamer;
			if (gamer != null)
			{
				try
				{
					// The reader is kept for later BeginPageUp and BeginPageDown calls.
					leaderboardReader = LeaderboardReader.EndRead(result);
					pageUpButton.IsVisible = leaderboardReader.CanPageUp;
					pageDownButton.IsVisible = leaderboardReader.CanPageDown;

					switch (gameState)
					{
						case GameState.WaitingForBestScoreLeaderboard:
							gameState = GameState.ViewingBestScoreLeaderboard;
							break;
						case GameState.WaitingForBestTimeLeaderboard:
							gameState = GameState.ViewingBestTimeLeaderboard;
							break;
					}
				}
				catch (Exception)
				{
					// Error is not Idle, so Update will not retry on its own; the score and time
					// buttons are still shown below, so the user can start a new read.
					gameState = GameState.Error;
					pageUpButton.IsVisible = false;
					pageDownButton.IsVisible = false;
				}

				// Show UI widgets
				bestScoresButton.IsVisible = true;
				bestTimesButton.IsVisible = true;
			}
		}

		protected void LeaderboardPageUpCallback(IAsyncResult result)
		{
			SignedInGamer gamer = result.AsyncState as SignedInGamer;
			if (gamer != null)
			{
				try
				{
					// The existing reader is updated in place; its CanPageUp and CanPageDown then
					// describe the new page.
					leaderboardReader.EndPageUp(result);
					pageUpButton.IsVisible = leaderboardReader.CanPageUp;
					pageDownButton.IsVisible = leaderboardReader.CanPageDown;
					
					switch (gameState)
					{
						case GameState.WaitingForBestScoreLeaderboard:
							gameState = GameState.ViewingBestScoreLeaderboard;
							break;
						case GameState.WaitingForBestTimeLeaderboard:
							gameState = GameState.ViewingBestTimeLeaderboard;
							break;
					}
				}
				catch (Exception)
				{
					// A failed page turn goes to Idle rather than Error, so on the next frame
					// Update starts a fresh best-time read from the first page, even if the score
					// board was being viewed.
					gameState = GameState.Idle;
					pageUpButton.IsVisible = false;
					pageDownButton.IsVisible = false;
				}

				// Show UI widgets
				bestScoresButton.IsVisible = true;
				bestTimesButton.IsVisible = true;
			}
		}

		protected void LeaderboardPageDownCallback(IAsyncResult result)
		{
			SignedInGamer gamer = result.AsyncState as SignedInGamer;
			if (gamer != null)
			{
				try
				{
					// Mirrors the page-up callback, including the fall back to Idle on failure.
					leaderboardReader.EndPageDown(result);
					pageUpButton.IsVisible = leaderboardReader.CanPageUp;
					pageDownButton.IsVisible = leaderboardReader.CanPageDown;
					
					switch (gameState)
					{
						case GameState.WaitingForBestScoreLeaderboard:
							gameState = GameState.ViewingBestScoreLeaderboard;
							break;
						case GameState.WaitingForBestTimeLeaderboard:
							gameState = GameState.ViewingBestTimeLeaderboard;
							break;
					}
				}
				catch (Exception)
				{
					gameState = GameState.Idle;
					pageUpButton.IsVisible = false;
					pageDownButton.IsVisible = false;
				}

				// Show UI widgets
				bestScoresButton.IsVisible = true;
				bestTimesButton.IsVisible = true;
			}
		}
	}
}
