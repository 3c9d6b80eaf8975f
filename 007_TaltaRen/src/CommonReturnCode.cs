/*
 * Defines the shared result codes that AlphaCounter returns and CommonException carries. Each code
 * is tagged with a StringValue text, which CommonException.Message and CommonReturnCodeUtils print
 * after the code's eight-digit hex value.
 */
using System;

namespace TaltaRen
{
    /// <summary>
    /// Only SUCCESS has an explicit value, and every later member takes the previous value plus
    /// one, so the numbers depend on position. Inserting, removing or reordering a member renumbers
    /// every member after it. That changes the hex codes that CommonException and
    /// CommonReturnCodeUtils print, and it changes any numeric code that is stored or exchanged.
    /// </summary>
    public enum CommonReturnCode
    {
        /// <summary>
        /// SUCCESS is 0. GetAlphaCounterString and IncrementCounter return it when they caught no
        /// exception.
        /// </summary>
        [StringValue("Success, as expected")]
        SUCCESS = 0,
        [StringValue("Failure")]
        FAILURE,
        [StringValue("Function call failed")]
        FUNCTION_FAILED,
        [StringValue("Usage error")]
        USAGE,
        /// <summary>
        /// INVALID_FORMAT (4) is the code GetAlphaCounterString returns when the counter's letters
        /// contain one of its restricted byte sequences.
        /// </summary>
        [StringValue("Invalid format")]
        INVALID_FORMAT,
        /// <summary>
        /// EXCEPTION (5) is what GetAlphaCounterString and IncrementCounter return when they catch
        /// an exception that is not exactly a CommonException.
        /// </summary>
        [StringValue("A un-named exception occurred")]
        EXCEPTION,
        [StringValue("A invalid argument exception occurred")]
        INVALID_ARG_EXCEPTION,
        [StringValue("A null reference exception occurred")]
        NULL_REF_EXCEPTION,
        [StringValue("A out of range exception occurred")]
        OUT_OF_RANGE_EXCEPTION,
        [StringValue("A array element index out of range exception occurred")]
        ARGUMENT_OUT_OF_RANGE_EXCEPTION,
        [StringValue("A invalid operation exception occurred")]
        INVALID_OP_EXCEPTION,
        [StringValue("A invalid typecast exception occurred")]
        INVALID_TYPECAST_EXCEPTION,
        [StringValue("A general format exception occurred")]
        FORMAT_EXCEPTION,
        [StringValue("A format exception occurred")]
        INVALID_FORMAT_EXCEPTION,
        /// <summary>
        /// INDEX_OUT_OF_RANGE is 14 and prints as (0x0000000E). AlphaCounter raises it for a letter
        /// outside 'A'..'Z', for a value beyond 0x5A5A5A5A and for a counter that cannot advance
        /// past ZZZZ.
        /// </summary>
        [StringValue("A index intentionally set at/beyond out of range boundary")]
        INDEX_OUT_OF_RANGE,
        [StringValue("A index intentionally set at/beyond out of range boundary")]
        INVALID_ACCESS,
        [StringValue("Unsupported architecture")]
        UNSUPPORTED_ARCH,
        [StringValue("Processor architecture not found")]
        PROC_ARCH_NOT_FOUND,
        [StringValue("Unsupported windows operating system")]
        UNSUPPORTED_SYSTEM,
        [StringValue("Unsupported linux distribution")]
        UNSUPPORTED_DISTRO,
        [StringValue("Unsupported calling thread")]
        UNSUPPORTED_THREAD,
        [StringValue("Unsupported calling framework")]
        UNSUPPORTED_ENV_FRAMEWORK,
        [StringValue("Unsupported OSX Darwin operating system")]
        UNSUPPORTED_DARWIN_OS,
        [StringValue("Environment error")]
        ENV_ERROR,
        [StringValue("Buffer too small")]
        BUFFER_TOO_SMALL,
        [StringValue("Buffer empty")]
        BUFFER_EMPTY,
        [StringValue("Read error")]
        READ_ERROR,
        [StringValue("Write error")]
        WRITE_ERROR,
        [StringValue("Type cast error")]
        TYPE_CAST_ERROR,
        [StringValue("Power state cast error")]
        POWER_STATE_CAST_ERROR,
        /// <summary>
        /// INVALID_ARG is 30, printed as (0x0000001E). The AlphaCounter constructor raises it for a
        /// null restriction table. initializeCounter(string) raises it for a blank or badly
        /// formatted string, but logs it rather than returning it.
        /// </summary>
        [StringValue("Invalid argument")]
        INVALID_ARG,
        [StringValue("Invalid timeout")]
        INVALID_TIMEOUT,
        [StringValue("Invalid path")]
        INVALID_PATH,
        [StringValue("File not found")]
        FILE_NOT_FOUND,
        [StringValue("Directory not found")]
        DIR_NOT_FOUND,
        [StringValue("Result undecipherable")]
        UNDECIPHERABLE,
        [StringValue("Invalid context pointer Submitter")]
        INVALID_CONTEXT_PTR_SUBMITTER,
        [StringValue("Invalid context pointer Completer")]
        INVALID_CONTEXT_PTR_COMPLETER,
        [StringValue("Invalid context pointer Requester")]
        INVALID_CONTEXT_PTR_REQUESTER,
        [StringValue("Context pointer remains unallocated")]
        UNALLOCATED_CONTEXT_PTR,
        [StringValue("Client command buffer module is inactive")]
        CLIENT_CMD_BUFFER_INACTIVE,
        [StringValue("Client command buffer module is corrupted")]
        CLIENT_CMD_BUFFER_CORRUPTED,
        [StringValue("Failed observer notify")]
        FAILED_OBSERVER_NOTIFY,
        [StringValue("Permission denied")]
        PERM_DENIED,
        [StringValue("Mutex/Semaphore object locked")]
        OBJ_LOCKED,
        [StringValue("Mutex/Semaphore object unlocked")]
        OBJ_UNLOCKED,
        [StringValue("Does not exist")]
        DOES_NOT_EXIST,
        [StringValue("Already exists")]
        ALREADY_EXISTS,
        [StringValue("Already registered")]
        ALREADY_REGISTERED,
        [StringValue("Not implemented")]
        NOT_IMPLEMENTED,
        [StringValue("Invalid parameter")]
        INVALID_PARAM,
        [StringValue("Read only")]
        READ_ONLY,
        [StringValue("Not ready")]
        NOT_READY,
        [StringValue("Critical / unrecoverable section entered")]
        CRITICAL,
        /// <summary>
        /// UNSUPPORTED (54) also serves as fallback text: CommonException.Message prints this
        /// member's text, next to the unknown number itself, for any value not defined in this
        /// enum.
        /// </summary>
        [StringValue("Unsupported operation")]
        UNSUPPORTED,
        [StringValue("Out of memory")]
        NO_MEMORY,
        [StringValue("No such device")]
        NO_DEVICE,
        [StringValue("I/O error")]
        IO_ERROR,
        [StringValue("Busy/Retry")]
        BUSY_OR_RETRY,
        [StringValue("Null/invalid pointer")]
        NULL_PTR,
        [StringValue("Timeout")]
        TIMEOUT,
        [StringValue("Not found")]
        NOT_FOUND,
        [StringValue("CRC error")]
        CRC_ERROR,
        [StringValue("Transfer error")]
        TRNSFR_ERR,
        [StringValue("File Transfer error")]
        FILE_TRNSFR_ERR,
        [StringValue("File Read error")]
        FILE_READ_ERR,
        [StringValue("File Write error")]
        FILE_WRITE_ERR,
        [StringValue("File Magic Number error")]
        FILE_MAGIC_NUM_ERR,
        [StringValue("File compare error")]
        FILE_COMPARE_ERR,
        [StringValue("Execute error")]
        EXEC_ERR,
        [StringValue("Reset error")]
        RESET_ERR,
        [StringValue("Standbyfail error")]
        STBY_ERR,
        [StringValue("Keep out of standby error")]
        KEEP_STBY_ERR,
        [StringValue("DIAG boot error")]
        DIAG_BOOT_ERR,
        [StringValue("Flash error")]
        FLASH_ERR,
        [StringValue("MMAP Failed")]
        MMAP_FAILED,
        [StringValue("IGD Update error")]
        IGD_UPDATE_ERR,
        [StringValue("Signal request error")]
        SIGNAL_REQ_ERR,
        [StringValue("Empty data")]
        EMPTY_DATA,
        /// <summary>
        /// The channel-selection members from here on have texts that describe which channel was
        /// chosen, so not every nonzero member in this enum reads as an error.
        /// </summary>
        [StringValue("Local active (default) channel selected.")]
        LOCAL_AC_CH_SELECTED,
        [StringValue("Local fail over 1st channel selected.")]
        LOCAL_FO_1_CH_SELECTED,
        [StringValue("Local fail over 2nd channel selected.")]
        LOCAL_FO_2_CH_SELECTED,
        [StringValue("Current channel is not local master (unauthorized access)")]
        LOCAL_CH_NOT_MASTER,
        [StringValue("Master in-standby. Fail over in progress.")]
        MASTER_IN_STBY_FAIL_OVER_IN_PROC,
        [StringValue("Master in standby. Action locked.")]
        MASTER_IN_STBY_LOCKED,
        [StringValue("Master active unkeyed (for example, DTMF04 PIN mismatch)")]
        MASTER_AC_UNKEYED,
        [StringValue("Master active zeroized (for example, DTMF05 mismatch)")]
        MASTER_AC_ZEROIZED,
        [StringValue("Master active ID sleep")]
        MASTER_AC_ID_SLEEP,
        [StringValue("Master active fail silent mode")]
        MASTER_AC_FAIL_SILENT,
        [StringValue("Neither master is active. Action not performed.")]
        MASTER_NEITHER_ACTIVE,
        [StringValue("Could not connect to master radio(s). Action could not be performed.")]
        MASTER_CONNECT_ERROR,
        [StringValue("Invalid PIN")]
        INVALID_PIN,
        [StringValue("Try again later")]
        TRY_AGAIN_LATER,
        [StringValue("Return code retrieval failed")]
        RET_CODE_RETRIEVAL_FAILED,
        /// <summary>
        /// RETURN_CODE_NOT_SET (94) is assigned by CommonException's message-only constructor, so
        /// an exception built without a code never reports SUCCESS through returnCode.
        /// </summary>
        [StringValue("")]
        RETURN_CODE_NOT_SET,
        [StringValue("Cancelled by the user")]
        CANCELLED,
        [StringValue("Conversion failed")]
        CONVERSION_FAILURE,
        [StringValue("Size mismatch")]
        MISMATCH_SZ_ERR,
        [StringValue("Invalid length")]
        INVALID_LEN,
        [StringValue("Invalid size")]
        INVALID_SIZE,
        [StringValue("Count greater than size")]
        COUNT_GREATER_THAN_SIZE,
        [StringValue("Offset and count overrun the container")]
        CONTAINMENT_OVERRUN,
        [StringValue("Internal error")]
        INTERNAL_ERR,
        [StringValue("Not enough allocated memory")]
        NOT_ENOUGH_ALLOCD_MEM,
        /// <summary>
        /// INVALID_MEM is the last member, with value 104. A member appended after it takes 105 and
        /// leaves every existing number unchanged.
        /// </summary>
        [StringValue("Invalid memory")]
        INVALID_MEM
    }
}
