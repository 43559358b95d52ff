/*
 * Passes one command at a time between a caller and another thread, and waits for the reply.
 * Execute_A_Command stores an A_SDK_Command under a lock and then polls for a response. The other
 * side reads the command with GetCommand and answers with SetResponse, which also clears the
 * command slot. A_SDK_Command carries a type plus whichever single payload its MakeNew overload
 * filled. A_SDK_Response turns its type into an Ack or Nack payload on a StratusPacket.
 */
using log4net;
using SelraLor.Packets;
using System;

namespace SybeTix
{
    /// <summary>
    /// Only the field set by the chosen MakeNew overload is meaningful; the others keep their
    /// default values, so a reader must pick the field to use by CmdType.
    /// </summary>
    public struct A_SDK_Command
    {
        public A_CmdType CmdType;
        public ExamInfo ExamInfo;
        public DateTime DateTime;
        public RecordingCommand RecordingCommand;
        public AmplifierSetup AmplifierSetup;

        public static A_SDK_Command MakeNew(A_CmdType cmd)
        {
            return new A_SDK_Command() { CmdType = cmd };
        }
        public static A_SDK_Command MakeNew(A_CmdType cmd, DateTime dt)
        {
            return new A_SDK_Command() { CmdType = cmd, DateTime = dt };
        }
        public static A_SDK_Command MakeNew(A_CmdType cmd, ExamInfo examInfo)
        {
            return new A_SDK_Command() { CmdType = cmd, ExamInfo = examInfo };
        }

        public static A_SDK_Command MakeNew(A_CmdType cmd, RecordingCommand recCmd)
        {
            return new A_SDK_Command() { CmdType = cmd, RecordingCommand = recCmd };
        }

        public static A_SDK_Command MakeNew(A_CmdType cmd, AmplifierSetup amplifierSetup)
        {
            return new A_SDK_Command() { CmdType = cmd, AmplifierSetup = amplifierSetup };
        }

        public override string ToString()
        {
            return "" + CmdType.ToString();
        }
    }

    public struct A_SDK_Response
    {
        public A_RspType rspType;

        /// <summary>
        /// Relies on the order of A_RspType: every member whose integer value is 5 or more counts
        /// as an error, so adding members before that point changes which types take the Nack path.
        /// </summary>
        public bool IsError { get { return (int)rspType >= 5; } }

        public static A_SDK_Response MakeNew(A_RspType rsp)
        {
            return new A_SDK_Response() { rspType = rsp };
        }

        /// <summary>
        /// Writes either a Nack or an Ack into the given packet, chosen by IsError, so the same
        /// response type always maps to the same payload kind.
        /// </summary>
        public void SetSelraLor_AckNackResponse(StratusPacket response)
        {
            if (IsError)
            {
                NackStatus nackStatus;
                switch (rspType)
                {
                    case A_RspType.Busy:
                        nackStatus = NackStatus.NACK_BUSY;
                        break;
                    case A_RspType.InvalidAmplifierSetup:
                        nackStatus = NackStatus.NACK_BAD_EP_CFG;
                        break;
                    case A_RspType.NoAmplifierSetup:
                        nackStatus = NackStatus.NACK_NO_EP_CFG;
                        break;
                    // Any other error type, with no case of its own, reports a general system
                    // failure.
                    default:
                        nackStatus = NackStatus.NACK_SYS_FAIL;
                        break;
                }

                Nack nack = new()
                {
                    error_code = (byte)nackStatus
                };

                response.SetPayload(nack);
            }
            else
            {
                AckStatus ackStatus;
                switch (rspType)
                {
                    case A_RspType.FENVEZAModeApplied:
                        ackStatus = AckStatus.FENVEZA_MODE;
                        break;
                    case A_RspType.ImpedanceModeApplied:
                        ackStatus = AckStatus.IMPEDANCE_MODE;
                        break;
                    case A_RspType.Stopped:
                        ackStatus = AckStatus.STOPPED;
                        break;
                    // Any other non-error type answers with a plain OK.
                    default:
                        ackStatus = AckStatus.OK;
                        break;
                }

                Ack ack = new()
                {
                    status = (byte)ackStatus
                };

                response.SetPayload(ack);
            }
        }

        public override string ToString()
        {
            return "" + rspType.ToString();
        }
    }

    public class A_SDK_Commands
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(A_SDK_Commands));

        /// <summary>
        /// Guards both _command and _response, which are read and written by the caller of
        /// Execute_A_Command and by the thread calling GetCommand and SetResponse.
        /// </summary>
        protected object _lockCommand = new object();

        /// <summary>
        /// A CmdType of None means the slot is empty; HasCommand and the warning in
        /// Execute_A_Command both test for it.
        /// </summary>
        protected A_SDK_Command _command = A_SDK_Command.MakeNew(A_CmdType.None);
        protected A_SDK_Response _response = A_SDK_Response.MakeNew(A_RspType.None);

        public bool HasCommand { get { return A_CmdType.None != _command.CmdType; } }

        public A_SDK_Command GetCommand()
        {
            lock (_lockCommand)
            {
                return _command;
            }
        }

        /// <summary>
        /// Called by the side that handled the command. The response is published and the command
        /// cleared under one lock, so GetCommand cannot return the handled command once its
        /// response is visible.
        /// </summary>
        public void SetResponse(A_SDK_Response response)
        {
            lock (_lockCommand)
            {
                _response = response;
                _command = A_SDK_Command.MakeNew(A_CmdType.None);
            }
        }

        /// <summary>
        /// Blocks the calling thread until a response arrives or timeout_mS passes, checking every
        /// 5 mS; with the default 600 mS that is about 120 checks. Returns Timeout if nothing came
        /// and Error if an exception was thrown.
        /// </summary>
        public A_SDK_Response Execute_A_Command(A_SDK_Command command, int timeout_mS = 600)
        {
            try
            {
                _logger.Info("Execute_A_Command - " + command.ToString() + ", timeout(mS)=" + timeout_mS);

                lock (_lockCommand)
                {
                    // A command still set here was never answered with SetResponse, as happens
                    // after an earlier timeout, which leaves the command in place; it is
                    // overwritten and only a warning is logged.
                    if (A_CmdType.None != _command.CmdType)
                    {
                        _logger.Warn("Execute_A_Command - previous command not cleared - " + _command.CmdType.ToString());
                    }

                    _command = command;                          // Send to app by driver thread.
                    // A response left over from an earlier command is discarded, so only a
                    // response set after this point ends the wait.
                    _response = A_SDK_Response.MakeNew(A_RspType.None); // Clear out old response if there is one.
                }

                A_SDK_Response ret = A_SDK_Response.MakeNew(A_RspType.Timeout);

                System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();

                while (timer.ElapsedMilliseconds < timeout_mS)
                {
                    lock (_lockCommand)
                    {
                        if (A_RspType.None != _response.rspType)
                        {
                            ret = _response;
                            // Taking the response also resets it to None, so the same response is
                            // never returned twice.
                            _response = A_SDK_Response.MakeNew(A_RspType.None);

                            _logger.Info("Response: " + ret.ToString());
                            break;
                        }
                    }

                    System.Threading.Thread.Sleep(5);
                }

                if (A_RspType.Timeout == ret.rspType)
                {
                    _logger.Error("Execute_A_Command - timeout");
                }
                return ret;
            }
            catch (Exception e)
            {
                _logger.Error("Execute_A_Command failed. Error: ", e);
            }

            return A_SDK_Response.MakeNew(A_RspType.Error);
        }
    }
}
