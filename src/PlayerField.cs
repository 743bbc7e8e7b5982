/*
 * Draws one player's area: the name, a distance bar, score texts and the screen points where that
 * player's cards go. Every position method offsets from the field's own Canvas.Left and
 * Canvas.Top, so those must be set before cards are placed. Initialize resets the bar and the
 * per-hand texts while showing the running total. SetDistanceScore and SetSafetyScore update the
 * texts, and SetDistanceScore also returns an unstarted storyboard that grows the bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace NMille
{
    class PlayerField : ContentControl
    {
        string playerName;

        /// <summary>
        /// Only stores the name; OnApplyTemplate writes it into the template.
        /// </summary>
        public PlayerField(string playerName)
        {
            this.playerName = playerName;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            TextBlock textBlockPlayerName = (TextBlock)Template.FindName("textBlockPlayerName", this);
            textBlockPlayerName.Text = playerName;

            // Every field starts with a total of 0 once its parts exist.
            Initialize(0);
        }

        internal void Initialize(int totalScore)
        {
            Rectangle rectDistance = (Rectangle)Template.FindName("rectDistance", this);
            if (rectDistance != null)
            {
                // Resets the width with a zero-length HoldEnd animation rather than a local value,
                // because a held animation from an earlier SetDistanceScore storyboard would
                // override a plain assignment.
                Storyboard storyboard = new Storyboard();
                DoubleAnimation animation = new DoubleAnimation(0, 0, new Duration(TimeSpan.FromMilliseconds(0)), FillBehavior.HoldEnd);
                animation.BeginTime = TimeSpan.FromMilliseconds(0);
                Storyboard.SetTarget(animation, rectDistance);
                Storyboard.SetTargetProperty(animation, new PropertyPath(Rectangle.WidthProperty));
                storyboard.Children.Add(animation);
                storyboard.Begin();
            }

            TextBlock textBlockDistance = (TextBlock)Template.FindName("textBlockDistance", this);
            if (textBlockDistance != null)
            {
                textBlockDistance.Text = "0";
            }

            TextBlock textBlockEachSafety = (TextBlock)Template.FindName("textBlockEachSafety", this);
            if (textBlockEachSafety != null)
            {
                textBlockEachSafety.Text = "0";
            }

            TextBlock textBlockAll4Safeties = (TextBlock)Template.FindName("textBlockAll4Safeties", this);
            if (textBlockAll4Safeties != null)
            {
                textBlockAll4Safeties.Text = "0";
            }

            TextBlock textBlockCoupFourre = (TextBlock)Template.FindName("textBlockCoupFourre", this);
            if (textBlockCoupFourre != null)
            {
                textBlockCoupFourre.Text = "0";
            }
            
            TextBlock textBlockTotalScore = (TextBlock)Template.FindName("textBlockTotalScore", this);
            if (textBlockTotalScore != null)
            {
                // The format groups thousands and prints 0 as a single zero; with a comma
                // separator, 12345 shows as 12,345.
                textBlockTotalScore.Text = totalScore.ToString("#,###,###,##0");
            }
        }

        /// <summary>
        /// Slots sit 110 apart, starting 180 right of the field's left edge, on the row 240 below
        /// its top. For example, with the field at (0, 400), slot 2 is at (400, 640).
        /// </summary>
        internal Point GetCardSlotPos(int index)
        {
            double left = (double)GetValue(Canvas.LeftProperty);
            double top = (double)GetValue(Canvas.TopProperty);

            return new Point(left + (40.0) + (100.0) + (40.0) + (index * 110.0), top + 240);
        }

        /// <summary>
        /// Both areas sit 40 right of the left edge: the battle area at top + 80, and the speed
        /// area at top + 240, the same row as the card slots.
        /// </summary>
        internal Point GetBattleAreaPos()
        {
            double left = (double)GetValue(Canvas.LeftProperty);
            double top = (double)GetValue(Canvas.TopProperty);

            return new Point(left + (40.0), top + 80);
        }

        internal Point GetSpeedAreaPos()
        {
            double left = (double)GetValue(Canvas.LeftProperty);
            double top = (double)GetValue(Canvas.TopProperty);

            return new Point(left + (40.0), top + 240);
        }

        /// <summary>
        /// Each distance value has its own column, 80 apart, and each card already in the column
        /// pushes the next one down 5. For example, a Distance75 card with cardCount 2 lands at
        /// (left + 325, top + 69).
        /// </summary>
        internal Point GetDistanceAreaPos(CardType cardType, int cardCount)
        {
            double left = (double)GetValue(Canvas.LeftProperty);
            double top = (double)GetValue(Canvas.TopProperty);

            int index = -1;
            switch (cardType)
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

            return new Point(left + (40.0) + (100.0) + (40.0) + (80.0 * index) - 15.0, top + 80 + cardCount * 5.0 - 21.0);
        }

        /// <summary>
        /// Safety columns start at left + 616 and are 122 apart. For example, RightOfWay (index 3)
        /// is at (left + 982, top + 80).
        /// </summary>
        internal Point GetSafetyAreaPos(CardType cardType, bool counter)
        {
            double left = (double)GetValue(Canvas.LeftProperty);
            double top = (double)GetValue(Canvas.TopProperty);

            int index = -1;
            switch (cardType)
            {
                case CardType.DrivingAce:
                    index = 0;
                    break;

                case CardType.ExtraTank:
                    index = 1;
                    break;

                case CardType.PunctureProof:
                    index = 2;
                    break;

                case CardType.RightOfWay:
                    index = 3;
                    break;
            }

            return new Point(left + (40.0) + (100.0) + (40.0) + (80.0 * 5) + (30.0) + (122.0 * index) + 6.0, top + 80);
        }

        /// <summary>
        /// Updates both texts at once, but leaves the bar animation for the caller to begin. The
        /// bar is 0.9 wide per point and grows for 5 ms per point, so going from 200 to 300 widens
        /// it from 180 to 270 over 500 ms.
        /// </summary>
        internal Storyboard SetDistanceScore(int before, int after, int totalScore)
        {
            TextBlock textBlockDistance = (TextBlock)Template.FindName("textBlockDistance", this);
            textBlockDistance.Text = after.ToString("#,###,###,##0");

            TextBlock textBlockTotalScore = (TextBlock)Template.FindName("textBlockTotalScore", this);
            textBlockTotalScore.Text = totalScore.ToString("#,###,###,##0");

            Storyboard storyboard = new Storyboard();

            Rectangle rectDistance = (Rectangle)Template.FindName("rectDistance", this);
            DoubleAnimation animation = new DoubleAnimation(before * 9.0 / 10.0, after * 9.0 / 10.0, new Duration(TimeSpan.FromMilliseconds((after - before) * 5)), FillBehavior.HoldEnd);
            animation.BeginTime = TimeSpan.FromMilliseconds(0);
            Storyboard.SetTarget(animation, rectDistance);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Rectangle.WidthProperty));
            storyboard.Children.Add(animation);

            return storyboard;
        }

        /// <summary>
        /// Only replaces the four score texts; unlike SetDistanceScore, it adds no animation.
        /// </summary>
        internal void SetSafetyScore(int eachSafety, int all4Safeties, int coupFourre, int totalScore)
        {
            TextBlock textBlockEachSafety = (TextBlock)Template.FindName("textBlockEachSafety", this);
            textBlockEachSafety.Text = eachSafety.ToString("#,###,###,##0");

            TextBlock textBlockAll4Safeties = (TextBlock)Template.FindName("textBlockAll4Safeties", this);
            textBlockAll4Safeties.Text = all4Safeties.ToString("#,###,###,##0");

            TextBlock textBlockCoupFourre = (TextBlock)Template.FindName("textBlockCoupFourre", this);
            textBlockCoupFourre.Text = coupFourre.ToString("#,###,###,##0");

            TextBlock textBlockTotalScore = (TextBlock)Template.FindName("textBlockTotalScore", this);
            textBlockTotalScore.Text = totalScore.ToString("#,###,###,##0");
        }
    }
}
