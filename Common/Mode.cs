/*
 * Three named options whose underlying values are 0, 1 and 2.
 */
namespace Common
{
    public enum Mode
    {
        InnerRadius,
        Chain,
        Pentagram
    }
}
