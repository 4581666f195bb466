namespace Assets.Puzzle.Scripts.Utility.Types
{
    /// <summary>
    /// Extensions of float values.
    /// </summary>
    public static class FloatExtensions
    {
        /// <summary>
        /// Maps the value from the range [from1, to1] onto the range [from2, to2].
        /// </summary>
        public static float Remap(this float value, float from1, float to1, float from2, float to2)
        {
            // Example: 5 in [0, 10] gives 150 in [100, 200]; values outside the range extrapolate,
            // and from1 == to1 gives Infinity or NaN.
            return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }
    }
}
