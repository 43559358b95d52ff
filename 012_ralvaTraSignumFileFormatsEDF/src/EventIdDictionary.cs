using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using log4net;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.FileFormats.EDF
{
    /// <summary>
    /// EDF annotations carry no ids, so the id given to an event is kept in a side file next to
    /// the EDF ("&lt;name&gt;.ids"), one "start ticks|type|text&lt;TAB&gt;id" line per event, and handed
    /// back when the same event is read again. Events with the same start, type and text share
    /// one id.
    /// </summary>
    public class EventIdDictionary
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(EventIdDictionary));
        private readonly string _path;
        private readonly Dictionary<string, Guid> _ids = new Dictionary<string, Guid>();
        private bool _changed;

        public EventIdDictionary(string edfPath)
        {
            _path = GetPath(edfPath);
            if (File.Exists(_path))
            {
                foreach (var line in File.ReadAllLines(_path))
                {
                    var parts = line.Split('\t');
                    if (parts.Length == 2 && Guid.TryParse(parts[1], out var id))
                    {
                        _ids[parts[0]] = id;
                    }
                }
            }
        }

        public static string GetPath(string edfPath)
        {
            return Path.ChangeExtension(edfPath, ".ids");
        }

        /// <summary>
        /// Gives the event its stored id, or stores the id it has.
        /// </summary>
        public void SetEventId(EventMarker evt)
        {
            var key = string.Join("|", evt.StartTime.Ticks.ToString(CultureInfo.InvariantCulture), evt.EventTypeId, evt.Annotation).Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ');
            if (_ids.TryGetValue(key, out var id))
            {
                evt.EventId = id;
            }
            else
            {
                _ids[key] = evt.EventId;
                _changed = true;
            }
        }

        /// <summary>
        /// Writes the ids given out since opening; a folder that can't be written keeps the old
        /// file.
        /// </summary>
        public void Close()
        {
            if (!_changed)
            {
                return;
            }

            try
            {
                File.WriteAllLines(_path, _ids.Select(p => p.Key + "\t" + p.Value));
                _changed = false;
            }
            catch (Exception ex)
            {
                _logger.Warn("Can't write event ids to " + _path, ex);
            }
        }
    }
}
