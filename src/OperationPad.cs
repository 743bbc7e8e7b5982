/*
 * Shows a pad of Use, Discard and Cancel buttons. Each click becomes one OperationSelected event
 * carrying which button was pressed. Use and Discard can be hidden through SetAppearance, and the
 * requested visibility is kept in fields so it also applies if the template is applied later.
 * Cancel's visibility is never changed here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace NMille
{
    class OperationPad : ContentControl
    {
        /// <summary>
        /// Both flags start true, so Use and Discard show until SetAppearance says otherwise.
        /// </summary>
        bool use = true;
        bool discard = true;

        internal delegate void OperationSelectedHandler(OperationPadButtonType buttonType);
        internal event OperationSelectedHandler OperationSelected;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Button buttonUse = (Button)Template.FindName("buttonUse", this);
            buttonUse.Visibility = use ? Visibility.Visible : Visibility.Collapsed;
            buttonUse.Click += new RoutedEventHandler(buttonUse_Click);

            Button buttonDiscard = (Button)Template.FindName("buttonDiscard", this);
            buttonDiscard.Visibility = discard ? Visibility.Visible : Visibility.Collapsed;
            buttonDiscard.Click += new RoutedEventHandler(buttonDiscard_Click);

            Button buttonCancel = (Button)Template.FindName("buttonCancel", this);
            buttonCancel.Click += new RoutedEventHandler(buttonCancel_Click);
        }
        
        /// <summary>
        /// Stores the flags first so a call made before the template exists still takes effect when
        /// OnApplyTemplate reads them; the null checks cover that early call.
        /// </summary>
        internal void SetAppearance(bool use, bool discard)
        {
            this.use = use;
            this.discard = discard;

            Button buttonUse = (Button)Template.FindName("buttonUse", this);
            if (buttonUse != null)
            {
                buttonUse.Visibility = use ? Visibility.Visible : Visibility.Collapsed;
            }

            Button buttonDiscard = (Button)Template.FindName("buttonDiscard", this);
            if (buttonDiscard != null)
            {
                buttonDiscard.Visibility = discard ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void buttonUse_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is raised when no handler is attached; the same holds for the other two
            // buttons.
            if (OperationSelected != null)
            {
                OperationSelected(OperationPadButtonType.Use);
            }
        }

        private void buttonDiscard_Click(object sender, RoutedEventArgs e)
        {
            if (OperationSelected != null)
            {
                OperationSelected(OperationPadButtonType.Discard);
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            if (OperationSelected != null)
            {
                OperationSelected(OperationPadButtonType.Cancel);
            }
        }
    }
}
