/*
 * Holds the face-down pile as a list whose index 0 is the top card, and shows how many cards
 * remain in a TextBlock from the control's template. Initialize builds a fresh 106-card pile and
 * mixes it by random insertion as it goes. GetCard then takes the top card, and SeekCard reads a
 * card at any index without removing it. Only the current top card has its Clicked event wired to
 * the pile, so clicking it raises CardClicked, and GetCard moves that wiring to the next card.
 * Until Initialize runs the pile is empty, GetCard returns null and no card raises CardClicked.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows;

namespace NMille
{
	internal class DrawPile : ContentControl
	{			
        internal delegate void CardClickedHandler(Card card);

        /// <summary>
        /// Raised with the clicked card, but only for the card at index 0, since Card_Clicked is
        /// subscribed to that card alone.
        /// </summary>
        internal event CardClickedHandler CardClicked;
        /// <summary>
        /// Counts the cards still in the pile: 106 right after Initialize, and one fewer after each
        /// GetCard that returns a card.
        /// </summary>
        internal int CardCount 
		{
            get { return cardList.Count; }
        }
       
		/// <summary>
		/// Refreshes the count label once the template, and so textBlockCardCount, exists; before
		/// that FindName has nothing to find.
		/// </summary>
		public override void OnApplyTemplate()
		{
            base.OnApplyTemplate();
            this.DisplayCardCount();
		}
        internal Point GetCardPos()
		{
			// Offsets the pile's Canvas.Left and Canvas.Top by 100 and 80; for example, Left 20
			// and Top 30 give (120, 110). Both must be set, since an unset attached value is NaN
			// and the point would then be NaN too.
			return new Point( (double)GetValue(Canvas.LeftProperty) + 100, (double)GetValue(Canvas.TopProperty) + 80);
		}
        /// <summary>
        /// Reads a card without removing it: index 0 is the card GetCard would return next, and any
        /// index outside 0..Count-1 yields null instead of throwing.
        /// </summary>
        internal Card SeekCard(int index)
        {
            if (index >= 0 && index < cardList.Count)
            {
                return cardList[index];
            }
            return null;
        }
        internal Card GetCard()
        {
            // An empty pile yields null and leaves the event wiring and the label untouched.
            if (cardList.Count == 0)
            {
                return null;
            }
            Card card = cardList[0];
            // Unhook before removal so a card that leaves the pile no longer raises CardClicked.
            card.Clicked -= Card_Clicked;
            // The card is the first element, so Remove takes it from index 0 and the rest shift up
            // by one.
            cardList.Remove(card);
            // Hook the new top card; this is skipped when the last card was taken, which leaves no
            // subscription at all.
            if (cardList.Count > 0)
            {
                cardList[0].Clicked += Card_Clicked;
            }
            // Update the label; for example, after the first GetCard on a full pile of 106 it
            // reads "105 card(s) left."
            DisplayCardCount();
            return card;
        }
        /// <summary>
        /// Rebuilds the pile from scratch with fixed counts per type: 10, 10, 10, 12 and 4 distance
        /// cards; 3, 3, 3, 4 and 5 of the next group; 6, 6, 6, 6 and 14 of the group after; and one
        /// of each of the last four kinds, 106 in all. Each brush comes from FindResource, which
        /// throws if its key cannot be found.
        /// </summary>
        internal void Initialize()
        {
            cardList.Clear();
            Random rand = new Random(Environment.TickCount);
            // The first ten cards are appended in order; they share one type and brush, so no
            // mixing is needed until a different type arrives.
            for (int i = 0; i < 10; i++)
            {
                cardList.Add(new Card(CardType.Distance25, (DrawingBrush)this.FindResource("drawingBrushDistance25")));
            }
            for(int i = 0; i < 10; i++)
            {
                Card card = new Card(CardType.Distance50, (DrawingBrush)this.FindResource("drawingBrushDistance50"));
                // The upper bound of Next is exclusive, so index ranges from 0 to Count. For Count
                // the card is appended, so a new card can land in any position, the end included.
                int index = rand.Next(0, cardList.Count + 1);
                if (index == cardList.Count)
                {
                    cardList.Add(card);
                }
                else
                {
                    cardList.Insert(index, card);
                }
            }
            // Every later type repeats the same random slot choice, where Count cards give Count+1
            // slots; for example, the first Distance75 card picks among 21 slots.
            for (int i = 0; i < 10; i++)
            {
                Card card = new Card(CardType.Distance75, (DrawingBrush)this.FindResource("drawingBrushDistance75"));
                int index = rand.Next(0, cardList.Count + 1);
                if (index == cardList.Count)
                {
                    cardList.Add(card);
                }
                else
                {
                    cardList.Insert(index, card);
                }
            }
            for (int i = 0; i < 12; i++)
            {
                Card card = new Card(CardType.Distance100, (DrawingBrush)this.FindResource("drawingBrushDistance100"));
                int index = rand.Next(0, cardList.Count + 1);
                if (index == cardList.Count)
                {
                    cardList.Add(card);
                }
                else
                {
                    cardList.Insert(index, card);
                }
            }
            for (int i = 0; i < 4; i++)
            {
                Card card = new Card(CardType.Distance200, (DrawingBrush)this.FindResource("drawingBrushDistance200"));
                int index = rand.Next(0, cardList.Count + 1);
                if (index == cardList.Count)
                {
                    cardList.Add(card);
                }
                else
                {
                    cardList.Insert(index, card);
                }
            }
            for (int i = 0; i < 3; i++)
            {
                Card card = new Card(CardType.Accident, (DrawingBrush)this.FindResource("drawingBrushAccident"));
                int index = rand.Next(0, cardList.Count + 1);
                if (index == cardList.Count)
                {
                    cardList.Add(card);
                }
                else
                {
                    cardList.Insert(index, card);
                }
            }
            for (int i = 0; i < 3; i++)
            {
                Card card = new Card(CardType.OutOfGas, (DrawingBrush)this.FindResource("drawingBrushOutOfGas"));
                int index = rand.Next(0, cardList.Count + 1);
                if (index == cardList.Count)
                {
                    cardList.Add(card);
                }
                else
                {
                    cardList.Insert(index, card);
                }
            }
            for (int i = 0; i < 3; i++)
            {
                Card card = new Card(CardType.FlatTire, (DrawingBrush)this.FindResource("drawingBrushFlatTire"));
                int index = rand.Next(0, cardList.Count + 1);
                if (index == cardList.Count)
                {
                    cardList.Add(card);
                }
                else
                {
                    cardList.Insert(index, card);
                }
            }
            for (int i = 0; i < 4; i++)
            {
                Card card = new Card(CardType.SpeedLimit, (DrawingBrush)this.FindResource("drawingBrushSpeedLimit"));
                int index = rand.Next(0, cardList.Count + 1);
                if (index == cardList.Count)
                {
                    cardList.Add(card);
                }
                else
                {
                    cardList.Insert(index, card);
                }
            }
            for (int i = 0; i < 5; i++)
            {
                Card card = new Card(CardType.Stop, (DrawingBrush)this.FindResource("drawingBrushStop"));
                int index = rand.Next(0, cardList.Count + 1);
                if (index == cardList.Count)
                {
                    cardList.Add(card);
                }
                else
                {
                    cardList.Insert(index, card);
                }
            }
            for (int i = 0; i < 6; i++)
            {
                Card card = new Card(CardType.Repairs, (DrawingBrush)this.FindResource("drawingBrushRepairs"));
                int index = rand.Next(0, cardList.Count + 1);
                if (index == cardList.Count)
                {
                    cardList.Add(card);
                }
                else
                {
                    cardList.Insert(index, card);
                }
            }
            for (int i = 0; i < 6; i++)
            {
                Card card = new Card(CardType.Gasoline, (DrawingBrush)this.FindResource("drawingBrushGasoline"));
                int index = rand.Next(0, cardList.Count + 1);
                if (index == cardList.Count)
                {
                    cardList.Add(card);
                }
                else
                {
                    cardList.Insert(index, card);
                }
            }
            for (int i = 0; i < 6; i++)
            {
                Card card = new Card(CardType.SpareTire, (DrawingBrush)this.FindResource("drawingBrushSpareTire"));
                int index = rand.Next(0, cardList.Count + 1);
                if (index == cardList.Count)
                {
                    cardList.Add(card);
                }
                else
                {
                    cardList.Insert(index, card);
                }
            }
            for (int i = 0; i < 6; i++)
            {
                Card card = new Card(CardType.EndOfLimit, (DrawingBrush)this.FindResource("drawingBrushEndOfLimit"));
                int index = rand.Next(0, cardList.Count + 1);
                if (index == cardList.Count)
                {
                    cardList.Add(card);
                }
                else
                {
                    cardList.Insert(index, card);
                }
            }
            for (int i = 0; i < 14; i++)
            {
                Card card = new Card(CardType.Roll, (DrawingBrush)this.FindResource("drawingBrushRoll"));
                int index = rand.Next(0, cardList.Count + 1);
                if (index == cardList.Count)
                {
                    cardList.Add(card);
                }
                else
                {
                    cardList.Insert(index, card);
                }
            }
            // The four single cards each get one random slot the same way; the last of them
            // chooses among 106 slots.
            Card drivingAceCard = new Card(CardType.DrivingAce, (DrawingBrush)this.FindResource("drawingBrushDrivingAce"));
            int drivingAceIndex = rand.Next(0, cardList.Count + 1);
            if (drivingAceIndex == cardList.Count)
            {
                cardList.Add(drivingAceCard);
            }
            else
            {
                cardList.Insert(drivingAceIndex, drivingAceCard);
            }
            Card extraTankCard = new Card(CardType.ExtraTank, (DrawingBrush)this.FindResource("drawingBrushExtraTank"));
            int extraTankIndex = rand.Next(0, cardList.Count + 1);
            if (extraTankIndex == cardList.Count)
            {
                cardList.Add(extraTankCard);
            }
            else
            {
                cardList.Insert(extraTankIndex, extraTankCard);
            }
            Card punctureProofCard = new Card(CardType.PunctureProof, (DrawingBrush)this.FindResource("drawingBrushPunctureProof"));
            int punctureProofIndex = rand.Next(0, cardList.Count + 1);
            if (punctureProofIndex == cardList.Count)
            {
                cardList.Add(punctureProofCard);
            }
            else
            {
                cardList.Insert(punctureProofIndex, punctureProofCard);
            }
            Card rightOfWayCard = new Card(CardType.RightOfWay, (DrawingBrush)this.FindResource("drawingBrushRightOfWay"));
            int rightOfWayIndex = rand.Next(0, cardList.Count + 1);
            if (rightOfWayIndex == cardList.Count)
            {
                cardList.Add(rightOfWayCard);
            }
            else
            {
                cardList.Insert(rightOfWayIndex, rightOfWayCard);
            }
            // Only the top card is wired for clicks; the pile always holds 106 cards at this
            // point, so index 0 exists.
            cardList[0].Clicked += Card_Clicked;
        }

        /// <summary>
        /// Relays the top card's click outward; the null check skips the call when nobody has
        /// subscribed to CardClicked.
        /// </summary>
        void Card_Clicked(Card sender)
        {
			if(CardClicked != null)
            	CardClicked(sender);
        }
		/// <summary>
		/// Writes the remaining count as text; it runs when the template is applied and after each
		/// GetCard that removes a card.
		/// </summary>
		void DisplayCardCount()
		{
			TextBlock textBlockCardCount;
			// Looks the label up by name in the applied template, so the template must supply a
			// TextBlock called textBlockCardCount for the count to show.
			textBlockCardCount = (TextBlock)Template.FindName("textBlockCardCount", this);
			
			// If the template has no such element, the count is simply not displayed.
			if(textBlockCardCount != null)
			{
                textBlockCardCount.Text = cardList.Count.ToString() + " card(s) left.";
			}
		}
		    /// <summary>
        /// resource list
        /// </summary>
        List<Card> cardList = new List<Card>();
	}
}
