namespace MimesisMap
{
    /// <summary>How the big-map key works.</summary>
    public enum KeyMode
    {
        /// <summary>
        /// Stored and shown by index; keep values 0-based and in label order.
        /// </summary>
        Hold = 0,
        Toggle = 1,
    }

    /// <summary>Interface language: Auto follows the game.</summary>
    public enum Lang
    {
        Auto = 0,
        Russian = 1,
        English = 2,
    }

    public enum MapStyle
    {
        Plain = 0,
        Graphic = 1,
    }

    /// <summary>Screen corner the minimap is placed in, or a custom offset from the centre.</summary>
    public enum MiniAnchor
    {
        /// <summary>
        /// Custom = 4 puts it on the second row of the three-column grid.
        /// </summary>
        TopLeft = 0,
        TopRight = 1,
        BottomLeft = 2,
        BottomRight = 3,
        Custom = 4,
    }

    public enum MiniShape
    {
        Circle = 0,
        Square = 1,
    }

    /// <summary>Which rooms the map shows: the ones visited, or all of them.</summary>
    public enum RevealMode
    {
        Explored = 0,
        Full = 1,
    }

    /// <summary>FollowView turns the map with your view; NorthUp keeps north at the top.</summary>
    public enum Orientation
    {
        FollowView = 0,
        NorthUp = 1,
    }
}
