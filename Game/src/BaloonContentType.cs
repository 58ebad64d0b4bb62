/// <summary>
/// What a balloon holds: text, or an icon (emoji or move status).
/// </summary>
public enum BaloonContentType
{
    Text,
    Icon
}
