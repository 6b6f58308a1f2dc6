namespace Common
{
    /// <summary>
    /// Star drawing modes; their values follow declaration order, starting at zero.
    /// </summary>
    public enum Mode
    {
        InnerRadius,
        Star = InnerRadius,
        Chain,
        Pentagram
    }
}
