/*
 * Keeps the cards thrown onto the discard pile. A discarded card is drawn 100 right of and 80
 * below the pile's Canvas position.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace NMille
{
    class DiscardPile : ContentControl
    {
        List<Card> cardList = new List<Card>();

        internal void Initialize()
        {
            cardList.Clear();
        }

        internal int CardCount
        {
            get
            {
                return cardList.Count;
            }
        }

        internal Point GetCardPos()
        {
            double left = (double)GetValue(Canvas.LeftProperty);
            double top = (double)GetValue(Canvas.TopProperty);

            return new Point(left + 100.0, top + 80.0);
        }

        internal void AddCard(Card card)
        {
            // Discarded cards stop taking mouse input, so they no longer raise Clicked.
            card.IsHitTestVisible = false;
            cardList.Add(card);
        }
    }
}
