/*
 * Turns info objects into data-contract bytes and back, with an optional path through an
 * encrypting helper, and reads such objects from a stream. GetInfo chooses between reading the
 * whole stream from position 0 (_GetInfo) and asking a PartStream to reread its content
 * (_RefreshInfo). If the plain read throws, it falls back to the refresh path. Both paths return
 * null for an empty stream. Failures are logged before they fall back or are rethrown.
 */
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using log4net;
using System;
using System.IO;
using System.Linq;
using Toolbox.Utils;
using Toolbox.StructuredFile;
using IOFile = System.IO.File;
using System.Runtime.Serialization;
using System.Text;

namespace ralvaTra.Signum.FileFormats.Signum
{
	#region InfoExtensions

	static class InfoExtensions
	{
		#region Members
		readonly static ILog _logger = LogManager.GetLogger(typeof(InfoExtensions));
    /// <summary>
    /// The four arrays are joined in this order into a 32-byte key for the helper. Encrypt and
    /// decrypt build the key the same way, so the order must match in both.
    /// </summary>
    readonly static byte[] _fleh = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; // key placeholder
    readonly static byte[] _bleh = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; // key placeholder
    readonly static byte[] _kleh = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; // key placeholder
    readonly static byte[] _meh = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; // key placeholder
    #endregion

    #region DataContractSerializeEncrypt

    public static byte[] DataContractSerializeEncrypt<T>(this T info) where T:class
		{
			return new ralvaTra.Signum.LittleHelper.Serialization.SerializeEncryptHelper(_fleh
        .Concat(_bleh).Concat(_kleh).Concat(_meh).ToArray()).DataContractSerializeEncrypt(info);
		}
		#endregion

		#region DataContractDeserializeDecrypt

		public static T DataContractDeserializeDecrypt<T>(this byte[] buffer) where T : class
		{
			return new ralvaTra.Signum.LittleHelper.Serialization.SerializeEncryptHelper(_fleh
        .Concat(_bleh).Concat(_kleh).Concat(_meh).ToArray()).DataContractDeserializeDecrypt<T>(buffer);
    }
		#endregion

		#region DataContractSerialize

		/// <summary>
		/// The runtime InfoType picks the contract type only when T is exactly IInfoBase at the
		/// call site. Label info then goes through LabelCollection. For any other T, T itself is
		/// the contract type.
		/// </summary>
		public static byte[] DataContractSerialize<T>(this T info) where T:class
		{
			if (typeof(T) == typeof(IInfoBase))
			{
        if ((info as IInfoBase).InfoType == InfoTypes.LabelInfo)
        {
          return Toolbox.Utils.Tools.DataContractSerialize<LabelCollection>(info as LabelCollection);
        }
        else
        {
          return Toolbox.Utils.Tools.DataContractSerialize(info, InfoTypes.GetCacheTypeFromInfoType((info as IInfoBase).InfoType), false);
        }
			}
			else
      {
        return Toolbox.Utils.Tools.DataContractSerialize(info, typeof(T), false);
			}
		}
		#endregion

		#region DataContractDeserialize

		public static T DataContractDeserialize<T>(this byte[] buffer) where T : class
		{
			return Toolbox.Utils.Tools.DataContractDeserialize<T>(buffer);
		}
		#endregion

		#region _RefreshInfo

		/// <summary>
		/// The buffer comes from PartStream.RefreshRead. The method returns null when the stream
		/// length is zero and otherwise deserializes the buffer, with decryption when encrypted is
		/// true.
		/// </summary>
		private static T _RefreshInfo<T>(Stream stream, bool encrypted = false) where T : class
		{
			try
			{
				var buffer = (stream as PartStream).RefreshRead();
				if (stream.Length == 0)
					return null;

				T t = null;
				try
				{
					if (encrypted)
					{
						t = InfoExtensions.DataContractDeserializeDecrypt<T>(buffer);
					}
					else
					{
						t= Toolbox.Utils.Tools.DataContractDeserialize(buffer, typeof(T), false) as T;
					}
				}
				catch
				{
					// The raw buffer is logged as UTF-8 text at debug level. The rethrown
					// exception then reaches the outer catch, which logs it again at error level
					// and rethrows it to the caller.
					_logger.Debug("Failed to deserialize buffer:\n" + System.Text.Encoding.UTF8.GetString(buffer));
					throw;
				}

        return t;
			}
			catch (Exception exc)
			{
				_logger.Error("_RefreshInfo: ", exc);
				throw;
			}
		}
		#endregion

		#region GetInfo

		public static T GetInfo<T>(this Stream stream, bool refresh = false, bool encrypted = false) where T : class
		{
			// refresh = true skips the plain read and goes straight to the reread path.
			if (refresh) return _RefreshInfo<T>(stream, encrypted);
      return _GetInfo<T>(stream, encrypted);
		}
		#endregion

		#region _GetInfo

		private static T _GetInfo<T>(Stream stream, bool encrypted = false) where T : class
		{
			if (stream.Length == 0)
				return null;

			T t = null;
			// The buffer holds the whole stream, and the read always starts at position 0,
			// whatever the position was before.
			var buffer = new byte[stream.Length];
			try
			{
				stream.Position = 0;
				stream.Read(buffer, 0, (int)stream.Length);
        if (encrypted)
        {
          t = InfoExtensions.DataContractDeserializeDecrypt<T>(buffer);
        }
        else
        {
          t = Toolbox.Utils.Tools.DataContractDeserialize(buffer, typeof(T), false) as T;
        }
			}
      catch(System.Xml.XmlException exc)
      {
        // XML and serialization errors fall back to the reread. If the reread also fails, its
        // exception goes to the caller.
        _logger.Error("Failed to deserialize. Trying _RefreshInfo...", exc);
        return _RefreshInfo<T>(stream, encrypted);
      }
			catch (System.Runtime.Serialization.SerializationException exc)
			{
				_logger.Error("Failed to deserialize. Trying _RefreshInfo...", exc);
				return _RefreshInfo<T>(stream, encrypted);
			}
			catch (Exception exc)
			{
				// Any other exception also falls back to the reread, but first the buffer is
				// logged as UTF-8 at info level.
				_logger.Error("Failed to deserialize... Unexpected Error... ", exc);
				_logger.Info(System.Text.Encoding.UTF8.GetString(buffer));
				return _RefreshInfo<T>(stream, encrypted);
			}

			return t;
		}
		#endregion
	} // InfoExtensions
	#endregion
}
