/*
 * Holds mouse capture on a control and its subtree until the user clicks outside the control's
 * bounds or Exit is called. Enter hooks LostMouseCapture on the control's direct logical children
 * so capture can be taken back when a child loses it. It also adds a preview mouse-down handler
 * that watches for outside clicks. Both exit paths clear the needs-capture flag, release capture,
 * remove the handler, raise Exited and unhook the children.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace GardeRel
{
    class MouseCaptureManager
    {
        #region Attributes

        FrameworkElement _control;
        List<UIElement> _connectedChildren = new List<UIElement>();
        /// <summary>
        /// True between Enter and exit; the recapture paths check it so capture is taken back only
        /// while the manager is active.
        /// </summary>
        bool _controlNeedsMouseCapture;

        #endregion

        #region Event

        public event EventHandler Exited;

        #endregion

        #region Constructor

        public MouseCaptureManager(FrameworkElement control)
        {
            _control = control;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Call this to start capturing the mouse. An exception is thrown if the manager has already been entered.
        /// </summary>
        public void Enter()
        {
            if (_controlNeedsMouseCapture)
                throw new InvalidOperationException("The manager has already been entered");
            ConnectChildrenEvents();
            _controlNeedsMouseCapture = true;
            Mouse.Capture(_control, CaptureMode.SubTree);
            // Registered with handledEventsToo set to true so the outside-click check still runs
            // when another element has already handled the press.
            _control.AddHandler(Mouse.PreviewMouseDownEvent, new MouseButtonEventHandler(HandleClick), true);
        }

        /// <summary>
        /// Call this to exit mouse capture
        /// </summary>
        public void Exit()
        {
            // Cleared before the release so the LostMouseCapture handler, which checks this flag,
            // does not take capture back during exit.
            _controlNeedsMouseCapture = false;
            _control.ReleaseMouseCapture();
            _control.RemoveHandler(Mouse.PreviewMouseDownEvent, new MouseButtonEventHandler(HandleClick));
            if (Exited != null)
                Exited(_control, new EventArgs());
            DisconnectChildrenEvents();
        }

        /// <summary>
        /// Call this to capture the mouse back if this manager still needs it
        /// </summary>
        public void Recapture()
        {
            // Takes capture only when no element holds it, so it never takes capture from another
            // element.
            if (_controlNeedsMouseCapture && Mouse.Captured == null)
                Mouse.Capture(_control, CaptureMode.SubTree);
        }

        #endregion

        #region Private methods

        private void ConnectChildrenEvents()
        {
            foreach (object child in LogicalTreeHelper.GetChildren(_control))
            {
                if (child is UIElement)
                {
                    UIElement visual = (UIElement)child;
                    visual.LostMouseCapture += this.ChildElement_LostMouseCapture;
                    _connectedChildren.Add(visual);
                }
            }
        }

        private void DisconnectChildrenEvents()
        {
            foreach (UIElement visual in _connectedChildren)
                visual.LostMouseCapture -= this.ChildElement_LostMouseCapture;
            _connectedChildren.Clear();
        }

        private void ChildElement_LostMouseCapture(object sender, RoutedEventArgs e)
        {
            // If a child lost its mouse capture, make sure we recapture the mouse when possible
            if (_controlNeedsMouseCapture && Mouse.Captured == null)
                Mouse.Capture(_control, CaptureMode.SubTree);
        }

        private void HandleClick(object sender, MouseButtonEventArgs e)
        {
            // Check for out-of-bounds click
            Point clickPoint = e.GetPosition(_control);
            // The position is relative to the control and compared with its Width and Height; if
            // either is unset (NaN), the comparisons on that axis are false and clicks there never
            // count as outside.
            if (clickPoint.X < 0 || clickPoint.X > _control.Width ||
                clickPoint.Y < 0 || clickPoint.Y > _control.Height)
            {
                _controlNeedsMouseCapture = false;
                _control.ReleaseMouseCapture();
                _control.RemoveHandler(Mouse.PreviewMouseDownEvent, new MouseButtonEventHandler(HandleClick));
                if (Exited != null)
                    Exited(_control, new EventArgs());
                DisconnectChildrenEvents();
                // Marks the press that ended capture as handled so the routed event does not act
                // on other elements.
                e.Handled = true;
            }
        }

        #endregion
    }
}
