/*
 * Reads and writes camera settings in the configuration database, opening a new ConfigEntities
 * context for each public call.
 */
using System;
using System.Data;
using System.Linq;
using ralvaTra.Signum.Config.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Server.Data;
using Toolbox.Utils;
// ReSharper disable PossibleMultipleEnumeration

namespace ralvaTra.Signum.Server
{
  public class SettingsManager
  {
    public SettingsManager()
    {
    }

    public static CameraSetting[] GetCameraSettings()
    {
      using (var configEntities = new ConfigEntities(ConnectionStringHelper.ConfigConnectionString))
      {
        // ToArray loads the rows first, so the conversion runs in memory rather than inside the
        // database query.
        return configEntities.CfgCameraSettings.ToArray().Select(c => c.ConvertToCameraSetting()).ToArray();
      }
    }

    public static void WriteCameraSettings(CameraSetting[] settingsToWrite)
    {
      using (var configEntities = new ConfigEntities(ConnectionStringHelper.ConfigConnectionString))
      {
        foreach (var item in settingsToWrite)
        {
          _AddOrUpdateCameraSetting(configEntities, item);
        }
      }

    }

    /// <summary>
    /// An existing row is matched by comparing its CameraGuid string with UniqueId. No match adds a
    /// new row, a match is updated in place, and changes are saved per item. More than one match
    /// makes SingleOrDefault throw.
    /// </summary>
    static void _AddOrUpdateCameraSetting(ConfigEntities configEntities, CameraSetting item)
    {
      var table = configEntities.CfgCameraSettings;
      var dbItem = table.ToList().SingleOrDefault(s => s.CameraGuid.ToString() == (item.UniqueId));
      if (dbItem == null)
      {
        configEntities.CfgCameraSettings.AddObject(new CfgCameraSetting(item));
      }
      else
      {
        dbItem.Apply(item);
      }
      configEntities.SaveChanges();
    }

    /// <summary>
    /// Only the camera setting info id is supported: it reports the entity type found by the set's
    /// property name and returns the set as ICfgBase.
    /// </summary>
    IQueryable<ICfgBase> _LookupSettingTable(Guid settingID, ConfigEntities configEntities, out Type entityType)
    {
      if (settingID == InfoTypes.CameraSettingInfo)
      {
        var typeName1 = GetPropertyName(() => configEntities.CfgCameraSettings);
        entityType = AssemblyLoader.GetTypeByAssemblyAndName("ralvaTra.Signum.Config.Data", typeName1);
        return configEntities.CfgCameraSettings.Cast<ICfgBase>();
      }

      throw new NotSupportedException();
    }

    /// <summary>
    /// Returns the member name from a property lambda, so () =&gt; configEntities.CfgCameraSettings
    /// gives "CfgCameraSettings".
    /// </summary>
    public static string GetPropertyName<T>(System.Linq.Expressions.Expression<Func<T>> propertyExpression)
    {
      return (propertyExpression.Body as System.Linq.Expressions.MemberExpression).Member.Name;
    }
  }
}
