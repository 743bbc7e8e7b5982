using System.Windows.Media.Animation;

namespace NMille {
	/// <summary>
	/// Computer opponent. It scores every hand card to choose between playing, drawing and
	/// discarding.
	/// </summary>
	class ComPlayer : Player {
		internal ComPlayer(string playerName) : base(playerName) {}

		internal override Storyboard CreateDrawCardAnimation(DrawPile drawPile, out int drawCardCount) {
			return base.CreateDrawCardAnimation(drawPile, false, out drawCardCount);
		}

		internal override void SetAppearanceForDrawCard(DrawPile drawPile) {
			base.SetAppearanceForDrawCard(drawPile, false);
		}

		internal override Storyboard CreateDiscardCardAnimation(Card card, DiscardPile discardPile) {
			return base.CreateDiscardCardAnimation(card, discardPile, false);
		}

		internal override void SetAppearanceForDiscardCard(Card card, DiscardPile discardPile) {
			base.SetAppearanceForDiscardCard(card, discardPile, false);
		}

		internal override Storyboard CreateUseCardAnimation(Card card) {
			return base.CreateUseCardAnimation(card, false);
		}

		internal override Storyboard SetAppearanceForUseCard(Card card) {
			return base.SetAppearanceForUseCard(card, false);
		}

		/// <summary>
		/// Unlike the human player, no click handler is attached, since a computer hand does not
		/// react to clicks.
		/// </summary>
		internal override void SetCard(Card card, int index) {
			if (index >= 0 && index < 7) {
				cardSlot[index] = card;
			}
		}

		#region Pre-processing

		/// <summary>
		/// First, Check what to do.
		/// </summary>
		/// <param name="drawPile"></param>
		/// <param name="card">Card to process</param>
		/// <returns></returns>
		internal ComPlayerProcessType PreProcess(DrawPile drawPile, out Card card) {
			// Order of preference: play the highest-scoring playable card, else draw, else discard
			// the lowest-scoring card. NOP only when the hand is empty.
			card = null;
			// Try use optimum card
			int maxValue = 0;
			int[] emptyCardSlotIndex = GetEmptyCardSlotIndex();
			foreach (Card cardInList in cardSlot) {
				if (cardInList == null || !ValidateUseCard(cardInList, drawPile)) {
					continue;
				}

				int tempValue = EvaluateUseCard(cardInList, drawPile);
				// Strict comparison with a start of 0, so a playable card scoring 0 is never
				// chosen and ties keep the earlier slot.
				if (maxValue < tempValue) {
					card = cardInList;
					maxValue = tempValue;
				}
			}
			if (card != null) {
				return ComPlayerProcessType.UseCard;
			}

			// Draw card
			if (emptyCardSlotIndex.Length > 0 && drawPile.CardCount > 0) {
				return ComPlayerProcessType.DrawCard;
			}

			// Discard card
			card = null;
			// Any score below 10000 can be discarded. The highest score used is 1000, so any
			// non-null card qualifies.
			int minValue = 10000;
			foreach (Card cardInList in cardSlot) {
				if (cardInList == null) {
					continue;
				}

				int tempValue = EvaluateDiscardCard(cardInList, drawPile);
				if (minValue > tempValue) {
					card = cardInList;
					minValue = tempValue;
				}
			}
			if (card != null) {
				return ComPlayerProcessType.DiscardCard;
			}

			// Not matched
			return ComPlayerProcessType.NOP;
		}

		/// <summary>
		/// Decide extension to attach.
		/// </summary>
		/// <param name="drawPile"></param>
		/// <returns></returns>
		internal bool DecideExtension(DrawPile drawPile) {
			// I don't want to attach extension when some players passed already
			bool nearFinish = false;
			// Another player at 100 or more switches the decision to how far this hand can carry
			// us.
			foreach (Player player in playerList) {
				if (player != this && player.Distance >= 100) {
					nearFinish = true;
					break;
				}
			}
			// Try to be extend, by "July 18 2011" rule proposal
			if (nearFinish) {
				int distanceSum = 0;
				foreach (Card card in cardSlot) {
					if (card == null) {
						continue;
					}

					switch (card.CardType) {
						case CardType.Distance25:
							distanceSum += 25;
							break;
						case CardType.Distance50:
							distanceSum += 50;
							break;
						case CardType.Distance75:
							distanceSum += 75;
							break;
						case CardType.Distance100:
							distanceSum += 100;
							break;
						case CardType.Distance200:
							distanceSum += 200;
							break;
						default:
							break;
					}
				}
				
				// 300km or more to go.
				return distanceSum >= 300;
			}

			// Nearby end; extend
			return drawPile.CardCount >= 30;
		}

