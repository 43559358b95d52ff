/*
 * Matches replies to requests by a one-byte sequence ID. A request is registered with
 * AddPendingPacket, the receive path passes a reply to StorePendingPacketResponse, and the waiting
 * side polls TryGetPacketResponse. TryGetPacketResponse removes the entry once a reply is present.
 * All three share one dictionary under one lock. Entries never collected are purged during a later
 * AddPendingPacket once their timeout plus a fixed 2000 ms has passed.
 */
using log4net;
using SelraLor.Packets;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace SelraLor
{
    /// <summary>
    /// A data store for packets waiting to be acted upon (response packet received)
    /// </summary>
    public class PendingPacket
    {
        public DateTime timestamp;
        public int sendTimeout_mS;
        public StratusPacket packet;

        public override string ToString()
        {
            return "Send time: " + timestamp.ToString("yyyy-MM-dd HH:mm:ss,fff") + 
                " timeout (ms): " + sendTimeout_mS.ToString() +   
                ", packet is " + (packet != null ? ((StratusPacketTypes)packet.GetPacketType()).ToString() : "null");
        }
    }


    public class PendingPackets
    {
        /// <summary>
        /// Keyed by byte, so at most 256 requests can be pending. A reused ID is accepted only
        /// after its earlier entry has been collected or purged.
        /// </summary>
        private Dictionary<byte, PendingPacket> _pendingPackets = new Dictionary<byte, PendingPacket>();
        private object _lock = new object();
        private const int _time_to_expire_mS = 2000;
        private static ILog _logger = LogManager.GetLogger(typeof(PendingPackets));

        public void AddPendingPacket(byte sequenceID, int timeout_mS)
        {
            lock (_lock)
            {
                try
                {
                    // Purging first frees the IDs of expired requests, so a wrapped-around
                    // sequence number can be registered again.
                    int removedCount = _CleanPendingPacketsDictonary(); //remove expired messages.
                    // The timestamp is UTC, matching the DateTime.UtcNow used by the expiry check.
                    // ToString prints it in UTC without a zone marker.
                    PendingPacket pkt = new PendingPacket() { timestamp = DateTime.UtcNow, sendTimeout_mS = timeout_mS, packet = null };
                    // Add throws for an ID that is still pending. The exception is logged and the
                    // older entry stays in place.
                    _pendingPackets.Add(sequenceID, pkt);
                }
                catch (Exception ex)
                {
                    _logger.Error("AddPendingPacket - sequenceID: " + sequenceID.ToString() + " failed. _pendingPackets.Count = " + _pendingPackets.Count.ToString() + ", Error: ", ex);
                }
            }
        }

        public bool StorePendingPacketResponse(StratusPacket packet, byte sequenceID)
        {
            try
            {
                lock (_lock)
                {
                    if (_pendingPackets.ContainsKey(sequenceID))
                    {
                        PendingPacket store = _pendingPackets[sequenceID];
                        // A second reply for the same ID replaces the first, after being logged.
                        if (store.packet != null) //a packet has already been stored - log it
                        {
                            string debugstr = "packet with sequence id (" + sequenceID.ToString() + ") already received. ";
                            _logger.Debug("_pendingPackets - " + debugstr + store.ToString());
                        }
                        store.packet = packet;
                        return true;
                    }

                    // Replies for unknown IDs, such as ones already collected or purged, are
                    // logged and dropped with a false result.
                    _logger.Debug($"RX packet (type: {(StratusPacketTypes)packet.GetPacketType()})" +
                    				$" with sequenceId ({sequenceID}) but not found in _pendingPackets");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("StorePendingPacketResponse failed. Error: ", ex);
            }
            return false;
        }

        public bool TryGetPacketResponse(byte sequenceID, out StratusPacket response)
        {
            lock (_lock)
            {
                if (!_pendingPackets.ContainsKey(sequenceID))
                {
                    // An ID that was never added, or was already collected or purged, makes this
                    // method throw rather than return false.
                    throw new InvalidDataException("No packet with this SequenceID in pending queue: " + sequenceID.ToString());
                }

                PendingPacket store = _pendingPackets[sequenceID];
                if (store.packet != null)
                {
                    response = store.packet;
                    // Removing the entry on success frees the ID for reuse.
                    _pendingPackets.Remove(sequenceID);
                    return true;
                }
            }
            response = null;
            return false;
        }

        /// <summary>
        /// Remove the expired packets from the pending packets dictonary.
        /// A packet to expire is determined by how long ago it was added 
        /// and the time to expire configured
        /// </summary>
        internal int _CleanPendingPacketsDictonary()
        {            
            // This method does not take _lock itself. It runs inside AddPendingPacket's lock and
            // must only be called with that lock held.
            int removedCount = 0;
            try
            {
                StringWriter sw = null;
                DateTime now = DateTime.UtcNow;
                List<byte> toBeRemovedKeys = new List<byte>();
                foreach (var pkt in _pendingPackets)
                {
                    PendingPacket cmd = pkt.Value;
                    double msSinceAdded = (now - cmd.timestamp).TotalMilliseconds;
                    // Example: an entry with a 500 ms timeout is purged by the first cleanup more
                    // than 2500 ms after it was added, whether or not a reply was stored.
                    if (msSinceAdded > (cmd.sendTimeout_mS + _time_to_expire_mS))
                    {
                        if (sw == null)
                        {
                            sw = new StringWriter();
                            sw.WriteLine("Expired packet(s):");
                        }
                        sw.WriteLine(cmd.ToString());
                        
                        toBeRemovedKeys.Add(pkt.Key); //can't remove item in a for loop
                        removedCount++;
                    }
                }
                foreach (var key in toBeRemovedKeys)
                {
                    _pendingPackets.Remove(key);
                }
                if (removedCount > 0)
                {
                    string msg = sw != null ? sw.ToString() : "StringWriter sw is null!";
                    _logger.Debug(msg);            
                }

                
            }
            catch (Exception ex)
            {
                _logger.Error("_CleanPendingPacketsDictonary failed. Error: ", ex);
            }
            return removedCount;
        }
    }
}
