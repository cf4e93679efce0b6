using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Nokia.CALTATO {

    /// <summary>
    /// The class contains the logic for handling multitouch objects. It is responsible for making the differenciation between 
    /// single and multi touch input.
    /// </summary>

    public class RawTouchListener : IDisposable {

        private bool isDisposed;
        private bool isGestureRunning;
        private Gesture gesture;
        private bool isUsingEnhancedGestures;
        private MapExtensionWithGestures mapExtensionWithGestures;
        private WeakReference wrMapControl;
        public RawTouchListener(Control mapControl, IMapExtension mapExtension,MapExtensionWithGestures mapExtensionWithGestures) {
            // A weak reference lets the listener avoid keeping the map control alive.
            this.wrMapControl = new WeakReference(mapControl);
            this.mapExtensionWithGestures = mapExtensionWithGestures;
            this.gesture = new Gesture(mapExtension);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this application is using enhanced gestures.
        /// </summary>
        /// <value>
        /// <c>true</c> if this application is using enhanced gestures; otherwise, <c>false</c>.
        /// </value>
        public bool UsingEnhancedGestures {
            get { return this.isUsingEnhancedGestures; }
            set {
                if (this.isUsingEnhancedGestures != value) {
                    // If the map control has been collected, nothing changes and the flag keeps
                    // its old value, so a later assignment tries again.
                    if(this.wrMapControl.IsAlive) {
                        Control mapControl = (Control)this.wrMapControl.Target;
                        if(value) {
                            // Disabling the control stops its own touch handling, so only this
                            // listener acts on the input.
                            mapControl.IsEnabled = false;
                            Touch.FrameReported += Touch_FrameReported;
                        }
                        else {
                            mapControl.IsEnabled = true;
                            Touch.FrameReported -= Touch_FrameReported;
                        }
                        this.isUsingEnhancedGestures = value;
                    }
                }
            }
        }

        public Gesture Gesture {
            get { return this.gesture; }
        }

        /// <summary>
        /// Checks if first element is in front of second element by navigating up the visual tree from both elements.
        /// </summary>
        bool isFirstElementInFrontOfSecondElement(UIElement firstElement, UIElement secondElement) {
            bool isFirstElementInFront = false;
            UIElement currentParent = null;
            if (firstElement != null && secondElement != null) {
                // *** First check all the parent elements of the first Element  
                // *** and store them in a stack so we can look at them backwards.  
                Stack<UIElement> parentsTopElement = new Stack<UIElement>();
                // Each stack is pushed from the element up to the root. Popping therefore walks
                // down from the root, and both chains are compared at the same depth.
                while (firstElement != null) {
                    parentsTopElement.Push(firstElement);
                    firstElement = VisualTreeHelper.GetParent(firstElement) as UIElement;
                }
                // *** Now traverse the second Element tree going backwards until we start to find differences.  
                Stack<UIElement> parentsBottomElement = new Stack<UIElement>();
                while (secondElement != null) {
                    parentsBottomElement.Push(secondElement);
                    secondElement = VisualTreeHelper.GetParent(secondElement) as UIElement;
                }
                while (parentsTopElement.Count > 0 && parentsBottomElement.Count > 0) {
                    firstElement = parentsTopElement.Pop();
                    secondElement = parentsBottomElement.Pop();
                    if (firstElement.Equals(secondElement)) {
                        currentParent = firstElement;  // Last match  
                        // One chain has matched as a whole, so one element is the other itself or
                        // one of its ancestors (the second element lies inside the first one, or
                        // the first inside the second). This counts as in front.
                        if (parentsTopElement.Count == 0 || parentsBottomElement.Count == 0) {
                            // Absolute Top element is a Match! we possibly found a child element
                            isFirstElementInFront = true;
                        }
                    }
                    else {
                        // ** we found a mismatch at the child level.  
                        // ** So get the child indexes and compare to see which one is on top.  
                        int firstElementIndex = -1;
                        int secondElementIndex = -1;
                        if (currentParent != null) {
                            // The loop stops early once both indexes have been found.
                            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(currentParent) && (firstElementIndex == -1 || secondElementIndex == -1); i++) {
                                UIElement child = VisualTreeHelper.GetChild(currentParent, i) as UIElement;
                                if (child != null) {
                                    if (firstElement.Equals(child)) {
                                        firstElementIndex = i;
                                    }
                                    if (secondElement.Equals(child)) {
                                        secondElementIndex = i;
                                    }
                                }
                            }
                            
                            // A child with a higher index is drawn later, so it sits in front. If
                            // an element is not found among the children, its index stays at -1
                            // and it counts as behind.
                            isFirstElementInFront = firstElementIndex > secondElementIndex;
                        }
                        break;
                    }
                }
            }
            return isFirstElementInFront;
        }

        /// <summary>
        /// The event handler contains the logic of handling single and multi touch input.
        /// </summary>
        void Touch_FrameReported(object sender, TouchFrameEventArgs e) {
            if (this.wrMapControl.IsAlive) {
                Control mapControl = (Control)this.wrMapControl.Target;
                //If we are already handeling a gesture we just forward all touch points untill the gesture is completed
                if (this.isGestureRunning) {
                    // A control with zero width or height is skipped, and its frames are not
                    // forwarded. In that case the gesture stays running until a frame arrives once
                    // the control has a size.
                    if (mapControl.RenderSize.Width != 0 && mapControl.RenderSize.Height != 0) {
                        TouchPointCollection points = e.GetTouchPoints(mapControl);
                        this.mapExtensionWithGestures.onTouchFrameOnMapReported(e.Timestamp,points);
                        this.sendTouchPoints(points);
                        // The gesture ends only on a frame that holds exactly one point and that
                        // point is Up. If one finger lifts while another stays down, forwarding
                        // continues.
                        if (points.Count == 1 && points[0].Action == TouchAction.Up) {
                            this.isGestureRunning = false;
                        }
                    }
                }
                //we check if we first have to start a new gesture
                else {
                    if (mapControl.RenderSize.Width != 0 && mapControl.RenderSize.Height != 0) {
                        TouchPoint point = e.GetPrimaryTouchPoint(mapControl);
                        if (point != null && point.Action == TouchAction.Down) {
                            // Positions are relative to the map's top-left corner, and the right
                            // and bottom edges are excluded. With a width of 480, X must be from 0
                            // up to just under 480.
                            if (point.Position.X >= 0 && point.Position.X < mapControl.RenderSize.Width && point.Position.Y >= 0 && point.Position.Y < mapControl.RenderSize.Height) {
                                //we detect if the origin for the gesture is on top of the map so we can use the gestures
                                FrameworkElement directlyOver = point.TouchDevice.DirectlyOver as FrameworkElement;
                                // A gesture starts only when the map counts as in front of the
                                // element under the finger. When DirectlyOver is not a
                                // FrameworkElement, the touch is treated as being on the map.
                                if (directlyOver != null ? this.isFirstElementInFrontOfSecondElement(mapControl, directlyOver) : true) {
                                    this.isGestureRunning = true;
                                    TouchPointCollection touchPoints = e.GetTouchPoints(mapControl);
                                    // The frame that starts the gesture is forwarded as well, so
                                    // the recogniser sees the Down action.
                                    this.mapExtensionWithGestures.onTouchFrameOnMapReported(e.Timestamp, touchPoints);
                                    this.sendTouchPoints(touchPoints);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void sendTouchPoints(TouchPointCollection touchPoints) {
            Touch_Point[] nativeTouchPoints = new Touch_Point[touchPoints.Count];

            int i = 0;
            foreach (TouchPoint touchPoint in touchPoints) {
                nativeTouchPoints[i].id = touchPoint.TouchDevice.Id;
                nativeTouchPoints[i].action = touchPoint.Action;
                // These casts truncate toward zero, so a position of 12.9 becomes 12.
                nativeTouchPoints[i].posX = (int) touchPoint.Position.X;
                nativeTouchPoints[i].posY = (int) touchPoint.Position.Y;
                nativeTouchPoints[i].touchRectWidth = (int) touchPoint.Size.Width;
                nativeTouchPoints[i].touchRectHeight = (int) touchPoint.Size.Height;
                i++;
            }

            this.gesture.SetTouchPoints(nativeTouchPoints);
        }

        public void Dispose() {
            // The isDisposed flag makes repeated calls to Dispose have no further effect.
            if(!this.isDisposed) {
                Touch.FrameReported -= Touch_FrameReported;
                this.isDisposed = true;
            }
        }
    }
}
