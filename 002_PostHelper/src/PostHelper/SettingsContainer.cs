namespace PostHelper
{
    /// <summary>
    /// Holds the program's settings; MainFrame keeps one.
    /// </summary>
    public class SettingsContainer
    {
    }
}
