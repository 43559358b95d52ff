namespace ralvaTra.Patient.ViewModels.Properties
{
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
  public sealed class Settings : global::System.Configuration.ApplicationSettingsBase
  {
    
    private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
    
    public static Settings Default
    {
      get
      {
        return defaultInstance;
      }
    }
    
    [global::System.Configuration.ApplicationScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("SOFTWARE\\ViasysHealthcare\\Common\\3.1\\UserSettings\\")]
    public string NicOneUserSettingsRegistryKey
    {
      get
      {
        return ((string)(this["NicOneUserSettingsRegistryKey"]));
      }
    }
    
    [global::System.Configuration.ApplicationScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("\\Software\\VB and VBA Program Settings\\Trackit\\Settings")]
    public string TrackitUserSettingsRegistryKey
    {
      get
      {
        return ((string)(this["TrackitUserSettingsRegistryKey"]));
      }
    }
    
    [global::System.Configuration.ApplicationScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("10485760")]
    public int MaxDecompressBufferPoolSize
    {
      get
      {
        return ((int)(this["MaxDecompressBufferPoolSize"]));
      }
    }
    
    [global::System.Configuration.ApplicationScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("1048576")]
    public int MaxDecompressBufferSize
    {
      get
      {
        return ((int)(this["MaxDecompressBufferSize"]));
      }
    }
    
    [global::System.Configuration.ApplicationScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("10")]
    public int DecompressExpansionFactor
    {
      get
      {
        return ((int)(this["DecompressExpansionFactor"]));
      }
    }
  }
}
