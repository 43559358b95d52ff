/*
 * Connects the packet handlers of ConnectionBase to one ISimpleAmplifier object, which the
 * constructor builds from four values: an amplifier count, a first data port, a headbox count and
 * a first headbox type. The small subclasses at the top only choose those four values. Each
 * handler either reads state from the amplifier or casts the incoming payload and sends it as an
 * A_SDK_Command through Execute_A_Command, each with its own timeout. It then writes the outcome
 * into the response packet as a payload or an ack/nack. The base class's _responseQueue is passed
 * to the amplifier at construction, and each handler catches and logs its own exceptions.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using SelraLor.Packets;
using SelraLor.Utils;


namespace SybeTix
{
	/// <summary>
	/// One amplifier, first data port 4000, one headbox of type Numerical.
	/// </summary>
	public class TELLERA_32 : TELLERA_Amplifiers
	{
		private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(TELLERA_32));

		public TELLERA_32() : base(1, 4000, 1, TelviTra.HeadBoxType.Numerical)
		{
			_logger.Debug("ctor");
		}
	}

	/// <summary>
	/// One amplifier, first data port 4000, two headboxes, the first of type Numerical.
	/// </summary>
	public class TELLERA_64 : TELLERA_Amplifiers
	{
		private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(TELLERA_64));

		public TELLERA_64() : base(1, 4000, 2, TelviTra.HeadBoxType.Numerical)
		{
			_logger.Debug("ctor");
		}
	}

	/// <summary>
	/// Two amplifiers, first data port 4000, four headboxes, the first of type Numerical.
	/// </summary>
	public class TELLERA_128 : TELLERA_Amplifiers
	{
		private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(TELLERA_128));

		public TELLERA_128() : base(2, 4000, 4, TelviTra.HeadBoxType.Numerical)
		{
			_logger.Debug("ctor");
		}
	}

	/// <summary>
	/// One amplifier and one headbox, as in TELLERA_32, but the headbox type is Sleep.
	/// </summary>
	public class TELLERA_Sleep : TELLERA_Amplifiers
	{
		private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(TELLERA_Sleep));

		public TELLERA_Sleep() : base(1, 4000, 1, TelviTra.HeadBoxType.Sleep)
		{
			_logger.Debug("ctor");
		}
	}

	/// <summary>
	/// One amplifier and two headboxes, the first of type Sleep.
	/// </summary>
	public class TELLERA_Sleep_32 : TELLERA_Amplifiers
	{
		private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(TELLERA_Sleep_32));
		public TELLERA_Sleep_32() : base(1, 4000, 2, TelviTra.HeadBoxType.Sleep)
		{
			_logger.Debug("ctor");
		}
	}


	public class TELLERA_Amplifiers : ConnectionBase
	{
		private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(TELLERA_Amplifiers));

		/// <summary>
		/// Set once in the constructor and never replaced; every handler below reaches the hardware
		/// only through this object.
		/// </summary>
		protected ISimpleAmplifier _amplifier;

		public TELLERA_Amplifiers(uint number_of_amplifiers, uint data_port_of_first_amplifier, uint number_of_headboxes, TelviTra.HeadBoxType first_headbox_type)
		{
			// The base class's _responseQueue goes into the amplifier here, so this must run after
			// the base constructor has set that field.
			_amplifier = new TelviTra.TELLERA_Amplifiers_main(number_of_amplifiers, data_port_of_first_amplifier, number_of_headboxes, first_headbox_type, _responseQueue);
		}

		protected override bool _Connect()
		{
			// Waits up to 30000 ms and returns the amplifier's own result, so false means the
			// amplifier did not connect within that time.
			return _amplifier.Connect(30000);
		}

		protected override void _Dispose()
		{
			_amplifier.Disposing();
		}

		// Handle specific (per amplifier support) settings
		protected override void _ProcessAmplifierSpecialSettings(StratusPacket packet, StratusPacket response)
		{
			// The base call must run first, so the loop reads _amplifierSpecialSettings after the
			// base handler has processed this packet; every entry in the dictionary is then
			// forwarded, one call per key.
			base._ProcessAmplifierSpecialSettings(packet, response);

			// Pass settings to the amplifier
			foreach (var kvp in _amplifierSpecialSettings)
			{
				_amplifier.SetAmplifierSpecialSetting(kvp.Key, kvp.Value);
			}
		}


		protected override void _ProcessAmplifierSetup(StratusPacket packet, StratusPacket response)
		{
			try
			{
				_logger.Debug("_ProcessAmplifierSetup");
				AmplifierSetup amp_setup = (AmplifierSetup)packet.GetPayload();
				// On success the reply carries the amplifier's whole current setup rather than a
				// plain ack; any other rspType is turned into an ack/nack by the A-response
				// itself.
				var a_rsp = _amplifier.Execute_A_Command(A_SDK_Command.MakeNew(A_CmdType.AmplifierSetup, amp_setup), 400);
				if (a_rsp.rspType == A_RspType.Success)
				{
					response.SetPayload(_amplifier.GetAmplifierSetupResponse());
				}
				else
				{
					a_rsp.SetSelraLor_AckNackResponse(response);
				}
			}
			catch (Exception ex)
			{
				// A failed payload cast or amplifier call is only logged, so this method leaves
				// the response unset.
				_logger.Error("_ProcessAmplifierSetup failed. Error: ", ex);
			}
		}

		protected override void _ProcessAmplifierSetupRequest(StratusPacket packet, StratusPacket response)
		{
			try
			{
				response.SetPayload(_amplifier.GetAmplifierSetupResponse());
			}
			catch (Exception ex)
			{
				_logger.Error("_ProcessAmplifierSetupRequest failed. Error: ", ex);
			}
		}

		protected override void _ProcessAmplifierStatusRequest(StratusPacket packet, StratusPacket response)
		{
			try
			{
				response.SetPayload(_amplifier.GetAmplifierStatus());
			}
			catch (Exception ex)
			{
				_logger.Error("_ProcessAmplifierStatusRequest failed. Error: ", ex);
			}
		}

		protected override void _ProcessAmplifierVersionInfoRequest(StratusPacket packet, StratusPacket response)
		{
			try
			{
				_logger.Debug("_ProcessAmplifierVersionInfoRequest");
				response.SetPayload(_amplifier.GetAmplifierVersionInfo());
			}
			catch (Exception ex)
			{
				_logger.Error("_ProcessAmplifierVersionInfoRequest failed. Error: ", ex);
			}
		}

		protected override void _ProcessExamInfo(StratusPacket packet, StratusPacket response)
		{
			try
			{
				var info_cmd = (ExamInfo)packet.GetPayload();
				_logger.Debug($"Exam info command: {info_cmd}");
				// Uses the same 400 ms limit as the setup command, and the A-response alone
				// decides ack or nack.
				var a_rsp = _amplifier.Execute_A_Command(A_SDK_Command.MakeNew(A_CmdType.ExamInfo, info_cmd), 400);
				a_rsp.SetSelraLor_AckNackResponse(response);
			}
			catch (Exception ex)
			{
				_logger.Error(" _ProcessExamInfofailed. Error: ", ex);
			}
		}

		protected override void _ProcessExamInfoRequest(StratusPacket packet, StratusPacket response)
		{
			try
			{
				var exam_info = _amplifier.GetExamInfo();
				// An exam ID of Guid.Empty is read as no exam info stored yet, and is answered
				// with a CommandError nack instead of an empty payload.
				if (exam_info.GetExamID() == Guid.Empty)
				{
					_logger.Debug("Exam info does not exist in State class.");
					_RespondNack(response, NackStatus.CommandError);
				}
				else
				{
					response.SetPayload(exam_info);
				}
			}
			catch (Exception ex)
			{
				_logger.Error("_ProcessExamInfoRequest failed. Error: ", ex);
			}
		}

		protected override void _ProcessRecordingCommand(StratusPacket packet, StratusPacket response)
		{
			try
			{
				var info_cmd = (RecordingCommand)packet.GetPayload();
				_logger.Debug($"Recording command: {info_cmd}");
				// Recording gets a 10000 ms limit. Unlike most handlers here, an exception also
				// sends a DiskError nack, so the host always gets an answer.
				var a_rsp = _amplifier.Execute_A_Command(A_SDK_Command.MakeNew(A_CmdType.RecordingCommand, info_cmd), 10000);
				a_rsp.SetSelraLor_AckNackResponse(response);
			}
			catch (Exception ex)
			{
				_logger.Error("_ProcessRecordingCommand failed. Error: ", ex);
				_RespondNack(response, NackStatus.DiskError);
			}
		}

		protected override void _ProcessEndOfRecording(StratusPacket packet, StratusPacket response)
		{
			try
			{
				_logger.Info("End of recording.");
				// StopAll has the longest limit in this class, 15000 ms; its A-response is turned
				// straight into the ack/nack.
				_amplifier.Execute_A_Command(A_SDK_Command.MakeNew(A_CmdType.StopAll), 15000).SetSelraLor_AckNackResponse(response);
			}
			catch (Exception ex)
			{
				_logger.Error("_ProcessEndOfRecording failed. Error: ", ex);
			}
		}

		protected override void _ProcessParameterInfoRequest(StratusPacket packet, StratusPacket response)
		{
			try
			{
				var pir = (ParameterInfoRequest)packet.GetPayload();
				var paramType = pir.GetParameterType();
				_logger.Info($"Parameter info request: {paramType}.");
				// Whatever parameter type is asked for, the handler issues AbortCatchup. On
				// success it echoes the requested type with the string "OK"; an error result or an
				// exception gives a DiskError nack.
				if (_amplifier.Execute_A_Command(A_SDK_Command.MakeNew(A_CmdType.AbortCatchup), 10000).IsError)
				{
					_RespondNack(response, NackStatus.DiskError);
				}
				else
				{
					var pi = new ParameterInfo();
					pi.SetParameterType(paramType);
					pi.SetStringValue("OK");
					response.SetPayload(pi);
				}
			}
			catch (Exception ex)
			{
				_logger.Error("_ProcessParameterInfoRequest failed. Error: ", ex);
				_RespondNack(response, NackStatus.DiskError);
			}
		}

		protected override void _ProcessOSTime(StratusPacket packet, StratusPacket response)
		{
			try
			{
				// The payload's Unix timestamp is converted with FromUnixTimeSafe before
				// SetDateTime is sent with a 3000 ms limit.
				var os_time = SelraLor.Tools.Time.FromUnixTimeSafe(((OSTime)packet.GetPayload()).timestamp);
				_logger.Debug("_ProcessOSTime - " + os_time.ToString("yyyy-MM-dd HH:mm:ss"));
				_amplifier.Execute_A_Command(A_SDK_Command.MakeNew(A_CmdType.SetDateTime, os_time), 3000).SetSelraLor_AckNackResponse(response);
			}
			catch (Exception ex)
			{
				_logger.Error("_ProcessOSTime failed. Error:", ex);
			}
		}

		// The amplifiers connect in on their own ports, so the host address is not used.
		protected override void _ProcessSetIPaddressForConnection(StratusPacket packet, StratusPacket response)
		{
			_RespondAck(response);
		}

		// The bridge runs in-process; once Connect has succeeded the host side is connected.
		protected override void _ProcessGetConnectionTcpStatus(StratusPacket packet, StratusPacket response)
		{
			response.SetPayload(new ConnectionTcpStatus() { client_connected = 1 });
		}

		protected override void _ProcessPing(StratusPacket packet, StratusPacket response)
		{
			try
			{
				// sample_counter comes from a fresh status read on each ping.
				response.SetPayload(new Pong()
				{
					sample_counter = _amplifier.GetAmplifierStatus().sample_counter,
					timestamp = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / 10000000
				});
			}
			catch (Exception ex)
			{
				_logger.Error("_ProcessPing failed. Error: ", ex);
			}
		}

		// A single TELLERA amplifier set: no daisy chain, no configuration beyond the setup.
		protected override void _ProcessDaisyChainRequest(StratusPacket packet, StratusPacket response)
		{
			// An empty DaisyChain object is returned, with no fields set here.
			response.SetPayload(new DaisyChain());
		}

		protected override void _ProcessAmplifierConfigurationRequest(StratusPacket packet, StratusPacket response)
		{
			// As with the daisy chain, a default AmplifierConfiguration is returned and the
			// amplifier is not asked.
			response.SetPayload(new AmplifierConfiguration());
		}

		protected override void _ProcessAmplifierConfiguration(StratusPacket packet, StratusPacket response)
		{
			// The configuration payload is not read; the host only gets an ack.
			_RespondAck(response);
		}

		// TELLERA has no authentication telegram; the serial numbers are checked on connect.
		protected override void _ProcessAuthenticationKey(StratusPacket packet, StratusPacket response)
		{
			_RespondAck(response);
		}

		// Impedance is run through the recording command; these settings have no TELLERA telegram.
		protected override void _ProcessImpedanceConfiguration(StratusPacket packet, StratusPacket response)
		{
			_RespondAck(response);
		}

		protected override void _ProcessImpedanceThreshold(StratusPacket packet, StratusPacket response)
		{
			_RespondAck(response);
		}

		// No TELLERA telegram serves the requests below.
		protected void _RespondNotSupported(StratusPacket packet, StratusPacket response)
		{
			// The packet type is logged as four hex digits, so type 26 is shown as 0x001A.
			_logger.Debug($"Packet type 0x{packet.GetPacketType():X4} not supported by TELLERA.");
			_RespondNack(response, NackStatus.subcommand_not_supported);
		}

		/// <summary>
		/// Every override from here down sends the same subcommand_not_supported nack through the
		/// helper above, including packets of unknown type.
		/// </summary>
		protected override void _ProcessUnknownPacket(StratusPacket packet, StratusPacket response) { _RespondNotSupported(packet, response); }
		protected override void _ProcessOSTimeRequest(StratusPacket packet, StratusPacket response) { _RespondNotSupported(packet, response); }
		protected override void _ProcessHostInfoRequest(StratusPacket packet, StratusPacket response) { _RespondNotSupported(packet, response); }
		protected override void _ProcessNetworkStatusRequest(StratusPacket packet, StratusPacket response) { _RespondNotSupported(packet, response); }
		protected override void _ProcessAvailableWifiNetworksRequest(StratusPacket packet, StratusPacket response) { _RespondNotSupported(packet, response); }
		protected override void _ProcessUpdateFirmware(StratusPacket packet, StratusPacket response) { _RespondNotSupported(packet, response); }
		protected override void _ProcessWifiForget(StratusPacket packet, StratusPacket response) { _RespondNotSupported(packet, response); }
		protected override void _ProcessWifiConnect(StratusPacket packet, StratusPacket response) { _RespondNotSupported(packet, response); }
		protected override void _ProcessSendSerialData(StratusPacket packet, StratusPacket response) { _RespondNotSupported(packet, response); }
		protected override void _ProcessInterfaceSetupRequest(StratusPacket packet, StratusPacket response) { _RespondNotSupported(packet, response); }
		protected override void _ProcessInterfaceSetup(StratusPacket packet, StratusPacket response) { _RespondNotSupported(packet, response); }
		protected override void _ProcessTriggerOutputConfiguration(StratusPacket packet, StratusPacket response) { _RespondNotSupported(packet, response); }
		protected override void _ProcessSerialInterfaceConfiguration(StratusPacket packet, StratusPacket response) { _RespondNotSupported(packet, response); }
		protected override void _ProcessRemoveData(StratusPacket packet, StratusPacket response) { _RespondNotSupported(packet, response); }
		protected override void _ProcessCalibration(StratusPacket packet, StratusPacket response) { _RespondNotSupported(packet, response); }
		protected override void _ProcessDeblock(StratusPacket packet, StratusPacket response) { _RespondNotSupported(packet, response); }
		protected override void _ProcessDataSegmentRequest(StratusPacket packet, StratusPacket response) { _RespondNotSupported(packet, response); }
	}
}
