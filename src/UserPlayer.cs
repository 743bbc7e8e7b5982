/*
 * Acts for the human player: the overrides pass true to the shared Player animation and appearance
 * methods, the two checks decide whether drawing or discarding is allowed, and SetCard hooks each
 * slotted card's click so that clicks reach CardClicked.
 */
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows;

namespace NMille {
	class UserPlayer : Player {
		internal delegate void CardClickedHandler(UserPlayer player, Card card);
		internal event CardClickedHandler CardClicked;

		internal UserPlayer(string playerName) : base(playerName) {}

		/// <summary>
		/// Drawing is allowed only while at least one of the seven slots is empty.
		/// </summary>
		internal bool ValidateDrawCard() {
			int[] index = GetEmptyCardSlotIndex();
			if (index.Length <= 0) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Discarding is allowed once every slot is full, or at any time after the draw pile runs
		/// out.
		/// </summary>
		internal bool ValidateDiscardCard(bool drawPileEmpty) {
			int[] index = GetEmptyCardSlotIndex();
			if (index.Length <= 0 || drawPileEmpty) {
				return true;
			}

			return false;
		}

		internal override Storyboard CreateDrawCardAnimation(DrawPile drawPile, out int drawCardCount) {
			return base.CreateDrawCardAnimation(drawPile, true, out drawCardCount);
		}

		internal override void SetAppearanceForDrawCard(DrawPile drawPile) {
			base.SetAppearanceForDrawCard(drawPile, true);
		}

		internal override Storyboard CreateDiscardCardAnimation(Card card, DiscardPile discardPile) {
			return base.CreateDiscardCardAnimation(card, discardPile, true);
		}

		internal override void SetAppearanceForDiscardCard(Card card, DiscardPile discardPile) {
			base.SetAppearanceForDiscardCard(card, discardPile, true);
		}

		internal override Storyboard CreateUseCardAnimation(Card card) {
			return base.CreateUseCardAnimation(card, true);
		}

		internal override Storyboard SetAppearanceForUseCard(Card card) {
			return base.SetAppearanceForUseCard(card, true);
		}

		/// <summary>
		/// Indexes outside 0 to 6 are ignored, and the replaced card is unsubscribed, so only cards
		/// now in a slot raise CardClicked.
		/// </summary>
		internal override void SetCard(Card card, int index) {
			if (index < 0 || index >= 7) {
				return;
			}

			// change card
			Card oldCard = cardSlot[index];
			cardSlot[index] = card;

			// modify clicked event handler
			if (card != null) {
				card.Clicked += Card_Clicked;
			}
			if (oldCard != null) {
				oldCard.Clicked -= Card_Clicked;
			}
		}

		/// <summary>
		/// A click is passed on only when a subscriber exists and myTurn is set; otherwise it is
		/// dropped.
		/// </summary>
		private void Card_Clicked(Card sender) {
			if (CardClicked != null && myTurn) {
				CardClicked(this, sender);
			}
		}
	}
}
