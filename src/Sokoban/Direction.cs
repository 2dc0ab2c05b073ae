namespace Sokoban {

    /// <summary>The four ways a step or a push can go on the board.</summary>
    public enum Direction {
        Left,
        Right,
        Up,
        Down
    }
}
