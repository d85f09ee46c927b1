namespace Aldator.Connect.Common
{
    /// <summary>
    /// Alert codes of the settings (7070 to 7075).
    /// </summary>
    public enum ESetupErrors
    {
        SettingsLoadFromDataBase = 7070,
        SettingsNotExists = 7071,
        SettingsName = 7072,
        SettingsRegistry = 7073,
        SettingsUserSettings = 7074,
        SettingsMasterSettings = 7075
    }
}
