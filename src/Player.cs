/*
 * Base class for one participant in a racing card game. It keeps the seven-slot hand, the battle,
 * speed, distance and safety piles, and the hand and total scores, and it decides which cards may
 * be played. Each action is a pair of calls: a Create…Animation method builds a WPF Storyboard
 * from the current state without changing it, and the matching SetAppearanceFor… method then
 * places the cards, moves them between areas and updates the scores, so the Create call must run
 * first. Hazards land on the next player in the shared playerList, which sets that player's
 * counterTarget and lets them answer with the matching safety as a counter. HandFinished adds
 * end-of-hand bonuses to totalScore, and InitializeHand resets everything but that total.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace NMille
{
	abstract class Player
	{
		protected PlayerField playerField;
		/// <summary>
		/// Shared turn-order list set by SetPlayerList; GetNextPlayer and the shutout bonus read
		/// it, so it must be set before any validation, play or HandFinished call.
		/// </summary>
		protected List<Player> playerList;
		protected bool myTurn;
		/// <summary>
		/// Hazard or SpeedLimit card an opponent last put on this player. While it is non-null, the
		/// matching safety passes ValidateUseCard whatever the hand state. It is cleared on losing
		/// the turn and after each draw, discard or play.
		/// </summary>
		protected Card counterTarget;
		/// <summary>
		/// When true the goal is 1000 instead of 700, and every distance limit in ValidateUseCard
		/// moves up by 300.
		/// </summary>
		protected bool extension;
		/// <summary>
		/// Set by each distance play to whether the hand already had an empty slot, and read at
		/// hand end for the 300-point bonus.
		/// </summary>
		protected bool delayedAction;
		protected int totalScore;
		protected int distance;
		/// <summary>
		/// Safety bonuses for this hand: 100 per safety played, 0 or 300 for all four, and 300 per
		/// counter play.
		/// </summary>
		protected int eachSafety;
		protected int all4Safeties;
		protected int coupFourre;
		/// <summary>
		/// 500 per opponent still at zero distance, added only in HandFinished.
		/// </summary>
		protected int shutout;
		/// <summary>
		/// Points earned this hand; cleared every hand, while totalScore carries across hands.
		/// </summary>
		protected int handScore;
		/// <summary>
		/// Hand slots, with null marking an empty one. Plays and discards slide cards right so
		/// empty slots gather at the low indices, and draws fill empty slots from the highest index
		/// down.
		/// </summary>
		protected Card[] cardSlot = new Card[7];
		/// <summary>
		/// Battle and speed piles are stacks whose last element is the top card that
		/// IsBattleAreaTopCard and IsSpeedAreaTopCard check.
		/// </summary>
		protected List<Card> battleArea = new List<Card>();
		protected List<Card> speedArea = new List<Card>();
		/// <summary>
		/// Count of distance cards played per value: index 0 to 4 hold the 25, 50, 75, 100 and 200
		/// cards.
		/// </summary>
		protected int[] distanceArea = new int[5];
		/// <summary>
		/// Status per safety, indexed 0 to 3 for DrivingAce, ExtraTank, PunctureProof and
		/// RightOfWay; any value other than NotUsed counts as played.
		/// </summary>
		protected SafetyCardStatusType[] safetyArea = new SafetyCardStatusType[4];

		private string playerName;

		/// <summary>
		/// totalScore is left at its default of 0 here, since ClearCardInfo never touches it.
		/// </summary>
		internal Player(string playerName)
		{
			this.playerName = playerName;
			playerField = new PlayerField(playerName);
			ClearCardInfo();
		}

		internal PlayerField PlayerField
		{
			get { return playerField; }
		}

		internal bool Reached
		{
			get
			{
				// Uses exact equality; the distance limits in ValidateUseCard keep distance from
				// passing the goal, so reaching it means landing on 700 or 1000 exactly.
				return (!extension && distance == 700 || extension && distance == 1000);
			}
		}

		internal bool IsDiscardable
		{
			get
			{
				// True when at least one slot holds a card; seven empty slots mean there is
				// nothing to discard.
				return GetEmptyCardSlotIndex().Length < 7;
			}
		}

		internal string PlayerName
		{
			get { return playerName; }
		}

		internal int BattleAreaCardCount
		{
			get { return battleArea.Count; }
		}

		internal int SpeedAreaCardCount
		{
			get { return speedArea.Count; }
		}

		internal int UsedDistance200CardCount
		{
			// Number of 200 cards played; ValidateUseCard caps it at two, and SafeTrip pays only
			// when it is zero.
			get { return distanceArea[4]; }
		}

		internal int TotalScore
		{
			get { return totalScore; }
		}

		internal int HandScore
		{
			get { return handScore; }
		}

		internal int Distance
		{
			get { return distance; }
		}

		internal int EachSafety
		{
			get { return eachSafety; }
		}

		internal int All4Safeties
		{
			get { return all4Safeties; }
		}

		internal int CoupFourre
		{
			get { return coupFourre; }
		}

		/// <summary>
		/// These bonus properties recompute, from the current state, the amounts HandFinished adds;
		/// reading them never changes handScore.
		/// </summary>
		internal int TripCompleted
		{
			get
			{
				if (!extension && distance == 700 ||
					extension && distance == 1000)
				{
					return 400;
				}
				return 0;
			}
		}

		internal int DelayedAction
		{
			get
			{
				if ((!extension && distance == 700 ||
					extension && distance == 1000) &&
					delayedAction)
				{
					return 300;
				}
				return 0;
			}
		}

		internal int SafeTrip
		{
			get
			{
				if ((!extension && distance == 700 ||
					extension && distance == 1000) &&
					distanceArea[4] == 0)
				{
					return 300;
				}
				return 0;
			}
		}

		internal int ExtensionScore
		{
			get
			{
				if (extension && distance == 1000)
				{
					return 200;
				}
				return 0;
			}
		}

		internal int Shutout
		{
			get { return shutout; }
		}

		internal void SetPlayerList(List<Player> playerList)
		{
			this.playerList = playerList;
		}

		/// <summary>
		/// Resets all per-hand state, including extension, but keeps totalScore and the name.
		/// </summary>
		private void ClearCardInfo()
		{
			for (int i = 0; i < 7; i++)
			{
				cardSlot[i] = null;
			}
			battleArea.Clear();
			speedArea.Clear();
			for (int i = 0; i < distanceArea.Length; i++)
			{
				distanceArea[i] = 0;
			}
			for (int i = 0; i < safetyArea.Length; i++)
			{
				safetyArea[i] = SafetyCardStatusType.NotUsed;
			}
			myTurn = false;
			counterTarget = null;
			extension = false;
			delayedAction = false;
			distance = 0;
			eachSafety = 0;
			all4Safeties = 0;
			coupFourre = 0;
			shutout = 0;
			handScore = 0;
		}

		internal void InitializeHand()
		{
			// Clearing first means the field is set up with the total carried over from earlier
			// hands.
			ClearCardInfo();

			playerField.Initialize(totalScore);
		}

		internal void SetTurn(bool active)
		{
			// Losing the turn drops counterTarget, so a counter safety can only be played before
			// the turn passes on.
			myTurn = active;

			if (myTurn)
			{
				VisualStateManager.GoToState(playerField, "MyTurn", true);
			}
			else
			{
				counterTarget = null;
				VisualStateManager.GoToState(playerField, "OtherTurn", true);
			}
		}

		internal abstract void SetCard(Card card, int index);

		internal void Extension()
		{
			// Raises the goal to 1000 from here on, with no check of the current distance.
			extension = true;
		}

		/// <summary>
		/// Bonuses apply only if the goal was reached; otherwise only the distance and safety
		/// points already in handScore are added. Example: goal 700 reached, delayedAction true, no
		/// 200 cards, two opponents at zero distance gives 400 + 300 + 300 + 1000 = 2000 on top of
		/// handScore.
		/// </summary>
		internal void HandFinished()
		{
			if ((!extension && distance == 700 || extension && distance == 1000))
			{
				// TRIP COMPLETED
				handScore += 400;

				if (delayedAction)
				{
					// DELAYED ACTION
					handScore += 300;
				}

				if (distanceArea[4] == 0)
				{
					// SAFE TRIP
					handScore += 300;
				}

				if (extension)
				{
					// EXTENSION
					handScore += 200;
				}

				// Every other player in the list with zero distance adds 500 to the shutout field
				// as well as to this hand's score.
				foreach (Player player in playerList)
				{
					if (player != this &&
						player.Distance == 0)
					{
						// SHUT OUT
						shutout += 500;
					}
				}
				handScore += shutout;
			}

			totalScore += handScore;
		}

		internal GoStatusType IsGo()
		{
			// With RightOfWay played, only a hazard on top stops the player; an empty battle pile,
			// a Stop or a remedy on top still counts as moving at full speed.
			if (IsUsedSafetyCard(CardType.RightOfWay))
			{
				if (IsBattleAreaTopCard(CardType.Accident) ||
					IsBattleAreaTopCard(CardType.OutOfGas) ||
					IsBattleAreaTopCard(CardType.FlatTire))
				{
					return GoStatusType.Stop;
				}
				return GoStatusType.GoWithoutSpeedLimit;
			}
			else
			{
				// Without RightOfWay, Roll must be the top battle card. A remedy on top still
				// means stopped, and a SpeedLimit on the speed pile limits the speed.
				if (IsBattleAreaTopCard(CardType.Roll))
				{
					if (IsSpeedAreaTopCard(CardType.SpeedLimit))
					{
						return GoStatusType.GoWithSpeedLimit;
					}
					return GoStatusType.GoWithoutSpeedLimit;
				}
			}
			return GoStatusType.Stop;
		}

		internal bool IsSpeedLimited()
		{
			return IsSpeedAreaTopCard(CardType.SpeedLimit);
		}

		internal bool IsPlayable(DrawPile drawPile)
		{
			// True as soon as any held card passes ValidateUseCard; empty slots are skipped.
			foreach (Card card in cardSlot)
			{
				if (card != null)
				{
					if (ValidateUseCard(card, drawPile))
					{
						return true;
					}
				}
			}
			return false;
		}

		internal bool IsUsedSafetyCard(CardType cardType)
		{
			// Non-safety card types always return false.
			switch (cardType)
			{
				case CardType.DrivingAce:
					return (safetyArea[0] != SafetyCardStatusType.NotUsed);
				case CardType.ExtraTank:
					return (safetyArea[1] != SafetyCardStatusType.NotUsed);
				case CardType.PunctureProof:
					return (safetyArea[2] != SafetyCardStatusType.NotUsed);
				case CardType.RightOfWay:
					return (safetyArea[3] != SafetyCardStatusType.NotUsed);
				default:
					return false;
			}
		}

		/// <summary>
		/// Decides whether this player may play the card now. Hazards and SpeedLimit are checked
		/// against the next player in the list, everything else against this player's own piles.
		/// </summary>
		internal bool ValidateUseCard(Card card, DrawPile drawPile)
		{
			int[] index = GetEmptyCardSlotIndex();
			Player nextPlayer = GetNextPlayer();

			// The counter check comes first and skips the full-hand rule below. RightOfWay
			// counters either Stop or SpeedLimit, while each other safety counters only its own
			// hazard.
			if (counterTarget != null)
			{
				if (card.CardType == CardType.DrivingAce && counterTarget.CardType == CardType.Accident)
				{
					return true;
				}

				if (card.CardType == CardType.ExtraTank && counterTarget.CardType == CardType.OutOfGas)
				{
					return true;
				}

				if (card.CardType == CardType.PunctureProof && counterTarget.CardType == CardType.FlatTire)
				{
					return true;
				}

				if (card.CardType == CardType.RightOfWay)
				{
					if (counterTarget.CardType == CardType.Stop ||
						counterTarget.CardType == CardType.SpeedLimit)
					{
						return true;
					}
				}
			}

			// Normal plays need a full hand or an empty draw pile, so a player must draw first.
			// With one empty slot and cards left in the pile, only a counter safety can pass.
			if (index.Length == 0 || drawPile.CardCount == 0)
			{
				switch (card.CardType)
				{
					case CardType.Distance25:
						// The limits keep the total from passing the goal. With goal 700, a player
						// at 675 may play a 25 to reach 700, but one at 680 may not. The 25 and 50
						// are allowed under a speed limit; the larger values are not.
						return (IsGo() != GoStatusType.Stop &&
							(!extension && distance <= 675 || extension && distance <= 975));
					case CardType.Distance50:
						return (IsGo() != GoStatusType.Stop &&
							(!extension && distance <= 650 || extension && distance <= 950));
					case CardType.Distance75:
						return (IsGo() == GoStatusType.GoWithoutSpeedLimit &&
							(!extension && distance <= 625 || extension && distance <= 925));
					case CardType.Distance100:
						return (IsGo() == GoStatusType.GoWithoutSpeedLimit &&
							(!extension && distance <= 600 || extension && distance <= 900));
					case CardType.Distance200:
						// At most two 200 cards per hand, and only at full speed.
						return (distanceArea[4] < 2 &&
							IsGo() == GoStatusType.GoWithoutSpeedLimit &&
							(!extension && distance <= 500 || extension && distance <= 800));
					case CardType.Repairs:
						return IsBattleAreaTopCard(CardType.Accident);
					case CardType.Gasoline:
						return IsBattleAreaTopCard(CardType.OutOfGas);
					case CardType.SpareTire:
						return IsBattleAreaTopCard(CardType.FlatTire);
					case CardType.Roll:
						// Roll is refused once RightOfWay is in play, since IsGo no longer needs
						// it. Otherwise it goes on an empty pile, a remedy or a Stop.
						return (!IsUsedSafetyCard(CardType.RightOfWay) &&
							(battleArea.Count == 0 ||
							IsBattleAreaTopCard(CardType.Repairs) ||
							IsBattleAreaTopCard(CardType.Gasoline) ||
							IsBattleAreaTopCard(CardType.SpareTire) ||
							IsBattleAreaTopCard(CardType.Stop)));
					case CardType.EndOfLimit:
						return (!IsUsedSafetyCard(CardType.RightOfWay) &&
							IsSpeedAreaTopCard(CardType.SpeedLimit));
					case CardType.DrivingAce:
					case CardType.ExtraTank:
					case CardType.PunctureProof:
					case CardType.RightOfWay:
						// Safeties are always playable once the hand is full or the pile is empty.
						return true;
					case CardType.Accident:
						// A hazard needs the next player to be moving and not protected by the
						// matching safety.
						return (nextPlayer.IsGo() != GoStatusType.Stop &&
							!nextPlayer.IsUsedSafetyCard(CardType.DrivingAce));
					case CardType.OutOfGas:
						return (nextPlayer.IsGo() != GoStatusType.Stop &&
							!nextPlayer.IsUsedSafetyCard(CardType.ExtraTank));
					case CardType.FlatTire:
						return (nextPlayer.IsGo() != GoStatusType.Stop &&
							!nextPlayer.IsUsedSafetyCard(CardType.PunctureProof));
					case CardType.Stop:
						return (nextPlayer.IsGo() != GoStatusType.Stop &&
							!nextPlayer.IsUsedSafetyCard(CardType.RightOfWay));
					case CardType.SpeedLimit:
						// SpeedLimit may be played even on a stopped player, as long as they are
						// not already limited.
						return (!nextPlayer.IsSpeedLimited() &&
							!nextPlayer.IsUsedSafetyCard(CardType.RightOfWay));
					default:
						// Any other card type falls through to false.
						break;
				}
			}
			return false;
		}

		protected bool IsBattleAreaTopCard(CardType cardType)
		{
			// An empty pile has no top card, so this returns false rather than indexing.
			if (battleArea.Count == 0) return false;
			return (battleArea[battleArea.Count - 1].CardType == cardType);
		}

		protected bool IsSpeedAreaTopCard(CardType cardType)
		{
			if (speedArea.Count == 0) return false;
			return (speedArea[speedArea.Count - 1].CardType == cardType);
		}

		internal Card GetCard(int index)
		{
			// Out-of-range indices return null, the same as an empty slot.
			if (index < 0 || index >= cardSlot.Length)
			{
				return null;
			}
			return cardSlot[index];
		}

		protected int[] GetEmptyCardSlotIndex()
		{
			// Indices are collected in ascending order, so the last one is the highest empty slot,
			// which the slot-shift code relies on.
			List<int> index = new List<int>();

			for (int i = 0; i < cardSlot.Length; i++)
			{
				if (cardSlot[i] == null)
				{
					index.Add(i);
				}
			}
			return index.ToArray();
		}

		protected Player GetNextPlayer()
		{
			// After the last player it wraps to index 0.
			int playerIndex = playerList.IndexOf(this);

			if (playerIndex == playerList.Count - 1)
			{
				return playerList[0];
			}
			else
			{
				return playerList[playerIndex + 1];
			}
		}

		private int GetCardIndex(Card card)
		{
			// Matches by reference and returns -1 when the card is not held.
			for (int i = 0; i < 7; i++)
			{
				if (cardSlot[i] == card)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Also called on the next player when a hazard is played on them. Hazards become that
		/// player's counterTarget, while remedies and Roll leave it as it is.
		/// </summary>
		internal void MoveToBattleArea(Card card)
		{
			battleArea.Add(card);

			if (card.CardType == CardType.Accident ||
				card.CardType == CardType.FlatTire ||
				card.CardType == CardType.OutOfGas ||
				card.CardType == CardType.Stop)
			{
				counterTarget = card;
			}
		}

		/// <summary>
		/// A SpeedLimit becomes the counterTarget; an EndOfLimit does not.
		/// </summary>
		internal void MoveToSpeedArea(Card card)
		{
			speedArea.Add(card);

			if (card.CardType == CardType.SpeedLimit)
			{
				counterTarget = card;
			}
		}

		/// <summary>
		/// Callers pass only distance cards, so the switch always sets an index from 0 to 4.
		/// </summary>
		private void MoveToDistanceArea(Card card)
		{
			int index = -1;
			switch (card.CardType)
			{
				case CardType.Distance25:
					index = 0;
					break;
				case CardType.Distance50:
					index = 1;
					break;
				case CardType.Distance75:
					index = 2;
					break;
				case CardType.Distance100:
					index = 3;
					break;
				case CardType.Distance200:
					index = 4;
					break;
			}
			distanceArea[index]++;
		}

		/// <summary>
		/// Counter plays are recorded as CounterUsed and normal plays as NomalUsed;
		/// IsUsedSafetyCard treats both as played.
		/// </summary>
		private void MoveToSafetyArea(Card card, bool counter)
		{
			switch (card.CardType)
			{
				case CardType.DrivingAce:
					safetyArea[0] = (counter ? SafetyCardStatusType.CounterUsed : SafetyCardStatusType.NomalUsed);
					break;
				case CardType.ExtraTank:
					safetyArea[1] = (counter ? SafetyCardStatusType.CounterUsed : SafetyCardStatusType.NomalUsed);
					break;
				case CardType.PunctureProof:
					safetyArea[2] = (counter ? SafetyCardStatusType.CounterUsed : SafetyCardStatusType.NomalUsed);
					break;
				case CardType.RightOfWay:
					safetyArea[3] = (counter ? SafetyCardStatusType.CounterUsed : SafetyCardStatusType.NomalUsed);
					break;
				default:
					break;
			}
		}

		internal abstract Storyboard CreateDrawCardAnimation(DrawPile drawPile, out int drawCardCount);
		internal abstract void SetAppearanceForDrawCard(DrawPile drawPile);
		internal abstract Storyboard CreateDiscardCardAnimation(Card card, DiscardPile discardPile);
		internal abstract void SetAppearanceForDiscardCard(Card card, DiscardPile discardPile);
		internal abstract Storyboard CreateUseCardAnimation(Card card);
		internal abstract Storyboard SetAppearanceForUseCard(Card card);

		/// <summary>
		/// Builds one move per empty slot for the cards about to be drawn. Each move starts 100 ms
		/// after the previous one, and drawCardCount reports how many cards will actually arrive.
		/// </summary>
		protected Storyboard CreateDrawCardAnimation(DrawPile drawPile, bool userPlayer, out int drawCardCount)
		{
			Storyboard storyboard = new Storyboard();
			int[] index = GetEmptyCardSlotIndex();
			drawCardCount = 0;

			for (int drawCount = 0; drawCount < index.Length; drawCount++)
			{
				// The card at position drawCount in the pile. A null result, when the pile holds
				// fewer cards than there are empty slots, skips that slot.
				Card card = drawPile.SeekCard(drawCount);
				if (card != null)
				{
					// Fills from the highest empty slot down. With empty slots {0,1,2}, the first
					// card goes to 2, the second to 1 and the third to 0.
					Point movePos = playerField.GetCardSlotPos(index[index.Length - drawCount - 1]);
					TimeSpan startTime;

					storyboard.Children.Add(card.CreateMoveAnimation(movePos, 500, 1.0, 0.0, TimeSpan.FromMilliseconds(100 * drawCount), out startTime));
					if (userPlayer)
					{
						// The user's own cards also get an open animation that starts once their
						// move ends.
						storyboard.Children.Add(card.CreateOpenAnimationPart(TimeSpan.FromMilliseconds(100 * drawCount) + startTime));
					}
					drawCardCount++;
				}
			}
			return storyboard;
		}

		protected void SetAppearanceForDrawCard(DrawPile drawPile, bool userPlayer)
		{
			int[] index = GetEmptyCardSlotIndex();

			for (int drawCount = 0; drawCount < index.Length; drawCount++)
			{
				Card card = drawPile.GetCard();

				// Uses the same slot order as CreateDrawCardAnimation; if the pile holds fewer
				// cards than there are empty slots, GetCard returns null and the slot stays empty.
				if (card != null)
				{
					card.SetAppearance(playerField.GetCardSlotPos(index[index.Length - drawCount - 1]), 500, 1.0, 0.0);
					if (userPlayer)
					{
						card.Open();
					}
					SetCard(card, index[index.Length - drawCount - 1]);
				}
			}
			// Drawing ends the chance to counter, so a pending hazard no longer lets its safety
			// bypass the full-hand rule.
			counterTarget = null;
		}

		/// <summary>
		/// Animates the card onto the discard pile with a small random offset and tilt, then slides
		/// the cards to its left one slot right to close the gap.
		/// </summary>
		protected Storyboard CreateDiscardCardAnimation(Card card, DiscardPile discardPile, bool userPlayer)
		{
			Storyboard storyboard = new Storyboard();

			// The random offset is stored in card.Tag so SetAppearanceForDiscardCard can place the
			// card at the same spot; that method casts Tag, so this one must run first. Next(-50,
			// 50) gives values from -50 to 49.
			Random rnd = new Random(Environment.TickCount);
			RandomParameter parameter = new RandomParameter(rnd.Next(-50, 50), rnd.Next(-50, 50), rnd.Next(-60, 60));
			card.Tag = parameter;

			// The other player's moves are delayed by 300 ms.
			TimeSpan startTime = (userPlayer ? TimeSpan.FromMilliseconds(0) : TimeSpan.FromMilliseconds(300));
			TimeSpan endDiscard;
			Point movePos = discardPile.GetCardPos();
			// Z order 300 plus the pile count keeps each new discard above the earlier ones.
			storyboard.Children.Add(card.CreateMoveAnimation(new Point(movePos.X + parameter.offsetX, movePos.Y + parameter.offsetY), 300 + discardPile.CardCount, 1.0, parameter.angle, startTime, out endDiscard));
			if (!userPlayer)
			{
				storyboard.Children.Add(card.CreateOpenAnimationPart(TimeSpan.FromMilliseconds(0)));
			}

			int discardCardIndex = GetCardIndex(card);
			int[] index = GetEmptyCardSlotIndex();
			// First occupied slot, given that empty slots sit at the low end. Example: empty slots
			// {0,1} and a discard from slot 4 give 2, so the cards in 2 and 3 slide to 3 and 4.
			// With no empty slots this is 0.
			int movingCardIndex = (index.Length == 0 ? 0 : index.Last() + 1);

			if (discardCardIndex > movingCardIndex)
			{
				for (int i = movingCardIndex; i < discardCardIndex; i++)
				{
					TimeSpan endTime;
					storyboard.Children.Add(cardSlot[i].CreateMoveAnimation(playerField.GetCardSlotPos(i + 1), 500, 1.0, 0.0, startTime + endDiscard, out endTime));
				}
			}
			return storyboard;
		}

		/// <summary>
		/// Places the discarded card, empties its slot, adds it to the pile and shifts the slots,
		/// repeating the math of the animation above.
		/// </summary>
		protected void SetAppearanceForDiscardCard(Card card, DiscardPile discardPile, bool userPlayer)
		{
			int discardCardIndex = GetCardIndex(card);
			int[] index = GetEmptyCardSlotIndex();
			int movingCardIndex = (index.Length == 0 ? 0 : index.Last() + 1);
			Point movePos = discardPile.GetCardPos();
			// Reads the offset the animation step stored, so the card ends where it was animated
			// to.
			RandomParameter parameter = (RandomParameter)card.Tag;

			card.SetAppearance(new Point(movePos.X + parameter.offsetX, movePos.Y + parameter.offsetY), 300 + discardPile.CardCount, 1.0, parameter.angle);
			if (!userPlayer)
			{
				card.Open();
			}
			SetCard(null, discardCardIndex);
			discardPile.AddCard(card);

			if (discardCardIndex > movingCardIndex)
			{
				// Walks downward so each card is moved into slot i+1 before slot i is overwritten.
				for (int i = discardCardIndex - 1; i >= movingCardIndex; i--)
				{
					cardSlot[i].SetAppearance(playerField.GetCardSlotPos(i + 1), 500, 1.0, 0.0);
					SetCard(cardSlot[i], i + 1);
				}
				// The leftmost shifted slot becomes empty, which keeps all empty slots at the low
				// end.
				SetCard(null, movingCardIndex);
			}
			counterTarget = null;
		}

		/// <summary>
		/// Animates a played card to where SetAppearanceForUseCard will put it, without changing
		/// any state. It reads counterTarget and the pile counts, so it must run before that method
		/// clears and grows them.
		/// </summary>
		protected Storyboard CreateUseCardAnimation(Card card, bool userPlayer)
		{
			Storyboard storyboard = new Storyboard();
			int useCardIndex = GetCardIndex(card);
			Point movePos = playerField.GetCardSlotPos(useCardIndex);
			int zIndex = 0;
			double scale = 1.0;
			double angle = 0.0;
			TimeSpan startTime = (userPlayer ? TimeSpan.FromMilliseconds(0) : TimeSpan.FromMilliseconds(300));
			TimeSpan endAnimation = TimeSpan.FromMilliseconds(0);

			Player nextPlayer = GetNextPlayer();

			switch (card.CardType)
			{
				case CardType.Repairs:
				case CardType.Gasoline:
				case CardType.SpareTire:
				case CardType.Roll:
					{
						movePos = playerField.GetBattleAreaPos();
						// Z order comes from the count before the card is added, so each new card
						// sits above the previous top card.
						zIndex = 500 + battleArea.Count;

						scale = 1.0;
						angle = 0.0;

						storyboard.Children.Add(card.CreateMoveAnimation(movePos, zIndex, scale, angle, startTime, out endAnimation));
					}
					break;
				case CardType.EndOfLimit:
					{
						movePos = playerField.GetSpeedAreaPos();
						zIndex = 500 + speedArea.Count;

						scale = 1.0;
						angle = 0.0;

						storyboard.Children.Add(card.CreateMoveAnimation(movePos, zIndex, scale, angle, startTime, out endAnimation));
					}
					break;
				case CardType.Distance25:
					{
						// The distance slot position and z order come from how many cards of that
						// value are already down.
						movePos = playerField.GetDistanceAreaPos(card.CardType, distanceArea[0]);
						zIndex = 500 + distanceArea[0];

						scale = 0.7;
						angle = 0.0;

						storyboard.Children.Add(card.CreateMoveAnimation(movePos, zIndex, scale, angle, startTime, out endAnimation));
					}
					break;
				case CardType.Distance50:
					{
						movePos = playerField.GetDistanceAreaPos(card.CardType, distanceArea[1]);
						zIndex = 500 + distanceArea[1];

						scale = 0.7;
						angle = 0.0;

						storyboard.Children.Add(card.CreateMoveAnimation(movePos, zIndex, scale, angle, startTime, out endAnimation));
					}
					break;
				case CardType.Distance75:
					{
						movePos = playerField.GetDistanceAreaPos(card.CardType, distanceArea[2]);
						zIndex = 500 + distanceArea[2];

						scale = 0.7;
						angle = 0.0;

						storyboard.Children.Add(card.CreateMoveAnimation(movePos, zIndex, scale, angle, startTime, out endAnimation));
					}
					break;
				case CardType.Distance100:
					{
						movePos = playerField.GetDistanceAreaPos(card.CardType, distanceArea[3]);
						zIndex = 500 + distanceArea[3];

						scale = 0.7;
						angle = 0.0;

						storyboard.Children.Add(card.CreateMoveAnimation(movePos, zIndex, scale, angle, startTime, out endAnimation));
					}
					break;
				case CardType.Distance200:
					{
						movePos = playerField.GetDistanceAreaPos(card.CardType, distanceArea[4]);
						zIndex = 500 + distanceArea[4];

						scale = 0.7;
						angle = 0.0;

						storyboard.Children.Add(card.CreateMoveAnimation(movePos, zIndex, scale, angle, startTime, out endAnimation));
					}
					break;
				case CardType.DrivingAce:
					{
						// The card counts as a counter only when it matches counterTarget; it is
						// then rotated 270 degrees and placed at the counter position.
						bool counter = (counterTarget != null && counterTarget.CardType == CardType.Accident);
						movePos = playerField.GetSafetyAreaPos(card.CardType, counter);
						zIndex = 501;

						scale = 0.8;
						angle = (counter ? 270 : 0);

						storyboard.Children.Add(card.CreateMoveAnimation(movePos, zIndex, scale, angle, startTime, out endAnimation));
						// The covered hazard is animated onto the safety as well, and endAnimation
						// takes the later of the two end times so the slot shift waits for both
						// moves.
						if (IsBattleAreaTopCard(CardType.Accident))
						{
							TimeSpan movingEnd;
							storyboard.Children.Add(battleArea[battleArea.Count - 1].CreateMoveAnimation(playerField.GetSafetyAreaPos(card.CardType, counter), 500, 0.8, (counter ? 270 : 0), startTime, out movingEnd));
							if (movingEnd > endAnimation)
							{
								endAnimation = movingEnd;
							}
						}
					}
					break;
				case CardType.ExtraTank:
					{
						bool counter = (counterTarget != null && counterTarget.CardType == CardType.OutOfGas);
						movePos = playerField.GetSafetyAreaPos(card.CardType, counter);
						zIndex = 501;

						scale = 0.8;
						angle = (counter ? 270 : 0);

						storyboard.Children.Add(card.CreateMoveAnimation(movePos, zIndex, scale, angle, startTime, out endAnimation));
						if (IsBattleAreaTopCard(CardType.OutOfGas))
						{
							TimeSpan movingEnd;
							storyboard.Children.Add(battleArea[battleArea.Count - 1].CreateMoveAnimation(playerField.GetSafetyAreaPos(card.CardType, counter), 500, 0.8, (counter ? 270 : 0), startTime, out movingEnd));
							if (movingEnd > endAnimation)
							{
								endAnimation = movingEnd;
							}
						}
					}
					break;
				case CardType.PunctureProof:
					{
						bool counter = (counterTarget != null && counterTarget.CardType == CardType.FlatTire);
						movePos = playerField.GetSafetyAreaPos(card.CardType, counter);
						zIndex = 501;

						scale = 0.8;
						angle = (counter ? 270 : 0);

						storyboard.Children.Add(card.CreateMoveAnimation(movePos, zIndex, scale, angle, startTime, out endAnimation));
						if (IsBattleAreaTopCard(CardType.FlatTire))
						{
							TimeSpan movingEnd;
							storyboard.Children.Add(battleArea[battleArea.Count - 1].CreateMoveAnimation(playerField.GetSafetyAreaPos(card.CardType, counter), 500, 0.8, (counter ? 270 : 0), startTime, out movingEnd));
							if (movingEnd > endAnimation)
							{
								endAnimation = movingEnd;
							}
						}
					}
					break;
				case CardType.RightOfWay:
					{
						// RightOfWay can clear both a Stop and a SpeedLimit, so both top cards may
						// be animated.
						bool counter = (counterTarget != null &&
							(counterTarget.CardType == CardType.Stop ||
							counterTarget.CardType == CardType.SpeedLimit));
						movePos = playerField.GetSafetyAreaPos(card.CardType, counter);
						zIndex = 501;

						scale = 0.8;
						angle = (counter ? 270 : 0);

						storyboard.Children.Add(card.CreateMoveAnimation(movePos, zIndex, scale, angle, startTime, out endAnimation));
						if (IsBattleAreaTopCard(CardType.Stop))
						{
							TimeSpan movingEnd;
							storyboard.Children.Add(battleArea[battleArea.Count - 1].CreateMoveAnimation(playerField.GetSafetyAreaPos(card.CardType, counter), 500, 0.8, (counter ? 270 : 0), startTime, out movingEnd));
							if (movingEnd > endAnimation)
							{
								endAnimation = movingEnd;
							}
						}
						if (IsSpeedAreaTopCard(CardType.SpeedLimit))
						{
							TimeSpan movingEnd;
							storyboard.Children.Add(speedArea[speedArea.Count - 1].CreateMoveAnimation(playerField.GetSafetyAreaPos(card.CardType, counter), 500, 0.8, (counter ? 270 : 0), startTime, out movingEnd));
							if (movingEnd > endAnimation)
							{
								endAnimation = movingEnd;
							}
						}
					}
					break;
				case CardType.Accident:
				case CardType.OutOfGas:
				case CardType.FlatTire:
				case CardType.Stop:
					{
						// Hazards move to the next player's battle pile, above its current top
						// card.
						movePos = nextPlayer.PlayerField.GetBattleAreaPos();
						zIndex = 500 + nextPlayer.BattleAreaCardCount;

						scale = 1.0;
						angle = 0.0;

						storyboard.Children.Add(card.CreateMoveAnimation(movePos, zIndex, scale, angle, startTime, out endAnimation));
					}
					break;
				case CardType.SpeedLimit:
					{
						movePos = nextPlayer.PlayerField.GetSpeedAreaPos();
						zIndex = 500 + nextPlayer.SpeedAreaCardCount;

						scale = 1.0;
						angle = 0.0;

						storyboard.Children.Add(card.CreateMoveAnimation(movePos, zIndex, scale, angle, startTime, out endAnimation));
					}
					break;
				default:
					break;
			}
			// The other player's played card gets an open animation starting at time 0.
			if (!userPlayer)
			{
				storyboard.Children.Add(card.CreateOpenAnimationPart(TimeSpan.FromMilliseconds(0)));
			}

			int[] index = GetEmptyCardSlotIndex();
			int movingCardIndex = (index.Length == 0 ? 0 : index.Last() + 1);

			// The remaining hand cards slide right as on a discard, starting after the play
			// animation ends.
			if (useCardIndex > movingCardIndex)
			{
				for (int i = movingCardIndex; i < useCardIndex; i++)
				{
					TimeSpan movingEnd;
					storyboard.Children.Add(cardSlot[i].CreateMoveAnimation(playerField.GetCardSlotPos(i + 1), 500, 1.0, 0.0, startTime + endAnimation, out movingEnd));
				}
			}
			return storyboard;
		}

		/// <summary>
		/// Places the card, updates the piles and scores, and shifts the hand. It returns the
		/// distance-score storyboard for distance cards and null for all others.
		/// </summary>
		protected Storyboard SetAppearanceForUseCard(Card card, bool userPlayer)
		{
			Storyboard storyboard = null;
			int useCardIndex = GetCardIndex(card);
			int[] index = GetEmptyCardSlotIndex();
			int movingCardIndex = (index.Length == 0 ? 0 : index.Last() + 1);
			Player nextPlayer = GetNextPlayer();

			Point movePos = new Point(0, 0);
			int zIndex = 0;
			double scale = 1.0;
			double angle = 0.0;

			switch (card.CardType)
			{
				case CardType.Repairs:
				case CardType.Gasoline:
				case CardType.SpareTire:
				case CardType.Roll:
					{
						movePos = playerField.GetBattleAreaPos();
						zIndex = 500 + battleArea.Count;

						scale = 1.0;
						angle = 0.0;

						MoveToBattleArea(card);
					}
					break;
				case CardType.EndOfLimit:
					{
						movePos = playerField.GetSpeedAreaPos();
						zIndex = 500 + speedArea.Count;

						scale = 1.0;
						angle = 0.0;

						MoveToSpeedArea(card);
					}
					break;
				case CardType.Distance25:
					{
						movePos = playerField.GetDistanceAreaPos(card.CardType, distanceArea[0]);
						zIndex = 500 + distanceArea[0];

						scale = 0.7;
						angle = 0.0;

						MoveToDistanceArea(card);

						// SetDistanceScore gets the old and new distance and the new running total
						// before the fields change. Example: at 650 a 50 card passes 650, 700 and
						// the total plus 50.
						storyboard = playerField.SetDistanceScore(distance, distance + 25, totalScore + handScore + 25);
						distance += 25;
						handScore += 25;
						// Empty slots are counted before this card leaves its slot. When plays go
						// through ValidateUseCard, an empty slot then means the draw pile was
						// already empty.
						delayedAction = (index.Length > 0);
					}
					break;
				case CardType.Distance50:
					{
						movePos = playerField.GetDistanceAreaPos(card.CardType, distanceArea[1]);
						zIndex = 500 + distanceArea[1];

						scale = 0.7;
						angle = 0.0;

						MoveToDistanceArea(card);

						storyboard = playerField.SetDistanceScore(distance, distance + 50, totalScore + handScore + 50);
						distance += 50;
						handScore += 50;
						delayedAction = (index.Length > 0);
					}
					break;
				case CardType.Distance75:
					{
						movePos = playerField.GetDistanceAreaPos(card.CardType, distanceArea[2]);
						zIndex = 500 + distanceArea[2];

						scale = 0.7;
						angle = 0.0;

						MoveToDistanceArea(card);

						storyboard = playerField.SetDistanceScore(distance, distance + 75, totalScore + handScore + 75);
						distance += 75;
						handScore += 75;
						delayedAction = (index.Length > 0);
					}
					break;
				case CardType.Distance100:
					{
						movePos = playerField.GetDistanceAreaPos(card.CardType, distanceArea[3]);
						zIndex = 500 + distanceArea[3];

						scale = 0.7;
						angle = 0.0;

						MoveToDistanceArea(card);

						storyboard = playerField.SetDistanceScore(distance, distance + 100, totalScore + handScore + 100);
						distance += 100;
						handScore += 100;
						delayedAction = (index.Length > 0);
					}
					break;
				case CardType.Distance200:
					{
						movePos = playerField.GetDistanceAreaPos(card.CardType, distanceArea[4]);
						zIndex = 500 + distanceArea[4];

						scale = 0.7;
						angle = 0.0;

						MoveToDistanceArea(card);

						storyboard = playerField.SetDistanceScore(distance, distance + 200, totalScore + handScore + 200);
						distance += 200;
						handScore += 200;
						delayedAction = (index.Length > 0);
					}
					break;
				case CardType.DrivingAce:
					{
						bool counter = (counterTarget != null && counterTarget.CardType == CardType.Accident);
						movePos = playerField.GetSafetyAreaPos(card.CardType, counter);
						zIndex = 501;

						scale = 0.8;
						angle = (counter ? 270 : 0);

						// Records the safety before the all-four check below, so playing the
						// fourth safety triggers that bonus.
						MoveToSafetyArea(card, counter);

						// The hazard under the safety is placed at the safety's position and taken
						// off the battle pile, so the card below it becomes the top again.
						if (IsBattleAreaTopCard(CardType.Accident))
						{
							Card accident = battleArea[battleArea.Count - 1];
							accident.SetAppearance(playerField.GetSafetyAreaPos(card.CardType, counter), 500, 0.8, (counter ? 270 : 0));
							battleArea.Remove(accident);
						}
						// Example: a DrivingAce played as a counter and as the fourth safety adds
						// 100 + 300 + 300 = 700 to handScore.
						eachSafety += 100;
						handScore += 100;

						if (safetyArea[0] != SafetyCardStatusType.NotUsed
							&& safetyArea[1] != SafetyCardStatusType.NotUsed
							&& safetyArea[2] != SafetyCardStatusType.NotUsed
							&& safetyArea[3] != SafetyCardStatusType.NotUsed)
						{
							// Assigned rather than added, so the field stays at 300.
							all4Safeties = 300;
							handScore += 300;
						}

						if (counter)
						{
							coupFourre += 300;
							handScore += 300;
						}

						// Updates the field with the safety totals and the running score.
						playerField.SetSafetyScore(eachSafety, all4Safeties, coupFourre, totalScore + handScore);
					}
					break;
				case CardType.ExtraTank:
					{
						bool counter = (counterTarget != null && counterTarget.CardType == CardType.OutOfGas);
						movePos = playerField.GetSafetyAreaPos(card.CardType, counter);
						zIndex = 501;

						scale = 0.8;
						angle = (counter ? 270 : 0);

						MoveToSafetyArea(card, counter);

						if (IsBattleAreaTopCard(CardType.OutOfGas))
						{
							Card outOfGas = battleArea[battleArea.Count - 1];
							outOfGas.SetAppearance(playerField.GetSafetyAreaPos(card.CardType, counter), 500, 0.8, (counter ? 270 : 0));
							battleArea.Remove(outOfGas);
						}
						eachSafety += 100;
						handScore += 100;

						if (safetyArea[0] != SafetyCardStatusType.NotUsed
							&& safetyArea[1] != SafetyCardStatusType.NotUsed
							&& safetyArea[2] != SafetyCardStatusType.NotUsed
							&& safetyArea[3] != SafetyCardStatusType.NotUsed)
						{
							all4Safeties = 300;
							handScore += 300;
						}

						if (counter)
						{
							coupFourre += 300;
							handScore += 300;
						}

						playerField.SetSafetyScore(eachSafety, all4Safeties, coupFourre, totalScore + handScore);
					}
					break;
				case CardType.PunctureProof:
					{
						bool counter = (counterTarget != null && counterTarget.CardType == CardType.FlatTire);
						movePos = playerField.GetSafetyAreaPos(card.CardType, counter);
						zIndex = 501;

						scale = 0.8;
						angle = (counter ? 270 : 0);

						MoveToSafetyArea(card, counter);

						if (IsBattleAreaTopCard(CardType.FlatTire))
						{
							Card flatTire = battleArea[battleArea.Count - 1];
							flatTire.SetAppearance(playerField.GetSafetyAreaPos(card.CardType, counter), 500, 0.8, (counter ? 270 : 0));
							battleArea.Remove(flatTire);
						}
						eachSafety += 100;
						handScore += 100;

						if (safetyArea[0] != SafetyCardStatusType.NotUsed
							&& safetyArea[1] != SafetyCardStatusType.NotUsed
							&& safetyArea[2] != SafetyCardStatusType.NotUsed
							&& safetyArea[3] != SafetyCardStatusType.NotUsed)
						{
							all4Safeties = 300;
							handScore += 300;
						}

						if (counter)
						{
							coupFourre += 300;
							handScore += 300;
						}

						playerField.SetSafetyScore(eachSafety, all4Safeties, coupFourre, totalScore + handScore);
					}
					break;
				case CardType.RightOfWay:
					{
						bool counter = (counterTarget != null && (counterTarget.CardType == CardType.Stop || counterTarget.CardType == CardType.SpeedLimit));
						movePos = playerField.GetSafetyAreaPos(card.CardType, counter);
						zIndex = 501;

						scale = 0.8;
						angle = (counter ? 270 : 0);

						MoveToSafetyArea(card, counter);

						if (IsBattleAreaTopCard(CardType.Stop))
						{
							Card stop = battleArea[battleArea.Count - 1];
							stop.SetAppearance(playerField.GetSafetyAreaPos(card.CardType, counter), 500, 0.8, (counter ? 270 : 0));
							battleArea.Remove(stop);
						}

						// RightOfWay also removes a SpeedLimit from the top of the speed pile.
						if (IsSpeedAreaTopCard(CardType.SpeedLimit))
						{
							Card speedLimit = speedArea[speedArea.Count - 1];
							speedLimit.SetAppearance(playerField.GetSafetyAreaPos(card.CardType, counter), 500, 0.8, (counter ? 270 : 0));
							speedArea.Remove(speedLimit);
						}
						eachSafety += 100;
						handScore += 100;

						if (safetyArea[0] != SafetyCardStatusType.NotUsed
							&& safetyArea[1] != SafetyCardStatusType.NotUsed
							&& safetyArea[2] != SafetyCardStatusType.NotUsed
							&& safetyArea[3] != SafetyCardStatusType.NotUsed)
						{
							all4Safeties = 300;
							handScore += 300;
						}

						if (counter)
						{
							coupFourre += 300;
							handScore += 300;
						}

						playerField.SetSafetyScore(eachSafety, all4Safeties, coupFourre, totalScore + handScore);
					}
					break;
				case CardType.Accident:
				case CardType.OutOfGas:
				case CardType.FlatTire:
				case CardType.Stop:
					{
						movePos = nextPlayer.PlayerField.GetBattleAreaPos();
						zIndex = 500 + nextPlayer.BattleAreaCardCount;

						scale = 1.0;
						angle = 0.0;

						// Putting the hazard on the next player sets their counterTarget, which
						// gives them the chance to counter.
						nextPlayer.MoveToBattleArea(card);
					}
					break;
				case CardType.SpeedLimit:
					{
						movePos = nextPlayer.PlayerField.GetSpeedAreaPos();
						zIndex = 500 + nextPlayer.SpeedAreaCardCount;

						scale = 1.0;
						angle = 0.0;

						nextPlayer.MoveToSpeedArea(card);
					}
					break;
				default:
					break;
			}

			card.SetAppearance(movePos, zIndex, scale, angle);
			if (!userPlayer)
			{
				card.Open();
			}

			// The slot is cleared before the shift, so the loop below can move the cards on its
			// left into it.
			SetCard(null, useCardIndex);

			if (useCardIndex > movingCardIndex)
			{
				// Goes from right to left so no card is overwritten before it moves.
				for (int i = useCardIndex - 1; i >= movingCardIndex; i--)
				{
					cardSlot[i].SetAppearance(playerField.GetCardSlotPos(i + 1), 500, 1.0, 0);
					SetCard(cardSlot[i], i + 1);
				}
				SetCard(null, movingCardIndex);
			}
			// Any pending counter ends once this player has played a card.
			counterTarget = null;
			return storyboard;
		}

		/// <summary>
		/// Random position offset and tilt for a discarded card, carried in card.Tag from the
		/// animation step to the placement step.
		/// </summary>
		private class RandomParameter
		{
			public double offsetX;
			public double offsetY;
			public double angle;

			public RandomParameter(double offsetX, double offsetY, double angle)
			{
				this.offsetX = offsetX;
				this.offsetY = offsetY;
				this.angle = angle;
			}
		}
	}
}