		/// <summary>
		/// Evaluating card for use.
		/// </summary>
		/// <param name="card"></param>
		/// <param name="drawPile"></param>
		/// <returns></returns>
		private int EvaluateUseCard(Card card, DrawPile drawPile) {
			switch (card.CardType) {
			case CardType.Distance25:
				return 25;
			case CardType.Distance50:
				return 50;
			case CardType.Distance75:
				return 75;
			case CardType.Distance100:
				return 100;
			case CardType.Distance200:
				// reachable? and more than half to pile
				if ((extension == false && distance == 500)
						|| (extension == true && distance == 800)) {
					return 200;
				}
				if (drawPile.CardCount >= 30) {
					return 20;
				}
				return 200;
			// Safety cards
			case CardType.Repairs:
				return 500;
			case CardType.Gasoline:
				return 500;
			case CardType.SpareTire:
				return 500;
			case CardType.Roll:
				return 500;
			case CardType.EndOfLimit:
				return 500;
			case CardType.DrivingAce:
				if (counterTarget != null) {
					return 1000;
				}

				// High priority when I'm reachable
				if (IsReachable()) {
					return 1000;
				}

				// Counter-act battle card
				if (IsBattleAreaTopCard(CardType.Accident)) {
					return 400;
				}

				// Maybe last stage. Don't want using driving ace
				if (drawPile.CardCount < 10) {
					// With fewer than 10 cards in the pile, a score of 1 is still playable but
					// loses to any other playable card.
					return 1;
				}

				// I and other player are reachable
				foreach (Player player in playerList) {
					if (player == this) {
						continue;
					}

					// An opponent within one card of finishing makes the safety worth playing now.
					// Example: not extended, an opponent at 500 with fewer than two 200s used, or
					// at 600 or more.
					if ((extension == false
								&& ((player.Distance == 500 && player.UsedDistance200CardCount < 2)
									|| player.Distance >= 600
								))
							|| (extension == true
								&& ((player.Distance == 800 && player.UsedDistance200CardCount < 2)
									|| player.Distance >= 900
							))) {
						return 1000;
					}
				}

				// Don't use
				return 0;
			case CardType.ExtraTank:
				if (counterTarget != null) {
					return 1000;
				}

				// High priority when I'm reachable
				if (IsReachable()) {
					return 1000;
				}

				// Counter-act battle card
				if (IsBattleAreaTopCard(CardType.OutOfGas)) {
					return 400;
				}

				// Maybe last stage. Don't want using driving ace
				if (drawPile.CardCount < 10) {
					return 1;
				}

				// I and other player are reachable
				foreach (Player player in playerList) {
					if (player == this) {
						continue;
					}

					if ((extension == false
								&& ((player.Distance == 500 && player.UsedDistance200CardCount < 2)
									|| player.Distance >= 600
								))
							|| (extension == true
								&& ((player.Distance == 800 && player.UsedDistance200CardCount < 2)
									|| player.Distance >= 900
							))) {
						return 1000;
					}
				}

				// Don't use
				return 0;
			case CardType.PunctureProof:
				if (counterTarget != null) {
					return 1000;
				}

				// High priority when I'm reachable
				if (IsReachable()) {
					return 1000;
				}

				// Counter-act battle card
				if (IsBattleAreaTopCard(CardType.FlatTire)) {
					return 400;
				}

				// Maybe last stage. Don't want using driving ace
				if (drawPile.CardCount < 10) {
					return 1;
				}

				// I and other player are reachable
				foreach (Player player in playerList) {
					if (player == this) {
						continue;
					}

					if ((extension == false
								&& ((player.Distance == 500 && player.UsedDistance200CardCount < 2)
									|| player.Distance >= 600
								))
							|| (extension == true
								&& ((player.Distance == 800 && player.UsedDistance200CardCount < 2)
									|| player.Distance >= 900
							))) {
						return 1000;
					}
				}

				// Don't use
				return 0;
			case CardType.RightOfWay:
				if (counterTarget != null) {
					return 1000;
				}

				// High priority when I'm reachable
				if (IsReachable()) {
					return 1000;
				}

				// Counter-act battle/speed card
				if (IsBattleAreaTopCard(CardType.Stop) || IsSpeedAreaTopCard(CardType.SpeedLimit)) {
					return 400;
				}

				// Maybe last stage. Don't want using driving ace
				if (drawPile.CardCount < 10) {
					return 1;
				}

				// I and other player are reachable
				foreach (Player player in playerList) {
					if (player == this) {
						continue;
					}

					if ((extension == false
								&& ((player.Distance == 500 && player.UsedDistance200CardCount < 2)
									|| player.Distance >= 600
								))
							|| (extension == true
								&& ((player.Distance == 800 && player.UsedDistance200CardCount < 2)
									|| player.Distance >= 900
							))) {
						return 1000;
					}
				}

				// Don't use
				return 0;
			// Battle cards
			case CardType.Accident:
				return 700;
			case CardType.OutOfGas:
				return 700;
			case CardType.FlatTire:
				return 700;
			case CardType.Stop:
				return 700;
			// Speed limit
			case CardType.SpeedLimit:
				return 600;
			default:
				break;
			}

			// Not reachable
			return 0;
		}

