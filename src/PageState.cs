/*
 * Defines three page states; None is the enum's default value.
 */
namespace ReincarnationDisplay
{
    internal enum PageState { None, Usable, Disabled }
}
