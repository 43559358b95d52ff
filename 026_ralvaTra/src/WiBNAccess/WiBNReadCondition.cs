/*
 * Conditions a reader can report, covering connection, data flow, low battery, disconnect causes
 * and errors.
 */
namespace WiBNAccess
{
    public enum WiBNReadCondition
    {
        /// <summary>
        /// As the first member, None is the value an unset condition takes.
        /// </summary>
        None,
        Connecting,
        Connected,
        ConnectedDataFlowing,
        ConnectedDataFlowingBatteryLow,
        ConnectionLostAttemptingReconnect,
        DisconnectedByOperator,
        DisconnectedInternalError,
        DisconnectingTimeout,
        ConnectedNoDataFlow,        
        ConnectedBreakInDataFlow,
        ExceptionError,       
        SwitchingToDifferentTM
    }
}
