/*
 * Defines three popup style values; Warning, being zero, is the default.
 */
namespace K8S.Controls
{
    public enum PopupStyle
    {
        Warning,
        Information,
        Success
    }
}
