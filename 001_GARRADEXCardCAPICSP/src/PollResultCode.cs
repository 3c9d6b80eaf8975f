using System;

namespace GARRADEX.CardCAPICSP
{
    /// <summary>
    /// Result of a PollSmartCardReaderHandler step or event handler; an EVENT_*_SHUTDOWN from a
    /// handler ends the polling.
    /// </summary>
    public enum PollResultCode
    {
        UNKNOWN,
        SUCCESS,
        INVALID_ARGUMENT,
        EXCEPTION,
        EVENT_SUCCESS_SHUTDOWN,
        EVENT_ERROR_SHUTDOWN,
        NO_EVENT_HANDLER_SET,
        ALREADY_RUNNING,
        NOT_RUNNING
    }

    public delegate PollResultCode onStartReaderPollingEvent(PollSmartCardReaderHandler hndlr, Object obj);

    public delegate PollResultCode onPollInterruptEvent(PollSmartCardReaderHandler hndlr, Object obj, SCardFunctionReturnCodes eventRes);

    public delegate PollResultCode onPollSuccessEvent(PollSmartCardReaderHandler hndlr, Object obj, IntPtr hndContext, IntPtr hndCard);
}
