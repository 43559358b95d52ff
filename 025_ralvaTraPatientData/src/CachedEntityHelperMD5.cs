/*
 * Uses the same temp-file cache as CachedEntityHelper, but the change hash is the MD5 of the
 * cached bytes themselves instead of being built from deserialized items. Files end in
 * "_MD5.cached", so for the same ids the two helpers never touch each other's files. The static
 * GetCachedEntitiesHash reads the file through a new helper and hashes it. The instance overload
 * also keeps the bytes and the hash in CachedData and CachedHash.
 */
using Toolbox.Utils;
using System;
using ralvaTra.Patient.Extensions;
using System.IO;
using log4net;

namespace ralvaTra.Patient.Data
{
    public class CachedEntityHelperMD5
    {
        private static ILog _logger = LogManager.GetLogger(typeof(CachedEntityHelperMD5));
        private Guid _entityId;
        private string _cachedHash;
        private Guid _connectionId;
        public Guid ConnectionId
        {
            get { return _connectionId; }
            private set { _connectionId = value; }
        }

        public Guid EntityId
        {
            get { return _entityId; }
            private set { _entityId = value; }
        }
        public string CachedHash
        {
            get { return _cachedHash; }
            private set { _cachedHash = value; }
        }

        public CachedEntityHelperMD5(Guid connectionId, Guid entityId)
        {
            _entityId = entityId;
            _connectionId = connectionId;
        }

        private string _Path { get { return Path.Combine(Path.GetTempPath(), ConnectionId.ToString() + "_" + EntityId.ToString() + "_MD5.cached"); } }
        /// <summary>
        /// Set only by the instance GetCachedEntitiesHash; it stays null until that method has run.
        /// </summary>
        public byte[] CachedData { get; private set; }
        public byte[] Load()
        {
            try
            {
                if (!File.Exists(_Path))
                    return null;

                byte[] serialized = null;
                Tools.PerformIOActionWithRetry(
                    () => {
                        using (FileStream fileStream = new FileStream(_Path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                        {
                            serialized = new byte[fileStream.Length];
                            fileStream.Read(serialized, 0, serialized.Length);
                        }
                    },
                    TimeSpan.FromSeconds(1), null, null, TimeSpan.FromMilliseconds(50));
                return serialized;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            return null;
        }
        public static string GetMD5Hash(byte[] data)
        {
            // Null or empty data gives the hash of a new Guid, so an absent or empty cache never
            // equals a stored hash.
            if (data == null || data.Length == 0)
                return Md5Hash.GetMd5Hash(Guid.NewGuid().ToString());

            return Md5Hash.GetMd5Hash(data);
        }

        public void Save(byte[] serialized)
        {
            // Null payloads and a missing connection id are ignored, and any existing file is left
            // as it is.
            if (serialized == null)
                return;

            if (ConnectionId == Guid.Empty)
                return;

            try
            {
                Tools.PerformIOActionWithRetry(
                    () => {
                        // OpenOrCreate plus SetLength(0) replaces the old content completely, and
                        // FileShare.None blocks readers during the write.
                        using (FileStream fileStream = new FileStream(_Path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write, System.IO.FileShare.None))
                        {
                            fileStream.SetLength(0);
                            fileStream.Position = 0;
                            fileStream.Write(serialized, 0, serialized.Length);
                        }
                    },
                    TimeSpan.FromSeconds(1), null, null, TimeSpan.FromMilliseconds(50));
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
      
        public static string GetCachedEntitiesHash(Guid entityId, Guid connectionId)
        {
            try
            {
                CachedEntityHelperMD5 cachedHelper = new CachedEntityHelperMD5(connectionId, entityId);
                // Load already logs read errors and returns null, so such errors lead to a random
                // hash here; "" comes back only if something else in this block throws.
                return GetMD5Hash(cachedHelper.Load());
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return "";
            }
        }
        /// <summary>
        /// Reads through a new helper built from the parameters, not from this instance's own ids,
        /// then stores the loaded bytes and their hash on this instance.
        /// </summary>
        public string GetCachedEntitiesHash(Guid entityId, Guid connectionId, out byte[]  data)
        {
            try
            {
                CachedEntityHelperMD5 cachedHelper = new CachedEntityHelperMD5(connectionId, entityId);
                data = cachedHelper.Load();
                CachedData = data;
                CachedHash = GetMD5Hash(data);
                return CachedHash;
            }
            catch (Exception ex)
            {
                // The out parameter must be assigned on every path, so the failure path sets it to
                // null and returns "".
                data =null;
                _logger.Error(ex);
                return "";
            }
        }  
    }
}
