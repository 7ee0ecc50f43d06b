namespace App.Screenshots {
    using System;
    using System.Linq;
    
    
    /// <summary>
    ///     Cache for the floating bubble render.
    /// </summary>
    internal sealed class WindowSnapTracker {
        
        private System.Drawing.Rectangle cachedBounds = global::System.Drawing.Rectangle.Empty;
        
        private System.Drawing.Size cachedBubbleSize = global::System.Drawing.Size.Empty;
        
        private global::Vanara.PInvoke.HWND cachedWindow = global::Vanara.PInvoke.HWND.NULL;
        
        private PlacementResult cachedPlacement = PlacementResult.Hidden;
        
        private bool isValid;
        
        private bool hasRegions;
        
        private global::System.Collections.Generic.IReadOnlyList<SnapOffset> cachedOffsets = System.Array.Empty<SnapOffset>();
        
        public WindowSnapTracker() {
        }
        
        /// <summary>
        ///     Returns the cached placement, shifted along with the window, when the
        ///     window, its size and the bubble size are unchanged. Return true if successfully.
        /// </summary>
        internal bool TryGetPlacement(global::Vanara.PInvoke.HWND windowHandle, System.Drawing.Rectangle bounds, System.Drawing.Size bubbleSize, out PlacementResult placement) {
            placement = PlacementResult.Hidden;
            // The cache is used only when it was filled with region tracking on and for this same
            // window handle.
            if ((this.isValid 
                        && (this.hasRegions 
                        && (this.cachedWindow == windowHandle)))) {
                if ((this.cachedBubbleSize != bubbleSize)) {
                    return false;
                }
                // A resize invalidates the cache, because the placement depends on the window
                // height and on the regions.
                if (((this.cachedBounds.Width != bounds.Width) 
                            || (this.cachedBounds.Height != bounds.Height))) {
                    return false;
                }
                int deltaX = (bounds.Left - this.cachedBounds.Left);
                // The shift is measured from the left and bottom edges, matching the
                // bottom-anchored search and the SnapOffset anchoring.
                int deltaY = (bounds.Bottom - this.cachedBounds.Bottom);
                if (((deltaX == 0) 
                            && (deltaY == 0))) {
                    placement = this.cachedPlacement;
                    return true;
                }
                // A cached Hidden stays hidden. Only a visible location moves with the window.
                if (this.cachedPlacement.ShouldShow) {
                    placement = PlacementResult.Visible((this.cachedPlacement.Location.X + deltaX), (this.cachedPlacement.Location.Y + deltaY));
                }
                else {
                    placement = PlacementResult.Hidden;
                }
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Rebuilds the cached regions at the window's new position, keeping their left and bottom
        /// distances.
        /// </summary>
        internal bool TryGetRectangles(global::Vanara.PInvoke.HWND windowHandle, System.Drawing.Rectangle bounds, out global::System.Collections.Generic.IReadOnlyList<System.Drawing.Rectangle> regions) {
            regions = System.Array.Empty<System.Drawing.Rectangle>();
            if ((this.isValid 
                        && (this.hasRegions 
                        && (this.cachedWindow == windowHandle)))) {
                global::System.Collections.Generic.List<System.Drawing.Rectangle> result = new global::System.Collections.Generic.List<System.Drawing.Rectangle>(this.cachedOffsets.Count);
                foreach (SnapOffset offset in this.cachedOffsets) {
                    result.Add(offset.ToRectangle(bounds));
                }
                regions = result;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Passing trackRegions false leaves isValid set, but both Try methods will miss until the
        /// next Update with tracking on.
        /// </summary>
        internal void Update(global::Vanara.PInvoke.HWND windowHandle, System.Drawing.Rectangle bounds, System.Drawing.Size bubbleSize, PlacementResult placement, global::System.Collections.Generic.IReadOnlyList<System.Drawing.Rectangle> regions, bool trackRegions) {
            this.cachedWindow = windowHandle;
            this.cachedBounds = bounds;
            this.cachedBubbleSize = bubbleSize;
            this.cachedPlacement = placement;
            this.hasRegions = trackRegions;
            this.cachedOffsets = (trackRegions ? BuildOffsets(bounds, regions) : System.Array.Empty<global::App.Screenshots.WindowSnapTracker.SnapOffset>());
            this.isValid = true;
        }
        
        /// <summary>
        /// After Reset, both Try methods return false until Update is called.
        /// </summary>
        internal void Reset() {
            this.cachedWindow = global::Vanara.PInvoke.HWND.NULL;
            this.cachedBounds = global::System.Drawing.Rectangle.Empty;
            this.cachedBubbleSize = global::System.Drawing.Size.Empty;
            this.cachedPlacement = PlacementResult.Hidden;
            this.cachedOffsets = System.Array.Empty<global::App.Screenshots.WindowSnapTracker.SnapOffset>();
            this.hasRegions = false;
            this.isValid = false;
        }
        
        private static global::System.Collections.Generic.IReadOnlyList<SnapOffset> BuildOffsets(System.Drawing.Rectangle bounds, global::System.Collections.Generic.IReadOnlyList<System.Drawing.Rectangle> regions) {
            if (((regions == null) 
                        || (regions.Count == 0))) {
                return System.Array.Empty<global::App.Screenshots.WindowSnapTracker.SnapOffset>();
            }
            global::System.Collections.Generic.List<SnapOffset> offsets = new global::System.Collections.Generic.List<SnapOffset>(regions.Count);
            foreach (System.Drawing.Rectangle region in regions) {
                // Empty regions are skipped here, matching the filter in PlacementResult's search.
                if ((region.Width <= 0)) {
                    continue;
                }
                if ((region.Height <= 0)) {
                    continue;
                }
                offsets.Add(SnapOffset.FromRectangle(bounds, region));
            }
            return offsets;
        }
        
        /// <summary>
        ///     Pair of offset and size relative to the bounding box.
        /// </summary>
        private struct SnapOffset {
            
            private readonly int leftOffset;
            
            private readonly int bottomOffset;
            
            private readonly System.Drawing.Size size;
            
            private SnapOffset(int leftOffset, int bottomOffset, System.Drawing.Size size) {
                this.leftOffset = leftOffset;
                this.bottomOffset = bottomOffset;
                this.size = size;
            }
            
            private int LeftOffset {
                get {
                    return this.leftOffset;
                }
            }
            
            private int BottomOffset {
                get {
                    return this.bottomOffset;
                }
            }
            
            private System.Drawing.Size Size {
                get {
                    return this.size;
                }
            }
            
            internal static SnapOffset FromRectangle(System.Drawing.Rectangle bounds, System.Drawing.Rectangle region) {
                // Example: with bounds Left 100, Bottom 800 and a region at (130, 700, 50×20), the
                // result is leftOffset 30 and bottomOffset 80.
                return new SnapOffset((region.Left - bounds.Left), (bounds.Bottom - region.Bottom), region.Size);
            }
            
            internal System.Drawing.Rectangle ToRectangle(System.Drawing.Rectangle bounds) {
                int left = (bounds.Left + this.LeftOffset);
                int top = ((bounds.Bottom - this.BottomOffset) 
                            - this.Size.Height);
                return new System.Drawing.Rectangle(left, top, this.Size.Width, this.Size.Height);
            }
        }
    }
}
