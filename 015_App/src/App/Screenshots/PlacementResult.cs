namespace App.Screenshots {
    /// <summary>
    ///     Floating bubble display request.
    /// </summary>
    internal struct PlacementResult {
        
        /// <summary>
        /// Hidden uses Point.Empty as its location, so Location is meaningful only when ShouldShow
        /// is true.
        /// </summary>
        public static readonly PlacementResult Hidden = new PlacementResult(false, System.Drawing.Point.Empty);
        
        private readonly bool shouldShow;
        
        private readonly System.Drawing.Point location;
        
        private PlacementResult(bool shouldShow, System.Drawing.Point location) {
            this.shouldShow = shouldShow;
            this.location = location;
        }
        
        public bool ShouldShow {
            get {
                return this.shouldShow;
            }
        }
        
        public System.Drawing.Point Location {
            get {
                return this.location;
            }
        }
        
        /// <summary>
        /// Coordinates are in the same space as the window bounds given to FindPlacement.
        /// </summary>
        public static PlacementResult Visible(int x, int y) {
            return new PlacementResult(true, new System.Drawing.Point(x, y));
        }
    }
}
