/*
 * Declares packet enums for extra data kinds, update kinds and issue statuses, and an interface
 * that exposes two timestamps.
 */
using System;

namespace ralvaTra.Signum.Data.Packets
{
	// --------------<Enums>--------------

	public enum AdditionalDataTypes
	{
        DisplayProcessorData = 1,
        RawData = 2,
	}

	public enum InfoUpdateType
	{
		  Add = 0,
		  Update = 1 ,
		  NotUsed=2,

		  Delete= 3,
		  /// <summary>
		  /// Initial and DeleteAdd get the values 4 and 5, counting on from Delete = 3.
		  /// </summary>
		  Initial, DeleteAdd
	 }

	public enum IssueStatus
	{
		  Error = 0,
		  Warning =1 ,
		  Ok, NotSpecified, CommunicationError, Alert, Active
	}

	// --------------</Enums>--------------

	public interface IEEGAndPCTime
	{
		DateTime FENVEZATime { get; }
		DateTime PCTime { get; }
	}
}
