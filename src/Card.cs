/*
 * Represents one playing card as a templated WPF control. It paints its front face from a supplied
 * brush and raises Clicked when its template root gets a mouse-up. It also builds animation pieces
 * for callers to place in their own storyboards. The template needs parts named rectFrontSide,
 * rectReverseSide and canvasCardRoot. The root's RenderTransform must be a TransformGroup holding
 * a ScaleTransform at index 0 and a RotateTransform at index 1. Position and stacking live in
 * Canvas.Left, Canvas.Top and Canvas.ZIndex on the card itself, so it must sit in a Canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Input;

namespace NMille
{
    class Card : ContentControl
    {
        internal delegate void ClickedHandler(Card sender);
        /// <summary>
        /// Passes the card itself, so a handler shared by many cards can tell which one was
        /// clicked.
        /// </summary>
        internal event ClickedHandler Clicked;

        CardType cardType;
        DrawingBrush drawingBrush;

        /// <summary>
        /// Only stores the values; the brush is applied in OnApplyTemplate because the rectangle it
        /// fills exists only once the template is applied.
        /// </summary>
        internal Card(CardType cardType, DrawingBrush drawingBrush)
        {
            this.cardType = cardType;
            this.drawingBrush = drawingBrush;
        }

        internal CardType CardType
        {
            get
            {
                return cardType;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Rectangle rectFrontSide = (Rectangle)Template.FindName("rectFrontSide", this);
            rectFrontSide.Fill = drawingBrush;

            Canvas canvasCardRoot = (Canvas)Template.FindName("canvasCardRoot", this);
            canvasCardRoot.MouseUp += new MouseButtonEventHandler(canvasCardRoot_MouseUp);
        }

        private void canvasCardRoot_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Clicked != null)
            {
                Clicked(this);
            }
        }

        /// <summary>
        /// Reveals the face instantly by collapsing the back side; CreateOpenAnimationPart fades
        /// the same rectangle instead.
        /// </summary>
        internal void Open()
        {
            Rectangle rectReverseSide = (Rectangle)Template.FindName("rectReverseSide", this);
            rectReverseSide.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Places the card at once with no animation, writing straight into the TransformGroup
        /// layout described above; rotate is in degrees.
        /// </summary>
        internal void SetAppearance(Point pos, int zIndex, double scale, double rotate)
        {
            Canvas canvasCardRoot = (Canvas)Template.FindName("canvasCardRoot", this);
            SetValue(Canvas.LeftProperty, pos.X);
            SetValue(Canvas.TopProperty, pos.Y);

            SetValue(Canvas.ZIndexProperty, zIndex);

            ((ScaleTransform)((TransformGroup)canvasCardRoot.RenderTransform).Children[0]).ScaleX = scale;
            ((ScaleTransform)((TransformGroup)canvasCardRoot.RenderTransform).Children[0]).ScaleY = scale;
            ((RotateTransform)((TransformGroup)canvasCardRoot.RenderTransform).Children[1]).Angle = rotate;
        }

        /// <summary>
        /// Fades the back side from opaque to transparent over 300 ms, starting at beginTime within
        /// whatever timeline it is added to; HoldEnd keeps it hidden afterwards.
        /// </summary>
        internal DoubleAnimation CreateOpenAnimationPart(TimeSpan beginTime)
        {
            Rectangle rectReverseSide = (Rectangle)Template.FindName("rectReverseSide", this);

            DoubleAnimation animation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(300)), FillBehavior.HoldEnd);
            animation.BeginTime = beginTime;
            Storyboard.SetTarget(animation, rectReverseSide);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Rectangle.OpacityProperty));

            return animation;
        }

        /// <summary>
        /// Moves Canvas.Left and Canvas.Top to destPos at one millisecond per pixel of
        /// straight-line distance. For example, going from (100, 100) to (400, 500) covers
        /// sqrt(300² + 400²) = 500 pixels and takes 500 ms.
        /// </summary>
        internal ParallelTimeline CreateMoveAnimation(Point destPos, int destZIndex, double destScale, double destRotate, TimeSpan beginTime, out TimeSpan durationTimeSpan)
        {
            ParallelTimeline parallelTimeline = new ParallelTimeline();
            parallelTimeline.BeginTime = beginTime;

            Canvas canvasCardRoot = (Canvas)Template.FindName("canvasCardRoot", this);

            // Reads the current position, so Left and Top must already hold numbers, for example
            // from SetAppearance.
            double distanceX = Math.Abs(destPos.X - (double)GetValue(Canvas.LeftProperty));
            double distanceY = Math.Abs(destPos.Y - (double)GetValue(Canvas.TopProperty));
            double distance = Math.Sqrt(distanceX * distanceX + distanceY * distanceY);
            Duration duration = new Duration(TimeSpan.FromMilliseconds(distance * 1.0));

            DoubleAnimation leftAnimation = new DoubleAnimation((double)GetValue(Canvas.LeftProperty), destPos.X, duration, FillBehavior.HoldEnd);
            Storyboard.SetTarget(leftAnimation, this);
            Storyboard.SetTargetProperty(leftAnimation, new PropertyPath(Canvas.LeftProperty));
            parallelTimeline.Children.Add(leftAnimation);

            DoubleAnimation topAnimation = new DoubleAnimation((double)GetValue(Canvas.TopProperty), destPos.Y, duration, FillBehavior.HoldEnd);
            Storyboard.SetTarget(topAnimation, this);
            Storyboard.SetTargetProperty(topAnimation, new PropertyPath(Canvas.TopProperty));
            parallelTimeline.Children.Add(topAnimation);
            
            // Z-Index を設定する。アニメーションのあいだは、最前面 に表示する。
            {
                // The first zero-length step lifts the card to ZIndex 1000 when the timeline
                // starts. The second begins once the move's duration has passed and sets
                // destZIndex.
                Int32Animation zIndexAnimation1 = new Int32Animation((int)GetValue(Canvas.ZIndexProperty), 1000, new Duration(TimeSpan.FromMilliseconds(0)), FillBehavior.HoldEnd);
                Storyboard.SetTarget(zIndexAnimation1, this);
                Storyboard.SetTargetProperty(zIndexAnimation1, new PropertyPath(Canvas.ZIndexProperty));
                parallelTimeline.Children.Add(zIndexAnimation1);

                Int32Animation zIndexAnimation2 = new Int32Animation(1000, destZIndex, new Duration(TimeSpan.FromMilliseconds(0)), FillBehavior.HoldEnd);
                zIndexAnimation2.BeginTime = duration.TimeSpan;
                Storyboard.SetTarget(zIndexAnimation2, this);
                Storyboard.SetTargetProperty(zIndexAnimation2, new PropertyPath(Canvas.ZIndexProperty));
                parallelTimeline.Children.Add(zIndexAnimation2);
            }

            // Scale and rotation are animated only when they differ from 1.0 and 0.0, and they
            // start from those values rather than the current transform values.
            if (destScale != 1.0)
            {
                DoubleAnimation scaleXAnimation = new DoubleAnimation(1.0, destScale, duration, FillBehavior.HoldEnd);
                Storyboard.SetTarget(scaleXAnimation, canvasCardRoot);
                // The indexed path walks RenderTransform, then TransformGroup.Children[0], then
                // ScaleX.
                Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath("(0).(1)[0].(2)", new DependencyProperty[] { UIElement.RenderTransformProperty, TransformGroup.ChildrenProperty, ScaleTransform.ScaleXProperty }));
                parallelTimeline.Children.Add(scaleXAnimation);

                DoubleAnimation scaleYAnimation = new DoubleAnimation(1.0, destScale, duration, FillBehavior.HoldEnd);
                Storyboard.SetTarget(scaleYAnimation, canvasCardRoot);
                Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath("(0).(1)[0].(2)", new DependencyProperty[] { UIElement.RenderTransformProperty, TransformGroup.ChildrenProperty, ScaleTransform.ScaleYProperty }));
                parallelTimeline.Children.Add(scaleYAnimation);
            }

            if (destRotate != 0.0)
            {
                DoubleAnimation animation = new DoubleAnimation(0.0, destRotate, duration, FillBehavior.HoldEnd);
                // Makes the turn start slowly and speed up for the whole move.
                animation.AccelerationRatio = 1.0;
                Storyboard.SetTarget(animation, canvasCardRoot);
                Storyboard.SetTargetProperty(animation, new PropertyPath("(0).(1)[1].(2)", new DependencyProperty[] { UIElement.RenderTransformProperty, TransformGroup.ChildrenProperty, RotateTransform.AngleProperty }));
                parallelTimeline.Children.Add(animation);
            }

            // Holds only the move length; it excludes beginTime.
            durationTimeSpan = duration.TimeSpan;
            return parallelTimeline;
        }
    }
}
