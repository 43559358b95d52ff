namespace TelviTra
{
    /// <summary>
    /// One-byte fatal error code reported by the amplifier. Zero means no error.
    /// </summary>
    public enum TELLERA_StatusError : byte
    {
		FATAL_ERROR_NONE = 0,                      // no error
		FATAL_ERROR_SD_NOT_INSERTED = 1,           // SD card not inserted
		FATAL_ERROR_SD_INIT = 2,                   // SD card initialize error
		FATAL_ERROR_SD_CORRUPTED = 3,              // SD card corrupted
		FATAL_ERROR_CFG_CORRUPTED = 4,             // configuration not valid
		FATAL_ERROR_POWER_DOWN = 5,                // Powerswitch to OFF (not possible), Shut Down caused by WD, or because
												 // no chance to recover the Rec State (SD-card error)
		FATAL_ERROR_BATTERY_EMPTY = 6,             // Rec aborted because of Battery empty
		FATAL_ERROR_BUFFER_OVERFLOW = 7,           // buffer full, data lost error occurred
		/// <summary>
		/// The recording stops when the maximum store time of 16 hours is reached.
		/// </summary>
		FATAL_ERROR_MAX_STORETIME = 8,             // max. store time (16 hours) reached
		FATAL_ERROR_SD_READ = 9,                   // SD card read error            
		FATAL_ERROR_SD_WRITE = 10,                 // SD card write error
		FATAL_ERROR_MOUNT_FS = 11,                 // Mount file system error
		FATAL_ERROR_UNKNOWN = 12,                  // unknown error
		/// <summary>
		/// Raised when the amplifier cannot be found, the IP address is wrong, or the HTTP server
		/// cannot start. Only one access point can be used in the WLAN.
		/// </summary>
		FATAL_ERROR_AP_NOT_FOUND = 13,             // Either the Ampli cannot be detected or the IP-adress is wrong or the HTTP-server 
												 // could not be started (more than 2 AP in WLAN, here we can use only one).
		FATAL_ERROR_RESTART_DATA_TRANSFERE = 14,   // Restart data transfer error, for external use; i.e. the rest of data on SD-card maybe too big.
												 // after this error no more data recordings may exist on the SD-card and have to get erased.
		FATAL_ERROR_TEL_CONTINUE_SAMPLING_NOT_STARTED = 15 // when Streaming or Data transfer during Rec was not started in CONT_PENDING_FROM_STREAMING
													   // or CONT_PENDING_FROM_TRANSFER time state, data flow will never start
    }
}
