namespace ZalriTra.Kamui
{
    /// <summary>
    /// The direction in which an activity is analysed and placed. None keeps the activity's own
    /// direction; Both leaves it undetermined.
    /// </summary>
    public enum Direction
    {
        None,
        Forward,
        Backward,
        Both
    }
}
