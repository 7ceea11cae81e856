/*
 * Provides an attached property that links a Telerik trackball's TrackInfoUpdated event to a bound
 * ICommand, passing each event's arguments to that command.
 */
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls.ChartView;

namespace QualeBex
{
    public class ChartUtilities
    {
        public static readonly DependencyProperty TrackInfoUpdatedCommandProperty = DependencyProperty.RegisterAttached("TrackInfoUpdatedCommand", typeof(ICommand), typeof(ChartUtilities), new PropertyMetadata(null, OnTrackInfoUpdatedCommandChanged));

        public static ICommand GetTrackInfoUpdatedCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(TrackInfoUpdatedCommandProperty);
        }

        public static void SetTrackInfoUpdatedCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(TrackInfoUpdatedCommandProperty, value);
        }

        /// <summary>
        /// The property must be set on a ChartTrackBallBehavior, because d is cast to that type.
        /// Unsubscribing for the old value before subscribing for the new one keeps a single
        /// handler when the command is replaced, and setting null detaches it.
        /// </summary>
        private static void OnTrackInfoUpdatedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChartTrackBallBehavior behavior = (ChartTrackBallBehavior)d;

            if (e.OldValue != null)
            {
                behavior.TrackInfoUpdated -= Behavior_TrackInfoUpdated;
            }
            if (e.NewValue != null)
            {
                behavior.TrackInfoUpdated += Behavior_TrackInfoUpdated;
            }
        }

        private static void Behavior_TrackInfoUpdated(object sender, Telerik.Windows.Controls.ChartView.TrackBallInfoEventArgs e)
        {
            // The command is read from the sender when the event fires, so the most recently set
            // command runs and receives the TrackBallInfoEventArgs as its parameter. CanExecute is
            // not checked.
            ChartUtilities.GetTrackInfoUpdatedCommand((ChartTrackBallBehavior)sender).Execute(e);
        }
    }
}