		/// <summary>
		/// Evaluating card for discard.
		/// </summary>
		/// <param name="card"></param>
		/// <param name="drawPile"></param>
		/// <returns></returns>
		private int EvaluateDiscardCard(Card card, DrawPile drawPile) {
			Player next = GetNextPlayer();

			switch (card.CardType) {
			case CardType.Distance25:
				// A 25 always scores 25 and is never marked worthless.
				return 25;	// do not evaluate in here, relativeDistance is 0
			case CardType.Distance50:
				// If extension not attached, rating by distance
				if (extension == false) {
					if (DecideExtension(drawPile)) {
						return 50;
					} else {
						// Example: not extended and at 650, a 50 exactly fits 700 and keeps 50; at
						// 675 it overshoots and scores 0, making it the first discard.
						if (700 - distance < 50) {
							return 0;
						}
						return 50;
					}
				} else {
					if (1000 - distance < 50) {
						return 0;
					}
					return 50;
				}
			case CardType.Distance75:
				// If extension not attached, rating by distance
				if (extension == false) {
					if (DecideExtension(drawPile)) {
						return 75;
					} else {
						if (700 - distance < 75) {
							return 0;
						}
						return 75;
					}
				} else {
					if (1000 - distance < 75) {
						return 0;
					}
					return 75;
				}
			case CardType.Distance100:
				// If extension not attached, rating by distance
				if (extension == false) {
					if (DecideExtension(drawPile)) {
						return 100;
					} else {
						if (700 - distance < 100) {
							return 0;
						}
						return 100;
					}
				} else {
					if (1000 - distance < 100) {
						return 0;
					}
					return 100;
				}
			case CardType.Distance200:
				// Don't discard pile and card-sloted card
				if (distanceArea[4] + CountByCardTypeOnCardSlot(CardType.Distance200)
						> 2) {
					return 0;
				}

				// If extension not attached, rating by distance
				if (extension == false) {
					if (DecideExtension(drawPile)) {
						return 200;
					} else {
						if (700 - distance < 200) {
							return 0;
						}
						return 200;
					}
				} else {
					if (1000 - distance < 200) {
						return 0;
					}
					return 200;
				}
			// Safety cards
			case CardType.Repairs:
				// Don't discard in battle/driving ace/left one on card slot
				if (IsUsedSafetyCard(CardType.DrivingAce) || CountByCardTypeOnCardSlot(CardType.DrivingAce) == 1) {
					return 0;
				}
				// If it has 2 cards, one disposable
				if (CountByCardTypeOnCardSlot(CardType.Repairs) > 1) {
					// With a duplicate remedy, one copy scores 1 and becomes disposable.
					return 1;
				}
				return 500;
			case CardType.Gasoline:
				// Don't discard in battle/extra tank/left one on card slot
				if (IsUsedSafetyCard(CardType.ExtraTank) || CountByCardTypeOnCardSlot(CardType.ExtraTank) == 1) {
					return 0;
				}
				// If it has 2 cards, one disposable
				if (CountByCardTypeOnCardSlot(CardType.Gasoline) > 1) {
					return 1;
				}
				return 500;
			case CardType.SpareTire:
				// Don't discard in battle/puncture proof/left one on card slot
				if (IsUsedSafetyCard(CardType.PunctureProof) || CountByCardTypeOnCardSlot(CardType.PunctureProof) == 1) {
					return 0;
				}
				// If it has 2 cards, one disposable
				if (CountByCardTypeOnCardSlot(CardType.SpareTire) > 1) {
					return 1;
				}
				return 500;
			case CardType.Roll:
				// Don't discard in speed area/right of way
				if (IsUsedSafetyCard(CardType.RightOfWay)) {
					return 0;
				}
				// If it has 3 cards, one disposable
				if (CountByCardTypeOnCardSlot(CardType.Roll) > 2) {
					return 1;
				}
				return 600;
			case CardType.EndOfLimit:
				// Don't discard in speed area/right of way/left one on card slot
				if (IsUsedSafetyCard(CardType.RightOfWay) || CountByCardTypeOnCardSlot(CardType.RightOfWay) == 1) {
					return 0;
				}
				// If it has 2 cards, one disposable
				if (CountByCardTypeOnCardSlot(CardType.EndOfLimit) > 1) {
					return 1;
				}
				return 500;
			case CardType.DrivingAce:
			case CardType.ExtraTank:
			case CardType.PunctureProof:
			case CardType.RightOfWay:
				// Safety cards score 1000 and are the last thing discarded.
				return 1000;
			// Battle cards
			case CardType.Accident:
				// Check the player using safety card or not
				if (next.IsUsedSafetyCard(CardType.DrivingAce) == false) {
					return 700;
				}
				return 0;
			case CardType.OutOfGas:
				// Check the player using safety card or not
				if (next.IsUsedSafetyCard(CardType.ExtraTank) == false) {
					return 700;
				}
				return 0;
			case CardType.FlatTire:
				// Check the player using safety card or not
				if (next.IsUsedSafetyCard(CardType.PunctureProof) == false) {
					return 700;
				}
				return 0;
			case CardType.Stop:
				// Check the player using safety card or not
				if (next.IsUsedSafetyCard(CardType.RightOfWay) == false) {
					return 700;
				}
				return 0;
			// Speed limit
			case CardType.SpeedLimit:
				// Check the player using safety card or not
				if (next.IsUsedSafetyCard(CardType.RightOfWay) == false) {
					return 700;
				}
				return 0;
			default:
				break;
			}

			return 0;
		}

