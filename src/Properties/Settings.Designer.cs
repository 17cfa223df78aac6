namespace MGOPN.Properties
{
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
  {
    private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

    public static Settings Default
    {
      get
      {
        return defaultInstance;
      }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("")]
    public string DefaultDiskImage
    {
      get
      {
        return ((string)(this["DefaultDiskImage"]));
      }
      set
      {
        this["DefaultDiskImage"] = value;
      }
    }
  }
}
