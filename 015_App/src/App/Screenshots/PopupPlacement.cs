namespace App.Screenshots {
    using System;
    
    
    /// <summary>
    ///     Computes where the floating bubble is shown inside a window: near the
    ///     bottom left corner, moved upwards to avoid the given occupied regions.
    /// </summary>
    internal static class PopupPlacement {
        
        internal const int LeftPadding = 30;
        
        internal const int BottomPadding = 50;
        
        internal const int TopSearchOffset = 90;
        
        internal const int VerticalGap = 20;
        
        /// <summary>
        ///     Determine where the bubble should be shown. The bubble should be just
        ///     above the window's bottom, but overlap none of the occupied regions.
        /// </summary>
        internal static PlacementResult FindPlacement(System.Drawing.Rectangle windowBounds, System.Drawing.Size bubbleSize, global::System.Collections.Generic.IEnumerable<System.Drawing.Rectangle> occupiedRegions) {
            // Any empty window or bubble yields Hidden, never a position.
            if (((windowBounds.Width <= 0) 
                        || ((windowBounds.Height <= 0) 
                        || ((bubbleSize.Width <= 0) 
                        || (bubbleSize.Height <= 0))))) {
                return PlacementResult.Hidden;
            }
            global::System.Collections.Generic.List<System.Drawing.Rectangle> filtered;
            if ((occupiedRegions == null)) {
                filtered = null;
            }
            else {
                // Zero- or negative-sized regions are dropped because they cannot intersect the
                // bubble.
                filtered = global::System.Linq.Enumerable.ToList(global::System.Linq.Enumerable.Where(occupiedRegions, region => region.Width > 0 && region.Height > 0));
            }
            if ((filtered == null)) {
                filtered = new global::System.Collections.Generic.List<System.Drawing.Rectangle>();
            }
            int left = (windowBounds.Left + LeftPadding);
            // Example: with Bottom 800, a bubble height of 40 and padding of 50, the first
            // candidate top is 710.
            int bottomTop = ((windowBounds.Bottom - bubbleSize.Height) 
                        - BottomPadding);
            int top = bottomTop;
            // Upward search never goes above Top + 90, so the bubble stays clear of the window's
            // top strip.
            int minTop = (windowBounds.Top + TopSearchOffset);
            for (;;) {
                top = System.Math.Max(top, minTop);
                System.Drawing.Rectangle candidate = new System.Drawing.Rectangle(left, top, bubbleSize.Width, bubbleSize.Height);
                global::System.Collections.Generic.List<System.Drawing.Rectangle> hits = global::System.Linq.Enumerable.ToList(global::System.Linq.Enumerable.Where(filtered, candidate.IntersectsWith));
                if ((hits.Count == 0)) {
                    return PlacementResult.Visible(left, top);
                }
                // The clamped top still collides, so the bubble is placed at the default bottom
                // spot even though it overlaps.
                if ((top == minTop)) {
                    // tried everywhere, fallback to bottom pos.
                    return PlacementResult.Visible(left, bottomTop);
                }
                // Jumps to just above the highest hit region, with a gap of 20. Example: hit Top
                // 600, bubble 40 → 540.
                int nextTop = (global::System.Linq.Enumerable.Min(hits, region => region.Top) - bubbleSize.Height) 
                            - VerticalGap;
                nextTop = System.Math.Max(nextTop, minTop);
                // Guards against an endless loop. The top strictly decreases each pass or the
                // search ends.
                if ((nextTop >= top)) {
                    // nothing improving
                    return PlacementResult.Visible(left, bottomTop);
                }
                top = nextTop;
            }
        }
    }
}
