/*
 * Runs a card game in a WPF window by chaining storyboard animations. Each player action (draw,
 * use or discard) starts an animation, and the animation's Completed handler applies the change,
 * plays a sound, and then calls MainLoop or ChangeTurn to move the game on. The start dialog sets
 * 2 or 3 players; InitializeGame builds the players and piles once per game, and InitializeHand
 * deals six cards to each player at the start of every hand. MainLoop lets a computer player pick
 * its action, while the user's turn waits for clicks on the draw pile or on a hand card, which
 * opens an operation pad. The fields currentPlayerIndex, movingCard, dialogActivated and the pad's
 * Tag are shared by every step and decide when user clicks are accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;


namespace NMille
{
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Assumed height of one player's field; InitializeGame uses it to centre each field
		/// vertically inside that player's equal band of the background height.
		/// </summary>
		const double PlayerHeight = 400;
		const double CardHeight = 140;
		const double DrawPileHeight = CardHeight + 20 + 140;
		const double PlayerVerticalMargin = 5;

		/// <summary>
		/// Set to 2 or 3 by the start dialog buttons; it decides how many players InitializeGame
		/// creates and how tall the background and card field become.
		/// </summary>
		int playerCount;
		List<Player> playerList = new List<Player>();
		/// <summary>
		/// Index into playerList of the player whose turn it is. The value -1, set when the score
		/// summary opens, means no hand is in progress, and MainLoop checks for it before indexing
		/// playerList.
		/// </summary>
		int currentPlayerIndex = -1;

		GameInfo gameInfo;
		DrawPile drawPile;
		DiscardPile discardPile;
		OperationPad operationPad;
		/// <summary>
		/// The storyboard that is currently animating a card. Each action replaces it with a new
		/// one, and the matching Completed handler detaches itself and calls Remove on it.
		/// </summary>
		Storyboard storyboardMovingCard;
		/// <summary>
		/// Non-null while a card animation or its score update is running. The completed handlers
		/// read it to finish the move and then clear it, and both user click handlers ignore clicks
		/// while it is set.
		/// </summary>
		Card movingCard;
		
		/// <summary>
		/// True once the current hand has been extended. It changes the distance the score summary
		/// treats as a finished trip from 700 to 1000, and InitializeHand resets it for every hand.
		/// </summary>
		bool extension = false;
		/// <summary>
		/// True while a dialog or the opening deal owns the screen; both user click handlers ignore
		/// input while it is set.
		/// </summary>
		bool dialogActivated = false;
		
		/// <summary>
		/// Played once after each completed draw, use or discard animation.
		/// </summary>
		System.Media.SoundPlayer soundPlayerCard;
		

		public MainWindow()
		{
			// Must run first, because the drawing brushes below are looked up by key in the
			// resources that InitializeComponent loads.
			InitializeComponent();

			// 図形リソース用
			SetDrawingBrushRenderOptions("drawingBrushDistance25");
			SetDrawingBrushRenderOptions("drawingBrushDistance50");
			SetDrawingBrushRenderOptions("drawingBrushDistance75");
			SetDrawingBrushRenderOptions("drawingBrushDistance100");
			SetDrawingBrushRenderOptions("drawingBrushDistance200");
			SetDrawingBrushRenderOptions("drawingBrushAccident");
			SetDrawingBrushRenderOptions("drawingBrushOutOfGas");
			SetDrawingBrushRenderOptions("drawingBrushFlatTire");
			SetDrawingBrushRenderOptions("drawingBrushSpeedLimit");
			SetDrawingBrushRenderOptions("drawingBrushStop");
			SetDrawingBrushRenderOptions("drawingBrushRepairs");
			SetDrawingBrushRenderOptions("drawingBrushGasoline");
			SetDrawingBrushRenderOptions("drawingBrushSpareTire");
			SetDrawingBrushRenderOptions("drawingBrushEndOfLimit");
			SetDrawingBrushRenderOptions("drawingBrushRoll");
			SetDrawingBrushRenderOptions("drawingBrushDrivingAce");
			SetDrawingBrushRenderOptions("drawingBrushExtraTank");
			SetDrawingBrushRenderOptions("drawingBrushPunctureProof");
			SetDrawingBrushRenderOptions("drawingBrushRightOfWay");
			SetDrawingBrushRenderOptions("drawingBrushReverseSide");
		}

		/// <summary>
		/// Loads the card sound from an embedded resource, puts the assembly's informational
		/// version in the title bar, and shows the start dialog. The game itself begins only when a
		/// start button is pressed.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// 効果音のセット
			soundPlayerCard = new System.Media.SoundPlayer(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("NMille.Resource.bachi.wav"));

			// バージョン情報をタイトルバーに表示する。
			System.Reflection.AssemblyInformationalVersionAttribute attr = (System.Reflection.AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyInformationalVersionAttribute));
			this.Title = "NMille Version " + attr.InformationalVersion;

			// スタートダイアログを表示
			ShowStartDialog();
		}

		/// <summary>
		/// Looks up a DrawingBrush by key and asks WPF to cache its rendered content. The cache is
		/// kept while the scale stays between half and one and a half times the cached size, and
		/// bitmap scaling is set to low quality. The brush is frozen last, because a frozen brush
		/// can no longer take these attached property settings.
		/// </summary>
		private void SetDrawingBrushRenderOptions(string resourceName)
		{
			DrawingBrush db = (DrawingBrush)this.FindResource(resourceName);
			RenderOptions.SetBitmapScalingMode(db, BitmapScalingMode.LowQuality);
			RenderOptions.SetCacheInvalidationThresholdMinimum(db, 0.5);
			RenderOptions.SetCacheInvalidationThresholdMaximum(db, 1.5);
			RenderOptions.SetCachingHint(db, CachingHint.Cache);
			db.Freeze();
		}

		/// <summary>
		/// Refits the game area and each of the three dialog canvases to the new grid size. Each
		/// canvas keeps its design Width and Height and is scaled uniformly by the smaller of the
		/// two ratios, so it fits without distortion. For example, a 1200×800 grid and a 1600×1000
		/// canvas give min(0.75, 0.8) = 0.75. The casts assume each RenderTransform is a
		/// ScaleTransform.
		/// </summary>
		private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			ScalingDeck(e.NewSize.Width, e.NewSize.Height);

			{
				double scale = Math.Min(e.NewSize.Width / canvasScoreSummary.Width, e.NewSize.Height / canvasScoreSummary.Height);
				((ScaleTransform)canvasScoreSummary.RenderTransform).ScaleX = scale;
				((ScaleTransform)canvasScoreSummary.RenderTransform).ScaleY = scale;
			}

			{
				double scale = Math.Min(e.NewSize.Width / canvasStartDialog.Width, e.NewSize.Height / canvasStartDialog.Height);
				((ScaleTransform)canvasStartDialog.RenderTransform).ScaleX = scale;
				((ScaleTransform)canvasStartDialog.RenderTransform).ScaleY = scale;
			}

			{
				double scale = Math.Min(e.NewSize.Width / canvasExtensionDialog.Width, e.NewSize.Height / canvasExtensionDialog.Height);
				((ScaleTransform)canvasExtensionDialog.RenderTransform).ScaleX = scale;
				((ScaleTransform)canvasExtensionDialog.RenderTransform).ScaleY = scale;
			}
		}

		/// <summary>
		/// Applies one uniform scale to both the background and the card field, taken from the
		/// background's size, so cards on the field stay aligned with the player fields drawn
		/// beneath them. It is called on resize and again after the start dialog changes the
		/// background height.
		/// </summary>
		private void ScalingDeck(double windowWidth, double windowHeight)
		{
			double scale = Math.Min(windowWidth / canvasBackground.Width, windowHeight / canvasBackground.Height);
			((ScaleTransform)canvasBackground.RenderTransform).ScaleX = scale;
			((ScaleTransform)canvasBackground.RenderTransform).ScaleY = scale;

			((ScaleTransform)canvasCardField.RenderTransform).ScaleX = scale;
			((ScaleTransform)canvasCardField.RenderTransform).ScaleY = scale;
		}

		/// <summary>
		/// Builds one game's objects from playerCount. The last player in the list is the user and
		/// the others are computer players, so with 3 players the order is Com 1, Com 2, You. Every
		/// player receives the full list only after all of them exist. The operation pad is created
		/// here, but InitializeHand adds it to the card field, because InitializeHand clears that
		/// field for every hand.
		/// </summary>
		private void InitializeGame()
		{
			// プレイヤーの作成
			canvasBackground.Children.Clear();
			canvasCardField.Children.Clear();
			playerList.Clear();

			for (int i = 0; i < this.playerCount; i++)
			{
				Player player;

				if (i == this.playerCount - 1)
				{
					player = new UserPlayer("You");
				}
				else
				{
					player = new ComPlayer("Com " + (i + 1));
				}

				// Only the user player raises card clicks; computer players act through MainLoop.
				if (player is UserPlayer)
				{
					((UserPlayer)player).CardClicked += UserPlayer_CardClicked;
				}

				player.PlayerField.SetValue(Canvas.LeftProperty, (double)360);
				// Each player gets an equal band of the background height and is centred in it.
				// With 2 players and a height of 820, each band is 410, so the second player's top
				// is 410 + (410 - 400) / 2 = 415.
				player.PlayerField.SetValue(Canvas.TopProperty, this.canvasBackground.Height / this.playerCount * i + (this.canvasBackground.Height / this.playerCount - PlayerHeight)/2);
				canvasBackground.Children.Add(player.PlayerField);

				this.playerList.Add(player);
			}

			foreach (Player player in this.playerList)
			{
				player.SetPlayerList(this.playerList);
			}

			// ゲーム情報の作成と追加
			gameInfo = new GameInfo();
			gameInfo.SetValue(Canvas.LeftProperty, (double)20);
			// The info panel, draw pile and discard pile are stacked on the left, placed relative
			// to the vertical centre, so the layout works for either background height.
			gameInfo.SetValue(Canvas.TopProperty, this.canvasBackground.Height / 2 - 410);
			canvasBackground.Children.Add(gameInfo);

			// ドローパイルの作成
			drawPile = new DrawPile();
			drawPile.SetValue(Canvas.LeftProperty, (double)20);
			drawPile.SetValue(Canvas.TopProperty, this.canvasBackground.Height / 2 - 320);
			// Only the draw pile reports clicks here; the discard pile gets no click handler.
			drawPile.CardClicked += CardOnDrawPile_Clicked;
			canvasBackground.Children.Add(drawPile);

			// ディスカードパイルの作成
			discardPile = new DiscardPile();
			discardPile.SetValue(Canvas.LeftProperty, (double)20);
			discardPile.SetValue(Canvas.TopProperty, this.canvasBackground.Height / 2 + 20);
			canvasBackground.Children.Add(discardPile);

			// オペレーションパッドの作成（その他オブジェクトとの重なり回避のためにzIndexは最大に）
			operationPad = new OperationPad();
			operationPad.Visibility = Visibility.Hidden;
			operationPad.SetValue(Panel.ZIndexProperty, 2000);
			// The pad's Use or Discard choice comes back through operationPad_OperationSelected.
			operationPad.OperationSelected += operationPad_OperationSelected;
		}

		/// <summary>
		/// Resets the players and both piles for a new hand, puts every draw-pile card hidden on
		/// the card field at the pile's position, and starts the deal animation. The deal only
		/// moves the cards; storyboardInitialSuffleCard_Completed is what hands them to the
		/// players. Input stays blocked from here until the deal and the flip of the user's cards
		/// have finished.
		/// </summary>
		private void InitializeHand()
		{
			// ダイアログ類操作不能状態
			this.dialogActivated = true;

			// 延長操作初期化
			this.extension = false;

			// 場カードをクリア
			canvasCardField.Children.Clear();
			// Clearing the field also removes the operation pad, so it is added back for every
			// hand.
			canvasCardField.Children.Add(operationPad);

			// プレイヤーの持ち札と場をクリア
			foreach (Player player in this.playerList)
			{
				player.InitializeHand();
			}

			// 道中札パイルをクリア
			drawPile.Initialize();

			// ドローパイルの最初のカードをセットする
			const int zIndexInitialValue = 100; // 場に並べるカードのZインデックスの開始値。あまりに小さいと他のオブジェクトの前面に出てしまう
			Point refPoint = drawPile.GetCardPos();
			// The loop runs backwards, so index 0 gets the highest ZIndex and lies on top of the
			// stack. With 50 cards, index 0 gets 149 and index 49 gets 100.
			for (int i = drawPile.CardCount - 1; i >= 0; i--)
			{
				Card card = drawPile.SeekCard(i);
				card.SetValue(Canvas.TopProperty, refPoint.Y);
				card.SetValue(Canvas.LeftProperty, refPoint.X);
				card.SetValue(Panel.ZIndexProperty, zIndexInitialValue + (drawPile.CardCount - 1 - i));
				card.Visibility = Visibility.Hidden;
				canvasCardField.Children.Add(card);
			}

			// トラッシュパイルをクリア
			discardPile.Initialize();

			// ゲーム情報ハンド開催
			gameInfo.StartHand();

			// ストーリーボード作成＆イベントハンドラセット＆アニメーション生成と開始
			this.storyboardMovingCard = new Storyboard();
			this.storyboardMovingCard.Completed += storyboardInitialSuffleCard_Completed;
			// Deals in rounds: in round j, player i gets the card at index j * playerCount + i for
			// slot j + 1, with a start delay of 100 ms times that index, so cards fly out one
			// after another. With 3 players, the card for Com 2's third slot is index 2 * 3 + 1 =
			// 7 and starts 700 ms in.
			for (int j = 0; j < 6; j++)
			{
				for (int i = 0; i < this.playerList.Count; i++)
				{
					// 表示して場へ移動、めくるのは後で
					Card card = drawPile.SeekCard((j * this.playerList.Count) + i);
					Point pos = this.playerList[i].PlayerField.GetCardSlotPos(j + 1);
					card.Visibility = Visibility.Visible;

					TimeSpan delayBy;
					Timeline timeline = card.CreateMoveAnimation(pos, 500, 1, 0, TimeSpan.FromMilliseconds(100 * (((j * this.playerList.Count)) + i)), out delayBy);
					storyboardMovingCard.Children.Add(timeline);
				}
			}
			// The two cards just after the dealt ones are made visible, so the pile shows cards
			// beneath the ones flying away.
			drawPile.SeekCard((this.playerList.Count * 6) + 0).Visibility = Visibility.Visible;
			drawPile.SeekCard((this.playerList.Count * 6) + 1).Visibility = Visibility.Visible;
			storyboardMovingCard.Begin();

		}
		/// <summary>
		/// After the deal animation ends, takes cards from the pile with GetCard in the same
		/// round-by-round order the animation used, sets each at its slot and gives it to its
		/// player. The animation and the hand contents therefore depend on both loops keeping the
		/// same ordering. If the user is among the players, a second storyboard turns over the
		/// user's six cards before play starts; otherwise the dealer gets the turn at once.
		/// </summary>
		private void storyboardInitialSuffleCard_Completed(object sender, EventArgs e)
		{
			// フラグ
			bool userPlayerInclude = false;

			// その他の移動アニメーションが終わった後にトリガー
			for (int j = 0; j < 6; j++)
			{
				for (int i = 0; i < this.playerList.Count; i++)
				{
					Card card = this.drawPile.GetCard();
					card.SetAppearance(playerList[i].PlayerField.GetCardSlotPos(j + 1), 500, 1, 0);
					this.playerList[i].SetCard(card, (j + 1));

					if (this.playerList[i] is UserPlayer)
					{
						userPlayerInclude = true;
					}
				}
			}

			// 後始末
			this.storyboardMovingCard.Completed -= storyboardInitialSuffleCard_Completed;
			// Remove releases this storyboard's hold on the animated properties, so the cards now
			// depend on the state applied to them just above. The handler is detached first so it
			// cannot run again.
			this.storyboardMovingCard.Remove();

			if (userPlayerInclude)
			{
				// ストーリーボード作成＆イベントハンドラセット＆アニメーション生成と開始
				this.storyboardMovingCard = new Storyboard();
				this.storyboardMovingCard.Completed += storyboardInitialOpenCard_Completed;

				foreach (Player player in this.playerList)
				{
					if (player is UserPlayer)
					{
						// Slots are numbered 1 to 6, matching the j + 1 used when dealing.
						for (int i = 1; i < 7; i++)
						{
							Card card = player.GetCard(i);
							this.storyboardMovingCard.Children.Add(card.CreateOpenAnimationPart(TimeSpan.FromMilliseconds(0)));
						}
					}
				}
				this.storyboardMovingCard.Begin();
			}
			else
			{
				// ダイアログ類操作可能状態へ
				this.dialogActivated = false;

				// ゲーム開始
				this.playerList[currentPlayerIndex].SetTurn(true);
				MainLoop();
			}
		}
		/// <summary>
		/// Calls Open on each of the user's six cards once the flip animation ends, then discards
		/// the storyboard, re-enables input and gives the dealer (currentPlayerIndex) the first
		/// turn.
		/// </summary>
		private void storyboardInitialOpenCard_Completed(object sender, EventArgs e)
		{
			// その他の移動アニメーションが終わった後にトリガー
			foreach (Player player in this.playerList)
			{
				if (player is UserPlayer)
				{
					for (int i = 1; i < 7; i++)
					{
						Card card = player.GetCard(i);
						card.Open();
					}
				}
			}

			// 後始末
			this.storyboardMovingCard.Completed -= storyboardInitialOpenCard_Completed;
			this.storyboardMovingCard.Remove();

			// ダイアログ類操作可能状態へ
			this.dialogActivated = false;

			// ゲーム開始
			this.playerList[currentPlayerIndex].SetTurn(true);
			MainLoop();
		}

		/// <summary>
		/// Starts the current player's draw animation; the pile and the hand are updated only when
		/// it completes. Pile index 0 is stored as movingCard so the click checks see a card in
		/// motion. The loop shows up to count further cards, starting at index 2 and stopping at
		/// the end of the pile; with count 1 and 10 cards, only index 2 is shown.
		/// </summary>
		private void DrawCard()
		{
			int count;
			this.storyboardMovingCard = this.playerList[currentPlayerIndex].CreateDrawCardAnimation(this.drawPile, out count);
			this.storyboardMovingCard.Completed += this.storyboardDrawCard_Completed;
			
			// どちらかが移動するので、保持
			this.movingCard = this.drawPile.SeekCard(0);

			// 移動するカードの下にあるカードを表示しておく
			for (int i = 0; i < count && i + 2 < this.drawPile.CardCount; i++)
			{
				this.drawPile.SeekCard(i + 2).Visibility = Visibility.Visible;
			}

			// アニメーションを開始する
			this.storyboardMovingCard.Begin();
		}
		/// <summary>
		/// Lets the player commit the drawn card against the pile, then clears movingCard, discards
		/// the storyboard and plays the sound. It calls MainLoop rather than ChangeTurn because
		/// drawing does not end a turn: the same player must still use or discard a card.
		/// </summary>
		private void storyboardDrawCard_Completed(object sender, EventArgs e)
		{
			this.playerList[currentPlayerIndex].SetAppearanceForDrawCard(this.drawPile);
			this.movingCard = null;

			// 後始末
			this.storyboardMovingCard.Completed -= storyboardDrawCard_Completed;
			this.storyboardMovingCard.Remove();

			// 効果音
			this.soundPlayerCard.Play();

			// ゲーム処理を次へすすめる
			MainLoop();
		}

		/// <summary>
		/// The card is kept in movingCard because the completed handler needs it to finish the
		/// move, and because it blocks user clicks meanwhile.
		/// </summary>
		private void DiscardCard(Card discardingCard)
		{
			this.storyboardMovingCard = this.playerList[currentPlayerIndex].CreateDiscardCardAnimation(discardingCard, discardPile);
			this.storyboardMovingCard.Completed += this.storyboardDiscardCard_Completed;

			// 移動するカードは保持
			this.movingCard = discardingCard;

			// アニメーションをスタートさせる
			this.storyboardMovingCard.Begin();
		}
		/// <summary>
		/// Finishes the discard on the player's side and then always ends the turn through
		/// ChangeTurn.
		/// </summary>
		private void storyboardDiscardCard_Completed(object sender, EventArgs e)
		{
			this.playerList[currentPlayerIndex].SetAppearanceForDiscardCard(movingCard, discardPile);
			this.movingCard = null;

			// 後始末
			this.storyboardMovingCard.Completed -= storyboardDiscardCard_Completed;
			this.storyboardMovingCard.Remove();

			// 効果音
			this.soundPlayerCard.Play();

			// ゲーム処理を次へすすめる
			ChangeTurn();
		}

		/// <summary>
		/// Follows the same pattern as DiscardCard, but completion goes through the score update
		/// and UseCardPostProcess.
		/// </summary>
		private void UseCard(Card usingCard)
		{
			// カードアニメーション生成
			this.storyboardMovingCard = this.playerList[currentPlayerIndex].CreateUseCardAnimation(usingCard);
			this.storyboardMovingCard.Completed += this.storyboardUseCard_Completed;

			// 移動するカードは保持
			this.movingCard = usingCard;

			// アニメーションをスタートさせる
			this.storyboardMovingCard.Begin();
		}
		/// <summary>
		/// SetAppearanceForUseCard may return a storyboard that animates the score. If it does,
		/// post-processing waits for that storyboard to finish; if it returns null, post-processing
		/// runs at once. movingCard stays set until UseCardPostProcess reads its type, so user
		/// clicks stay blocked while the score animates.
		/// </summary>
		private void storyboardUseCard_Completed(object sender, EventArgs e)
		{
			Storyboard sbUpdateScore = this.playerList[currentPlayerIndex].SetAppearanceForUseCard(movingCard);

			// 後始末
			this.storyboardMovingCard.Completed -= storyboardUseCard_Completed;
			this.storyboardMovingCard.Remove();

			// 効果音
			this.soundPlayerCard.Play();

			// 表示が終わったので、ゲーム処理を次へ進める
			if (sbUpdateScore != null)
			{
				sbUpdateScore.Completed += storyboardScore_Completed;
				sbUpdateScore.Begin();
			}
			else
			{
				UseCardPostProcess();
			}
		}
		private void storyboardScore_Completed(object sender, EventArgs e)
		{
			// ゲーム処理を次へ進める
			UseCardPostProcess();
		}
		/// <summary>
		/// Decides whether the turn continues after a card is used. Playing one of the four safety
		/// types (DrivingAce, ExtraTank, PunctureProof, RightOfWay) keeps the same player's turn,
		/// but only while IsDiscardable is true. For example, a DrivingAce played with cards left
		/// goes back to MainLoop for the same player; any other card, or a player who cannot
		/// discard, goes to ChangeTurn.
		/// </summary>
		private void UseCardPostProcess()
		{
			CardType cardType = this.movingCard.CardType;
			this.movingCard = null;

			// 特殊カードの場合は、手札が残っていればターンを変えずに続ける
			if (((cardType == CardType.DrivingAce) || (cardType == CardType.ExtraTank) || (cardType == CardType.PunctureProof) || (cardType == CardType.RightOfWay)) && this.playerList[currentPlayerIndex].IsDiscardable)
			{
				MainLoop();
			}
			else
			{
				// ターンチェンジをゲーム処理を次へ進める
				ChangeTurn();
			}
		}

		/// <summary>
		/// Clears both canvases and fades the start dialog in from opacity 0 using the resource
		/// storyboard. Nothing else happens until a start button is pressed.
		/// </summary>
		private void ShowStartDialog()
		{
			// 場をクリア
			this.canvasCardField.Children.Clear();

			// 装飾をクリア
			this.canvasBackground.Children.Clear();

			// スタートダイアログを表示
			this.canvasStartDialog.Opacity = 0;
			this.canvasStartDialog.Visibility = Visibility.Visible;
			Storyboard storyboard = (Storyboard)this.FindResource("storyboardShowStartDialog");
			storyboard.Begin();
			// スタートダイアログのボタンを押したら buttonStart_Click()を呼ぶ
		}
		/// <summary>
		/// Both start buttons share this handler: the two-player button sets 2 and any other sender
		/// sets 3. The choice is applied only after the hide animation ends.
		/// </summary>
		private void buttonStart_Click(object sender, RoutedEventArgs e)
		{
			// スタートダイアログを消す
			if (sender == this.buttonStartWith2Players)
			{
				this.playerCount = 2;
			}
			else
			{
				this.playerCount = 3;
			}
			Storyboard storyboard = (Storyboard)this.FindResource("storyboardHideStartDialog");
			storyboard.Begin();
			// 完了したら storyboardHideStartDialog_Completed()を呼ぶ
		}
		/// <summary>
		/// Sizes both canvases at 410 per player (820 for two players, 1230 for three), moves each
		/// ScaleTransform's vertical centre to the new middle, and refits them. InitializeGame must
		/// run before InitializeHand, because the hand uses the players and piles that
		/// InitializeGame creates.
		/// </summary>
		private void storyboardHideStartDialog_Completed(object sender, EventArgs e)
		{
			// スタートダイアログを非表示にする
			this.canvasStartDialog.Visibility = Visibility.Hidden;

			// プレイヤー数に応じて背景サイズを変更
			this.canvasBackground.Height = this.playerCount * 410;
			((ScaleTransform)this.canvasBackground.RenderTransform).CenterY = this.canvasBackground.Height / 2;
			this.canvasCardField.Height = this.playerCount * 410;
			((ScaleTransform)this.canvasCardField.RenderTransform).CenterY = this.canvasCardField.Height / 2;
			this.ScalingDeck(this.gridRoot.ActualWidth, this.gridRoot.ActualHeight);

			// 親を決める
			System.Random ran = new Random(Environment.TickCount);
			// The upper bound of Next is exclusive, so the dealer index falls between 0 and
			// playerCount - 1.
			currentPlayerIndex = ran.Next(0, this.playerCount);

			// ゲーム初期化
			InitializeGame();

			// ハンド初期化
			InitializeHand();
		}

		/// <summary>
		/// Ends the hand and fills the score summary. Setting currentPlayerIndex to -1 makes
		/// MainLoop do nothing. Each player gets one column of TextBlocks, and a hand-winner marker
		/// and game-winner markers are placed above the matching columns. The highest total is
		/// stored in the button's Tag, and the hide handler uses it to choose a new game or the
		/// next hand.
		/// </summary>
		private void ShowScoreSummaryDialog()
		{
			int maxTotalScore = 0;
			this.currentPlayerIndex = -1;

			// 移動中のカードもなくなっているので、ダイアログ類操作不能状態へ
			this.dialogActivated = true;
			
			this.canvasEachScore.Children.Clear();
			this.canvasGameWinner1.Visibility = Visibility.Hidden;
			this.canvasGameWinner2.Visibility = Visibility.Hidden;
			this.canvasGameWinner3.Visibility = Visibility.Hidden;
			this.canvasHandWinner.Visibility = Visibility.Hidden;
			// Each column is 100 wide with equal gaps around it: with a width of 500 and 3
			// players, the gap is (500 - 300) / 4 = 50, so columns start at 50, 200 and 350.
			double eachWidth = (canvasEachScore.Width - this.playerList.Count * 100) / (this.playerList.Count + 1);
			this.textBlockFinished.Text = "Hand " + gameInfo.HandCount + " finished.";
			for (int i = 0; i < playerList.Count; i++)
			{
				Player player = playerList[i];
				double baseX = 100 * i + eachWidth * (i + 1);

				TextBlock textBlock;

				// HandFinished is called before any of this player's figures below are read.
				player.HandFinished();

				textBlock= new TextBlock();
				textBlock.Width = 60;
				textBlock.Height = 20;
				textBlock.TextAlignment = TextAlignment.Center;
				textBlock.Foreground = Brushes.Yellow;
				textBlock.Text = player.PlayerName;
				textBlock.SetValue(Canvas.LeftProperty, baseX + 20);
				textBlock.SetValue(Canvas.TopProperty, (double)0);
				this.canvasEachScore.Children.Add(textBlock);

				

				textBlock= new TextBlock();
				textBlock.Width = 60;
				textBlock.Height = 20;
				textBlock.TextAlignment = TextAlignment.Right;
				textBlock.Foreground = Brushes.White;
				// The format adds group separators and always prints at least one digit, so zero
				// shows as 0 and 1500 shows with one separator.
				textBlock.Text = player.Distance.ToString("#,###,###,##0");
				textBlock.SetValue(Canvas.LeftProperty, baseX + 20);
				textBlock.SetValue(Canvas.TopProperty, (double)20);
				this.canvasEachScore.Children.Add(textBlock);

				textBlock= new TextBlock();
				textBlock.Width = 60;
				textBlock.Height = 20;
				textBlock.TextAlignment = TextAlignment.Right;
				textBlock.Foreground = Brushes.White;
				textBlock.Text = player.EachSafety.ToString("#,###,###,##0");
				textBlock.SetValue(Canvas.LeftProperty, baseX + 20);
				textBlock.SetValue(Canvas.TopProperty, (double)40);
				this.canvasEachScore.Children.Add(textBlock);

				textBlock= new TextBlock();
				textBlock.Width = 60;
				textBlock.Height = 20;
				textBlock.TextAlignment = TextAlignment.Right;
				textBlock.Foreground = Brushes.White;
				textBlock.Text = player.All4Safeties.ToString("#,###,###,##0");
				textBlock.SetValue(Canvas.LeftProperty, baseX + 20);
				textBlock.SetValue(Canvas.TopProperty, (double)60);
				this.canvasEachScore.Children.Add(textBlock);

				textBlock= new TextBlock();
				textBlock.Width = 60;
				textBlock.Height = 20;
				textBlock.TextAlignment = TextAlignment.Right;
				textBlock.Foreground = Brushes.White;
				textBlock.Text = player.CoupFourre.ToString("#,###,###,##0");
				textBlock.SetValue(Canvas.LeftProperty, baseX + 20);
				textBlock.SetValue(Canvas.TopProperty, (double)80);
				this.canvasEachScore.Children.Add(textBlock);
				
				textBlock= new TextBlock();
				textBlock.Width = 60;
				textBlock.Height = 20;
				textBlock.TextAlignment = TextAlignment.Right;
				textBlock.Foreground = Brushes.White;
				textBlock.Text = player.TripCompleted.ToString("#,###,###,##0");
				textBlock.SetValue(Canvas.LeftProperty, baseX + 20);
				textBlock.SetValue(Canvas.TopProperty, (double)120);
				this.canvasEachScore.Children.Add(textBlock);

				textBlock= new TextBlock();
				textBlock.Width = 60;
				textBlock.Height = 20;
				textBlock.TextAlignment = TextAlignment.Right;
				textBlock.Foreground = Brushes.White;
				textBlock.Text = player.DelayedAction.ToString("#,###,###,##0");
				textBlock.SetValue(Canvas.LeftProperty, baseX + 20);
				textBlock.SetValue(Canvas.TopProperty, (double)140);
				this.canvasEachScore.Children.Add(textBlock);

				textBlock= new TextBlock();
				textBlock.Width = 60;
				textBlock.Height = 20;
				textBlock.TextAlignment = TextAlignment.Right;
				textBlock.Foreground = Brushes.White;
				textBlock.Text = player.SafeTrip.ToString("#,###,###,##0");
				textBlock.SetValue(Canvas.LeftProperty, baseX + 20);
				textBlock.SetValue(Canvas.TopProperty, (double)160);
				this.canvasEachScore.Children.Add(textBlock);

				textBlock= new TextBlock();
				textBlock.Width = 60;
				textBlock.Height = 20;
				textBlock.TextAlignment = TextAlignment.Right;
				textBlock.Foreground = Brushes.White;
				textBlock.Text = player.ExtensionScore.ToString("#,###,###,##0");
				textBlock.SetValue(Canvas.LeftProperty, baseX + 20);
				textBlock.SetValue(Canvas.TopProperty, (double)180);
				this.canvasEachScore.Children.Add(textBlock);

				textBlock= new TextBlock();
				textBlock.Width = 60;
				textBlock.Height = 20;
				textBlock.TextAlignment = TextAlignment.Right;
				textBlock.Foreground = Brushes.White;
				textBlock.Text = player.Shutout.ToString("#,###,###,##0");
				textBlock.SetValue(Canvas.LeftProperty, baseX + 20);
				textBlock.SetValue(Canvas.TopProperty, (double)200);
				this.canvasEachScore.Children.Add(textBlock);

				textBlock= new TextBlock();
				textBlock.Width = 60;
				textBlock.Height = 20;
				textBlock.TextAlignment = TextAlignment.Right;
				textBlock.Foreground = Brushes.White;
				textBlock.Text = player.HandScore.ToString("#,###,###,##0");
				textBlock.SetValue(Canvas.LeftProperty, baseX + 20);
				textBlock.SetValue(Canvas.TopProperty, (double)240);
				this.canvasEachScore.Children.Add(textBlock);

				textBlock= new TextBlock();
				textBlock.Width = 60;
				textBlock.Height = 20;
				textBlock.TextAlignment = TextAlignment.Right;
				textBlock.Foreground = Brushes.White;
				textBlock.Text = player.TotalScore.ToString("#,###,###,##0");
				textBlock.SetValue(Canvas.LeftProperty, baseX + 20);
				textBlock.SetValue(Canvas.TopProperty, (double)290);
				this.canvasEachScore.Children.Add(textBlock);
				
				// The trip counts as finished at 700, or at 1000 once the hand has been extended.
				if (((extension == false) && (player.Distance == 700)) || ((extension == true) && (player.Distance == 1000)))
				{
					canvasHandWinner.SetValue(Canvas.LeftProperty, 170 + baseX);
					canvasHandWinner.Visibility = Visibility.Visible;
				}

				if (player.TotalScore > maxTotalScore)
				{
					maxTotalScore = player.TotalScore;
				}
			}
			// A highest total of 5000 or more ends the game, and every player tied at that total
			// gets a winner marker.
			if (maxTotalScore >= 5000)
			{
				for (int i = 0; i < playerList.Count; i++)
				{
					if (playerList[i].TotalScore == maxTotalScore)
					{
						Canvas objectToShow = null;
						// Index 0 to 2 maps to the three marker canvases, which covers the 2 or 3
						// players the start dialog allows.
						switch (i)
						{
						case 0:
							objectToShow = canvasGameWinner1;
							break;
						case 1:
							objectToShow = canvasGameWinner2;
							break;
						case 2:
							objectToShow = canvasGameWinner3;
							break;
						}
						objectToShow.SetValue(Canvas.LeftProperty, 170 + (100 * i + eachWidth * (i + 1)));
						objectToShow.Visibility = Visibility.Visible;
					}
				}
			}
			buttonContinue.Content = (maxTotalScore >= 5000) ? "New Game" : "Continue";
			// Carries the highest total to storyboardHideScoreSummary_Completed, which runs after
			// the dialog has faded out.
			buttonContinue.Tag = maxTotalScore;

			this.canvasScoreSummary.Opacity = 0;
			this.canvasScoreSummary.Visibility = Visibility.Visible;
			Storyboard storyboard = (Storyboard)this.FindResource("storyboardShowScoreSummary");
			storyboard.Begin();
			// スコアダイアログのボタンを押したら buttonContinue_Click()を呼ぶ
		}
		private void buttonContinue_Click(object sender, RoutedEventArgs e)
		{
			// スコアダイアログを消す
			Storyboard storyboard = (Storyboard)this.FindResource("storyboardHideScoreSummary");
			storyboard.Begin();
			// 完了したら storyboardHideScoreSummary_Completed()を呼ぶ
		}
		/// <summary>
		/// Hides the summary and either returns to the start dialog, when the Tag total is 5000 or
		/// more, or deals a new hand. The player with the lowest HandScore deals next, and ties go
		/// to the earliest index because of the strict comparison. For example, hand scores of 300,
		/// 150 and 150 give index 1.
		/// </summary>
		private void storyboardHideScoreSummary_Completed(object sender, EventArgs e)
		{
			// スコアダイアログを非表示にする
			this.canvasScoreSummary.Visibility = Visibility.Hidden;

			// ダイアログ類操作可能状態へ
			this.dialogActivated = false;
			
			if ((int)buttonContinue.Tag >= 5000)
			{
				// スタートダイアログを表示
				ShowStartDialog();
			}
			else
			{
				// ハンドスコアが少ない人を親に
				int bestPlayerIndex = 0;
				for (int i = 1; i < playerList.Count; i++)
				{
					if (playerList[bestPlayerIndex].HandScore > playerList[i].HandScore)
					{
						bestPlayerIndex = i;
					}
				}
				this.currentPlayerIndex = bestPlayerIndex;

				// ハンド初期化
				InitializeHand();
			}
		}

		/// <summary>
		/// Blocks other input and fades in the extension dialog; the answer comes back through
		/// buttonExtension_Click.
		/// </summary>
		private void ShowExtensionDialog()
		{
			// ダイアログ類操作不能状態へ
			this.dialogActivated = true;

			// 延長ダイアログを表示
			this.canvasExtensionDialog.Opacity = 0;
			this.canvasExtensionDialog.Visibility = Visibility.Visible;
			Storyboard storyboard = (Storyboard)this.FindResource("storyboardShowExtensionDialog");
			storyboard.Begin();
			// 延長ダイアログのボタンを押したら buttonExtension_Click()を呼ぶ
		}
		private void buttonExtension_Click(object sender, RoutedEventArgs e)
		{
			// Any button other than Yes counts as declining the extension.
			this.extension = (sender == this.buttonExtensionYes);

			// 延長ダイアログを消す
			Storyboard storyboard = (Storyboard)this.FindResource("storyboardHideExtensionDialog");
			storyboard.Begin();
			// 完了したら storyboardHideExtensionDialog_Completed()を呼ぶ
		}
		/// <summary>
		/// Input is re-enabled before ExtensionProcess, which may resume play or open the score
		/// summary.
		/// </summary>
		private void storyboardHideExtensionDialog_Completed(object sender, EventArgs e)
		{
			// 延長ダイアログを非表示にする
			this.canvasExtensionDialog.Visibility = Visibility.Hidden;

			// ダイアログ類操作可能状態へ
			this.dialogActivated = false;

			ExtensionProcess();
		}

		/// <summary>
		/// Applies the extension decision. If extended, every player and the info panel are told,
		/// and play resumes through ContinuePlay, which passes the turn as usual. If not, the
		/// current player's turn is ended and the score summary closes the hand.
		/// </summary>
		private void ExtensionProcess()
		{
			if (this.extension)
			{
				// 延長を全プレイヤーに通達
				foreach (Player player in playerList)
				{
					player.Extension();
				}
				gameInfo.Extension();
				
				ContinuePlay();
			}
			else
			{
				playerList[currentPlayerIndex].SetTurn(false);
				ShowScoreSummaryDialog();
			}
		}

		/// <summary>
		/// Draws only when no dialog is up, the pad is closed (Tag is null), the current player is
		/// the user, no card is moving, and the user's ValidateDrawCard agrees. Because &amp;&amp;
		/// short-circuits, ValidateDrawCard runs only when all the earlier checks pass.
		/// </summary>
		private void CardOnDrawPile_Clicked(Card sender)
		{
			// ユーザーの手番で、オペレーションパッドが出ていなければ、クリックで引ける
			if ((this.dialogActivated == false) && ((this.operationPad.Tag == null)) && (this.playerList[this.currentPlayerIndex] is UserPlayer) && (this.movingCard == null) && ((UserPlayer)this.playerList[this.currentPlayerIndex]).ValidateDrawCard())
			{
				this.DrawCard();
			}
		}

		// ユーザーがカードをクリックしたときに命令ボタンの表示。ボタンをもう一度クリックしたら隠れる
		private void UserPlayer_CardClicked(UserPlayer player, Card card)
		{
			// 何かカードが移動中は操作不能
			if ((this.dialogActivated == false) && (this.movingCard == null))
			{
				// ボタンが表示されているときに、同じカードを再度クリックしたら「何もしないボタン」と同じ動作にとりあえずしておく
				if (this.operationPad.Tag != null)
				{
					// While the pad is open, clicks on any other card are ignored; only the card
					// it was opened for closes it.
					if (this.operationPad.Tag == card)
					{
						this.operationPad.Visibility = Visibility.Hidden;
						this.operationPad.Tag = null;
					}
				}
				else
				{
					// ValidateDiscardCard is told whether the draw pile is empty. The pad opens if
					// either action is possible, showing only the allowed buttons, placed 130 to
					// the left of and 120 above the card. Tag holds the card and is what marks the
					// pad as open.
					bool resultDiscard = player.ValidateDiscardCard(this.drawPile.CardCount == 0);
					bool resultUse = player.ValidateUseCard(card, drawPile);
					if (resultDiscard || resultUse)
					{
						double originalLeft = (double)card.GetValue(Canvas.LeftProperty);
						double originalTop = (double)card.GetValue(Canvas.TopProperty);
						this.operationPad.SetAppearance(resultUse, resultDiscard);
						this.operationPad.SetValue(Canvas.LeftProperty, originalLeft - 130);
						this.operationPad.SetValue(Canvas.TopProperty, originalTop - 120);
						this.operationPad.Visibility = Visibility.Visible;
						this.operationPad.Opacity = 0;
						this.operationPad.Tag = card;

						// Fades the pad in over 100 ms; HoldEnd keeps it at full opacity
						// afterwards.
						Storyboard storyboard = new Storyboard();
						DoubleAnimation animation = new DoubleAnimation(0, 1,
							new Duration(TimeSpan.FromMilliseconds(100)),
							FillBehavior.HoldEnd);
						Storyboard.SetTarget(animation, operationPad);
						Storyboard.SetTargetProperty(animation, new PropertyPath(UserControl.OpacityProperty));
						storyboard.Children.Add(animation);
						storyboard.Begin();
					}
				}
			}
		}

		/// <summary>
		/// Clears the Tag immediately, so the pad counts as closed even while it fades out, then
		/// starts the chosen action alongside the fade. Any button type other than Use or Discard
		/// just closes the pad and leaves the user's turn waiting.
		/// </summary>
		private void operationPad_OperationSelected(OperationPadButtonType buttonType)
		{
			// 対象のカードを取得して、ボタンを隠す
			Card card = (Card)this.operationPad.Tag;
			this.operationPad.Tag = null;

			// ボタンを隠す
			Storyboard storyboard = new Storyboard();
			storyboard.Completed += storyboardHideOperationPad_Completed;
			DoubleAnimation animation = new DoubleAnimation(1, 0,
				new Duration(TimeSpan.FromMilliseconds(100)),
				FillBehavior.HoldEnd);
			Storyboard.SetTarget(animation, operationPad);
			Storyboard.SetTargetProperty(animation, new PropertyPath(UserControl.OpacityProperty));
			storyboard.Children.Add(animation);
			storyboard.Begin();

			// カードを使う
			if (buttonType == OperationPadButtonType.Use)
			{
				this.UseCard(card);
			}
			// カードを捨てる
			else if (buttonType == OperationPadButtonType.Discard)
			{
				this.DiscardCard(card);
			}
		}
		/// <summary>
		/// Hides the pad once its fade-out has finished.
		/// </summary>
		private void storyboardHideOperationPad_Completed(object sender, EventArgs e)
		{
			this.operationPad.Visibility = Visibility.Hidden;
		}

	

		/// <summary>
		/// After a discard or a turn-ending use, checks whether the current player has Reached the
		/// goal. At exactly 700, the user is asked about extending through the dialog, while a
		/// computer player decides with DecideExtension from the pile. Any other reached distance
		/// ends the hand; a player who has not reached the goal passes play on through
		/// ContinuePlay.
		/// </summary>
		private void ChangeTurn()
		{
			if (this.playerList[currentPlayerIndex].Reached)
			{
				if (this.playerList[currentPlayerIndex].Distance == 700)
				{
					if (playerList[currentPlayerIndex] is UserPlayer)
					{
						ShowExtensionDialog();
					}
					else
					{
						extension = ((ComPlayer)playerList[currentPlayerIndex]).DecideExtension(drawPile);
						ExtensionProcess();
					}
				}
				else
				{
					playerList[currentPlayerIndex].SetTurn(false);
					ShowScoreSummaryDialog();
				}
			}
			else
			{
				this.ContinuePlay();
			}
		}
		/// <summary>
		/// With cards left, the turn moves to the next index and wraps around, so with 3 players
		/// index 2 goes to 0. With an empty pile, play goes on only if some player IsPlayable. The
		/// search then starts after the current player and picks the first one who IsDiscardable,
		/// which can come back round to the current player, who then keeps the turn. If nobody can
		/// play, the hand ends.
		/// </summary>
		private void ContinuePlay()
		{
			if (this.drawPile.CardCount == 0)
			{
				bool shouldChange = false;
				foreach (Player player in playerList)
				{
					if (player.IsPlayable(drawPile))
					{
						shouldChange = true;
						break;
					}
				}

				if (shouldChange)
				{
					int newPlayerIndex = (this.currentPlayerIndex == (this.playerList.Count - 1)) ? 0 : this.currentPlayerIndex + 1;

					while (true)
					{
						if (this.playerList[newPlayerIndex].IsDiscardable)
						{
							break;
						}

						newPlayerIndex = (newPlayerIndex == (this.playerList.Count - 1)) ? 0 : newPlayerIndex + 1;
					}

					if (this.currentPlayerIndex != newPlayerIndex)
					{
						this.playerList[currentPlayerIndex].SetTurn(false);
						this.playerList[newPlayerIndex].SetTurn(true);

						this.currentPlayerIndex = newPlayerIndex;
					}
					MainLoop();
				}
				else
				{
					this.playerList[currentPlayerIndex].SetTurn(false);
					ShowScoreSummaryDialog();
				}
			}
			else
			{
				this.playerList[currentPlayerIndex].SetTurn(false);
				this.currentPlayerIndex = (this.currentPlayerIndex == (this.playerList.Count - 1)) ? 0 : this.currentPlayerIndex + 1;
				this.playerList[currentPlayerIndex].SetTurn(true);
				MainLoop();
			}
		}
		/// <summary>
		/// Drives play without looping: for a computer player, PreProcess returns the action and,
		/// through tmpcard, the card to use or discard. Each action starts an animation whose
		/// completion calls MainLoop or ChangeTurn again. On the user's turn, or when the index is
		/// -1, it just returns and waits for clicks.
		/// </summary>
		private void MainLoop()
		{
			if (this.currentPlayerIndex != -1 && this.playerList[currentPlayerIndex] is ComPlayer)
			{
				Card tmpcard;
				switch(((ComPlayer)playerList[currentPlayerIndex]).PreProcess(drawPile, out tmpcard))
				{
				case ComPlayerProcessType.DrawCard:
					DrawCard();
					break;

				case ComPlayerProcessType.DiscardCard:
					DiscardCard(tmpcard);
					break;

				case ComPlayerProcessType.UseCard:
					UseCard(tmpcard);
					break;

				// NOP moves play on through ChangeTurn without any animation.
				case ComPlayerProcessType.NOP:
					// ないはず
					ChangeTurn();
					break;
				}
			}
			// else userplayerのターンはユーザの操作待ち
		}
	}
}
