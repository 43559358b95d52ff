/*
 * Keeps a byte cache for one connection and one entity as a file in the temp folder, and derives
 * change-detection hashes from it. An instance is built from a connection id and an entity id, and
 * together they name the file that Load, Save and Delete act on. The static GetCachedEntitiesHash
 * overloads load that file, deserialize it into ISyncable items and pass them to GetHash. GetHash
 * folds each item's id and last-update time into one MD5 string. When there is no file, there are
 * no items or anything fails, the hash is built from a new Guid, so it matches no earlier hash.
 */
using Toolbox.Utils;
using System;
using System.Linq;
using ralvaTra.Patient.Extensions;
using System.IO;
using log4net;

namespace ralvaTra.Patient.Data
{
    public class CachedEntityHelper
    {
        private static ILog _logger = LogManager.GetLogger(typeof(CachedEntityHelper));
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

        public CachedEntityHelper(Guid connectionId, Guid entityId)
        {
            _entityId = entityId;
            _connectionId = connectionId;
        }

        /// <summary>
        /// The file name is "&lt;connectionId&gt;_&lt;entityId&gt;.cached" in the user's temp
        /// folder, so each pair of ids owns exactly one file and repeated calls give the same path.
        /// </summary>
        private string _Path { get { return Path.Combine(Path.GetTempPath(), ConnectionId.ToString() + "_" + EntityId.ToString() + ".cached"); } }

        /// <summary>
        /// Returns the whole file content, or null when the file is missing or reading fails;
        /// failures are logged and never thrown to the caller.
        /// </summary>
        public byte[] Load()
        {
            try
            {
                if (!File.Exists(_Path))
                    return null;

                byte[] serialized = null;
                Tools.PerformIOActionWithRetry(
                    () => {
                        // FileShare.Read lets other readers open the file at the same time but
                        // keeps writers out while it is being read.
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
        public static string GetHash(ISyncable[] syncableItems)
        {
            // An empty or null set has nothing to compare, so the hash of a new random Guid is
            // returned, and it differs on every call.
            if (syncableItems == null || syncableItems.Length == 0)
                return Md5Hash.GetMd5Hash(Guid.NewGuid().ToString());
            long key = 0;
            foreach (ISyncable item in syncableItems)
            {
                long itemKey = 0;
                // A single item without LastUpdated makes the whole set unhashable, and the result
                // is the same random hash as for an empty set.
                if (!item.LastUpdated.HasValue)
                    return Md5Hash.GetMd5Hash(Guid.NewGuid().ToString());
                // The int hash code is widened to long before the XOR. XOR makes the result
                // independent of item order. Example: item A with id hash 5 and ticks 12 gives 5 ^
                // 12 = 9, item B with 3 and 6 gives 5, so key = 9 ^ 5 = 12, which is hashed as the
                // string "12". Two identical items cancel each other to 0.
                itemKey ^= item.UniqueId.GetHashCode();
                itemKey ^= item.LastUpdated.Value.Ticks;
                key ^= itemKey;
            }
            return Md5Hash.GetMd5Hash(key.ToString());
        }
        public void Save(byte[] serialized)
        {
            // Without a connection id nothing is written and no file is created.
            if (ConnectionId == Guid.Empty)
                return;

            try
            {
                Tools.PerformIOActionWithRetry(
                    () => {
                        // OpenOrCreate followed by SetLength(0) truncates an existing file, so a
                        // shorter payload leaves no stale bytes at the end. FileShare.None keeps
                        // readers out until the write finishes.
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
        public static string GetCachedEntitiesHash<T>(Guid entityId, Guid connectionId) where T : ISyncable
        {
            CachedEntityHelper cachedHelper = new CachedEntityHelper(connectionId, entityId);
            // Seeds the result with a random hash, which is what the caller gets back when there
            // is no file or when any later step fails.
            string hash = GetHash(null);
            try
            {
                byte[] data = cachedHelper.Load();

                if (data == null)
                    return hash;

                // The bytes are turned into T[] by the To extension and then viewed as ISyncable
                // so they can be hashed.
                hash = GetHash(data.To<T[]>().Cast<ISyncable>().ToArray());
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            return hash;
        }
        public static string GetCachedEntitiesHash(Guid entityId, Guid connectionId, Type entityType)
        {
            CachedEntityHelper cachedHelper = new CachedEntityHelper(connectionId, entityId);
            string hash = GetHash(null);
            try
            {
                byte[] data = cachedHelper.Load();

                if (data == null)
                    return hash;

                // Works like the generic overload, but the element type is given at run time, so
                // the bytes are data-contract deserialized into an array of entityType.
                object[] objects = Tools.DataContractDeserialize(data, entityType.MakeArrayType(), false) as object[];

                if (objects.Length == 0)
                    return hash;

                // Only the first element is checked. A later element that is not ISyncable makes
                // Cast throw; that exception is caught and logged, and the random hash is kept.
                if (!(objects[0] is ISyncable))
                    return hash;


                hash = GetHash(objects.Cast<ISyncable>().ToArray());
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            return hash;
        }
        /// <summary>
        /// A missing file makes this a no-op, and a failed delete is logged, not rethrown.
        /// </summary>
        public void Delete()
        {
            if (!File.Exists(_Path))
                return;
            try
            {
                File.Delete(_Path);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
    }
}
