namespace Fenmetor.BribeTec.Common.Theme
{
    /// <summary>
    /// The app's brand themes; the name of a theme is also its product name in requests.
    /// </summary>
    public enum AppTheme
    {
        TeamHub
    }
}
