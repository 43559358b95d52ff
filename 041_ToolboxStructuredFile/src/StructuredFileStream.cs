using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Toolbox.StructuredFile
{
    /// <summary>
    /// Wraps a FileAccessor and keeps one PartStream per named stream; New or Open must be called
    /// before any other member except HasStream and Close.
    /// </summary>
    public class StructuredFileStream
    {
        private Guid _fileTypeGuid;

        private FileAccessor _accessor;
        private Dictionary<string, PartStream> _streams;
        private FileOptions _fileOptions;

        /// <summary>
        /// Create new structured file with the corresponding guid and sequential scan options
        /// </summary>
        public StructuredFileStream(Guid fileTypeGuid) : this(fileTypeGuid, FileOptions.SequentialScan)
        {
        }


        /// <summary>
        /// Create new structured file with the corresponding guid and options
        /// </summary>
        public StructuredFileStream(Guid fileTypeGuid, FileOptions options)
        {
            _fileTypeGuid = fileTypeGuid;
            _fileOptions = options;
        }


        /// <summary>
        /// Create new file, override existing
        /// </summary>
        public void New(string filename)
        {
            _accessor = new FileAccessor(_fileTypeGuid, _fileOptions);
            _accessor.New(filename, true);
            _streams = new Dictionary<string, PartStream>();
        }


        /// <summary>
        /// Open existing structured file
        /// </summary>
        public void Open(string filename, bool readOnly, bool allowOthersToWrite = true)
        {
            // Each Open replaces the accessor and the stream table; the earlier accessor is not
            // closed here.
            _accessor = new FileAccessor(_fileTypeGuid, _fileOptions);
            _accessor.Open(filename, readOnly, allowOthersToWrite);

            _streams = new Dictionary<string, PartStream>();

            //load streams
            foreach (var streamParams in _accessor.Streams)
            {
                PartStream s = new PartStream(_accessor, streamParams.Name,
                    streamParams.StreamID,
                    streamParams.DefaultPartitionSize);

                // Names must be unique; a duplicate name in the file makes Dictionary.Add throw
                // and leaves the table partly loaded.
                _streams.Add(s.Name, s);
            }
        }


        /// <summary>
        /// Flush data
        /// </summary>
        public void Flush(bool toDisk = false)
        {
            _accessor.Flush(toDisk);
        }


        /// <summary>
        /// Close current file and all the associated resources
        /// </summary>
        public void Close()
        {
            if (_accessor == null)
                return;

            // The accessor is closed before its streams, and _accessor is left set, so a second
            // Close calls _accessor.Close again and then fails on the null stream table.
            _accessor.Close();
            foreach (var s in _streams.Values)
            {
                s.Close();
            }

            _streams = null;
        }




        /// <summary>
        /// Add new stream (and partition stream)
        /// </summary>
        public Stream AddStream(string name, long defaultPartitionSize)
        {
            // The name is registered in the file before the local table is checked, so a duplicate
            // name is registered and then rejected by Dictionary.Add.
            int id = _accessor.RegisterStream(name, defaultPartitionSize);

            PartStream s = new PartStream(_accessor, name, id, defaultPartitionSize);
            _streams.Add(name, s);

            return s;
        }



        /// <summary>
        /// Get stream, if it is not exsist throw exception
        /// </summary>
        public Stream GetStream(string name)
        {
            // Throws KeyNotFoundException for an unknown name.
            return _streams[name];
        }


        /// <summary>
        /// Return true if the stream exists
        /// </summary>
        public bool HasStream(string name)
        {
            // Guards the state before New or Open and after Close.
            if (_streams == null)
                return false;

            return _streams.ContainsKey(name);
        }




        /// <summary>
        /// Get stream, create if not exists (uses the given partition size)
        /// </summary>
        public Stream GetStream(string name, bool create, long defaultPartitionSize)
        {
            if (_streams.ContainsKey(name))
                return GetStream(name);

            if (create)
            {
                AddStream(name, defaultPartitionSize);
                return GetStream(name);
            }

            // An unknown name without create throws IndexOutOfRangeException, not the
            // KeyNotFoundException of GetStream(name).
            throw new System.IndexOutOfRangeException("Stream " + name + " does not exist");
        }


        /// <summary>
        /// Return the collection of streams
        /// </summary>
        public Stream[] GetStreams()
        {
            // Returns a snapshot; streams added later are not in the array.
            return _streams.Values.ToArray();
        }



        /// <summary>
        /// Returns true if the structured file has been opened as readonly
        /// </summary>
        public bool IsReadOnly => _accessor.ReadOnly;
    }
}
