/*
 * Shows the hand number and an extension banner in a templated panel. StartHand counts a new hand
 * and clears the extension flag, Extension sets the flag, and both redraw through ShowHandInfo.
 */
using System.Windows;
using System.Windows.Controls;

namespace NMille
{
    class GameInfo : ContentControl
    {
        int handCount;
        bool extension;

        public GameInfo()
        {
            handCount = 0;
            extension = false;
        }

        internal int HandCount
        {
            get
            {
                return handCount;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Redraws once the template exists, since earlier calls could not reach its parts.
            ShowHandInfo();
        }

        internal void StartHand()
        {
            handCount++;
            extension = false;

            ShowHandInfo();
        }

        internal void Extension()
        {
            extension = true;

            ShowHandInfo();
        }

        private void ShowHandInfo()
        {
            // Show the hand count.
            TextBlock textBlockHandCount = (TextBlock)Template.FindName("textBlockHandCount", this);
            // The null checks let ShowHandInfo run before the template is applied; the fields keep
            // the state for the later redraw.
            if (textBlockHandCount != null)
            {
                textBlockHandCount.Text = handCount.ToString();
            }

            // Show the "extension" text.
            Border borderExtension = (Border)Template.FindName("borderExtension", this);
            if (borderExtension != null)
            {
                borderExtension.Visibility = extension ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
