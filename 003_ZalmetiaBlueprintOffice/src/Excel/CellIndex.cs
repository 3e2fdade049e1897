namespace Zalmetia.Blueprint.Office.Excel {
    /// <summary>
    /// Represents a cell in an Excel worksheet based on its zero based column and row index.
    /// </summary>
    public struct CellIndex {
        
        private int _x;
        private int _y;

        /// <summary>
        /// Initializes a new instance of the CellIndex value type.
        /// </summary>
        /// <param name="x">The x coordinate along the x-axis (starts at 0).</param>
        /// <param name="y">The y coordinate (starts at 0).</param>
        public CellIndex(int x, int y) {
            _x = x;
            _y = y;
        }

        /// <summary>
        /// The x coordinate along the x-axis.
        /// </summary>
        public int X {
            get {
                return _x;
            }
            set {
                _x = value;
            }
        }

        /// <summary>
        /// The Y coordinate along the y-axis.
        /// </summary>
        public int Y {
            get {
                return _y;
            }
            set {
                _y = value;
            }
        }
    }
}