		/// <summary>
		/// Count by card type
		/// </summary>
		/// <param name="cardType"></param>
		private int CountByCardTypeOnCardSlot(CardType cardType) {
			int count = 0;

			foreach (Card card in cardSlot) {
				if (card != null && card.CardType == cardType) {
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// Check am I reachable?
		/// </summary>
		/// <returns></returns>
		private bool IsReachable() {
			// True when one card in hand finishes the race from the current distance, and the
			// battle or speed state lets it be played. 75 and above need no speed limit, while 50
			// and 25 only need not to be stopped.
			if (extension) {
				switch (distance) {
				case 800:
					// A 200 counts here only while fewer than two have been played, by
					// distanceArea[4].
					return distanceArea[4] < 2
						&& CountByCardTypeOnCardSlot(CardType.Distance200) > 0
						&& IsGo() == GoStatusType.GoWithoutSpeedLimit;
				case 900:
					return CountByCardTypeOnCardSlot(CardType.Distance100) > 0
						&& IsGo() == GoStatusType.GoWithoutSpeedLimit;
				case 925:
					return CountByCardTypeOnCardSlot(CardType.Distance75) > 0
						&& IsGo() == GoStatusType.GoWithoutSpeedLimit;
				case 950:
					return CountByCardTypeOnCardSlot(CardType.Distance50) > 0
						&& IsGo() != GoStatusType.Stop;
				case 975:
					return CountByCardTypeOnCardSlot(CardType.Distance25) > 0
						&& IsGo() != GoStatusType.Stop;
				}
			} else {
				switch (distance) {
				case 500:
					return distanceArea[4] < 2
						&& CountByCardTypeOnCardSlot(CardType.Distance200) > 0
						&& IsGo() == GoStatusType.GoWithoutSpeedLimit;
				case 600:
					return CountByCardTypeOnCardSlot(CardType.Distance100) > 0
						&& IsGo() == GoStatusType.GoWithoutSpeedLimit;
				case 625:
					return CountByCardTypeOnCardSlot(CardType.Distance75) > 0
						&& IsGo() == GoStatusType.GoWithoutSpeedLimit;
				case 650:
					return CountByCardTypeOnCardSlot(CardType.Distance50) > 0
						&& IsGo() != GoStatusType.Stop;
				case 675:
					return CountByCardTypeOnCardSlot(CardType.Distance25) > 0
						&& IsGo() != GoStatusType.Stop;
				}
			}
			
			// Any other distance is not one card away from the finish.
			return false;
		}

		#endregion
	}
}
