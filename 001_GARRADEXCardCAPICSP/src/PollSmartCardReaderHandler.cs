/*
 * Watches one smart card reader on a background thread and reports what it finds through event
 * handlers supplied by the caller. startPollingThread launches startReaderPolling. That method
 * requires the onStartPollingEvent handler to return SUCCESS and then runs
 * pollSmartCardReaderForCardChange, a loop that keeps a WinSCard context, connects to the reader,
 * checks its status and sends a short command when a card is present. Depending on the outcome, a
 * pass raises the success, removed or failing event. A handler can end the loop by returning a
 * shutdown code; otherwise it runs until doPolling becomes false. Fields and handlers are shared
 * between the application thread and the polling thread under _guard, while _threadGuard keeps
 * starting and joining the thread from overlapping.
 */
using NLog;
using System;
using System.Threading;
using GARRADEX.CardCAPICSP.HardwareProfiling;

namespace GARRADEX.CardCAPICSP
{
    /// <summary>
    /// Poll Smart Card Reader Handler class
    /// </summary>
    public class PollSmartCardReaderHandler
    {
        protected bool _doPoll = default(bool); //Boolean Flag to indicate whether or not to poll Smart Card Reader for changes
        /// <summary>
        /// Passed directly to Thread.Sleep after each pass that keeps polling; a value of zero only
        /// yields the thread.
        /// </summary>
        protected int _milliseconds = default(int);     //Time span between calls to poll Smart Card Reader
        protected Thread _pollingThread = default(Thread); //Thread Object that polling monitoring will be run inside
        protected string _readerName = default(String); //Smart Card Reder Name
        /// <summary>
        /// This object is handed to the success, removed and failing events. The object given to
        /// startPollingThread reaches only onStartPollingEvent.
        /// </summary>
        protected Object _assocObj = default(Object); //Container for passing an object to this class

        //Guard locking object to lock access to the member variables of this class
        protected Object _guard = new Object();
        //Gurad locking object to protect the threadjoin method call
        protected Object _threadGuard = new Object();

        /// <summary>
        /// OnRemovedEvent declaration
        /// </summary>
        protected event onPollInterruptEvent _onRemovedEvent = default(onPollInterruptEvent);

        /// <summary>
        /// onFailingEvent declaration
        /// </summary>
        protected event onPollInterruptEvent _onFailingEvent = default(onPollInterruptEvent);

        /// <summary>
        /// onPollSuccessEvent declaration
        /// </summary>
        protected event onPollSuccessEvent _onPollSuccessEvent = default(onPollSuccessEvent);

        /// <summary>
        /// onStartPollingEvent declaration
        /// </summary>
        protected event onStartReaderPollingEvent _onStartPollingEvent = default(onStartReaderPollingEvent);

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Default constructor
        /// </summary>
        public PollSmartCardReaderHandler()
        {
            // doPolling starts false, so it must be set true before startPollingThread is called,
            // or the polling loop ends at once.
            _doPoll = false;
            _milliseconds = 0;
            _onRemovedEvent = null;
            _onFailingEvent = null;
            _onPollSuccessEvent = null;
            _onStartPollingEvent = null;
            _pollingThread = null;
            _readerName = null;
            _assocObj = null;
        }

        /// <summary>
        /// Return whether the polling thread is running
        /// </summary>
        public bool isPolling
        {
            get {
                lock (_guard) {
                    // False until a thread has been started, and false again once that thread has
                    // finished.
                    return (_pollingThread?.IsAlive ?? false);
                }
            }
        }

        /// <summary>
        /// Get/Set the name of the Smart Card Reader to monitor
        /// </summary>
        public string readerName
        {
            get {
                lock (_guard) {
                    return _readerName;
                }
            }
            set {
                lock (_guard) {
                    _readerName = value;
                }
            }
        }

        /// <summary>
        /// Get/Set the object to associate
        /// </summary>
        public Object associatedObject
        {
            get {
                lock (_guard) {
                    return _assocObj;
                }
            }
            set {
                lock (_guard) {
                    _assocObj = value;
                }
            }
        }

        /// <summary>
        /// Get/Set the boolean value indicating whether polling is required or not.
        /// </summary>
        public bool doPolling
        {
            get {
                lock (_guard) {
                    return _doPoll;
                }
            }
            set {
                lock (_guard) {
                    _doPoll = value;
                }
            }
        }

        /// <summary>
        /// Get/Set the number of milliseconds to wait between Poll attempts
        /// </summary>
        public int pollMilliseconds
        {
            get {
                lock (_guard) {
                    return _milliseconds;
                }
            }
            set {
                lock (_guard) {
                    _milliseconds = value;
                }
            }
        }

        /// <summary>
        /// onStartPollingEvent accessors
        /// </summary>
        public event onStartReaderPollingEvent onStartPollingEvent
        {
            add {
                lock (_guard) {
                    _onStartPollingEvent += value;
                }
            }
            remove {
                lock (_guard) {
                    _onStartPollingEvent -= value;
                }
            }
        }

        /// <summary>
        /// onRemovedEvent accessors
        /// </summary>
        public event onPollInterruptEvent onRemovedEvent
        {
            add {
                lock (_guard) {
                    _onRemovedEvent += value;
                }
            }
            remove {
                lock (_guard) {
                    _onRemovedEvent -= value;
                }
            }
        }

        /// <summary>
        /// onFailingEvent accessors
        /// </summary>
        public event onPollInterruptEvent onFailingEvent
        {
            add {
                lock (_guard) {
                    _onFailingEvent += value;
                }
            }
            remove {
                lock (_guard) {
                    _onFailingEvent -= value;
                }
            }
        }

        /// <summary>
        /// onSuccessEvent Accessors.
        /// </summary>
        public event onPollSuccessEvent onSuccessEvent
        {
            add {
                lock (_guard) {
                    _onPollSuccessEvent += value;
                }
            }
            remove {
                lock (_guard) {
                    _onPollSuccessEvent -= value;
                }
            }
        }

        /// <summary>
        /// Raise OnRemovedEvent if a handler is set
        /// </summary>
        /// <param name="obj">Caller specific object</param>
        /// <param name="eventRes">SCARD Function Result</param>
        /// <returns></returns>
        public PollResultCode raiseOnRemovedEvent(System.Object obj, SCardFunctionReturnCodes eventRes)
        {
            PollResultCode retValue = PollResultCode.SUCCESS;
            try {
                // The handler runs with _guard held, so other threads that touch this object's
                // properties or handlers wait until it returns. The polling thread itself can
                // re-enter them because Monitor locks are reentrant.
                lock (_guard) {
                    if (_onRemovedEvent != default(onPollInterruptEvent)) {
                        retValue = _onRemovedEvent(this, obj, eventRes);
                    } else {
                        // NO_EVENT_HANDLER_SET is not a shutdown code, so polling continues when
                        // no handler is attached.
                        retValue = PollResultCode.NO_EVENT_HANDLER_SET;
                    }
                }
            } catch (Exception ex) {
                // A throwing handler becomes EXCEPTION, which the polling loop does not treat as a
                // request to stop.
                retValue = PollResultCode.EXCEPTION;
                Logger.Error("Exception Occurred : " + ex.Message + "." );
            }

            return retValue;
        }

        /// <summary>
        /// Raise OnFailingEvent if a handler is set
        /// </summary>
        /// <param name="obj">Caller specific object</param>
        /// <param name="eventRes">SCARD Function Result</param>
        /// <returns></returns>
        public PollResultCode raiseOnFailingEvent(System.Object obj, SCardFunctionReturnCodes eventRes)
        {
            PollResultCode retValue = PollResultCode.SUCCESS;
            try {
                lock (_guard) {
                    if (_onFailingEvent != default(onPollInterruptEvent)) {
                        retValue = _onFailingEvent(this, obj, eventRes);
                    } else {
                        retValue = PollResultCode.NO_EVENT_HANDLER_SET;
                    }
                }
            } catch (Exception ex) {
                retValue = PollResultCode.EXCEPTION;
                Logger.Error("Exception Occurred : " + ex.Message + "." );
            }
            return retValue;
        }

        /// <summary>
        /// Raise onPollSuccessEvent if a handler is set
        /// </summary>
        /// <param name="obj">A class specific object</param>
        /// <param name="arg1">IntPtr to a valid SCARD_READERSTATE object</param>
        /// <param name="arg2">IntPtr to an SCardContext object</param>
        /// <returns></returns>
        public PollResultCode raiseOnPollSuccessEvent(System.Object obj, IntPtr arg1, IntPtr arg2)
        {
            PollResultCode retValue = PollResultCode.SUCCESS;
            try
            {
                lock (_guard) {
                    if (_onPollSuccessEvent != default(onPollSuccessEvent)) {
                        // When called from the polling loop, arg1 receives the context handle and
                        // arg2 the card handle.
                        retValue = _onPollSuccessEvent(this, obj, arg1, arg2);
                    } else {
                        retValue = PollResultCode.NO_EVENT_HANDLER_SET;
                    }
                }
            } catch (Exception ex) {
                retValue = PollResultCode.EXCEPTION;
                Logger.Error("Exception Occurred : " + ex.Message + ".");
            }
            return retValue;
        }

        /// <summary>
        /// Start a polling thread to track the presence of a smart card in a given Smart Card Reader.
        /// </summary>
        /// <param name="obj">Application specific object</param>
        /// <returns></returns>
        public PollResultCode startPollingThread(System.Object obj)
        {
            PollResultCode retValue = PollResultCode.SUCCESS;
            try {
                //This method runs in an application thread context. So yield for user invoked polling thread termination while initialising.
                lock (_threadGuard) {
                    // A finished thread is replaced, so polling can be restarted after it ends. A
                    // live thread is left alone and ALREADY_RUNNING is returned.
                    if (_pollingThread == default(Thread) || !_pollingThread.IsAlive) {
                        _pollingThread = new Thread(new ParameterizedThreadStart(this.startReaderPolling));
                        // obj goes to startReaderPolling and from there to onStartPollingEvent
                        // only.
                        _pollingThread.Start(obj);

                        Logger.Info("Started Thread to peform advance Smart Card Presence monitoring.");

                    } else {
                        retValue = PollResultCode.ALREADY_RUNNING;
                    }
                }

            } catch (Exception ex) {
                retValue = PollResultCode.EXCEPTION;
                Logger.Error("Exception Occurred : " + ex.Message + ".");
            }

            return retValue;
        }

        /// <summary>
        /// Smart Card polling thread method
        /// </summary>
        /// <param name="obj">Application specific object</param>
        protected void startReaderPolling(System.Object obj)
        {
            SCardFunctionReturnCodes SCardFuncRes = SCardFunctionReturnCodes.SCARD_S_SUCCESS;
            PollResultCode retValue = PollResultCode.UNKNOWN;

            try {
                // Polling never starts without an onStartPollingEvent handler. A result from it
                // other than SUCCESS also ends the thread before the reader is touched.
                if (_onStartPollingEvent == default(onStartReaderPollingEvent)) {
                    retValue = PollResultCode.NO_EVENT_HANDLER_SET;
                    throw new Exception("a onStartPollingEvent handler must be defined to use this method.");
                }

                retValue = _onStartPollingEvent(this, obj);
                if (retValue != PollResultCode.SUCCESS) {
                    throw new Exception(string.Format("onStartPollingEvent failed. Poll Result Code - {0}", retValue));
                }

                // Blocks for as long as polling lasts; the thread ends when this call returns.
                SCardFuncRes = this.pollSmartCardReaderForCardChange(obj);

            } catch (Exception ex) {
                // An exception thrown before polling leaves the code at SCARD_S_SUCCESS, so the
                // log reports SCARD_F_INTERNAL_ERROR instead.
                if (SCardFuncRes == SCardFunctionReturnCodes.SCARD_S_SUCCESS) {
                    SCardFuncRes = SCardFunctionReturnCodes.SCARD_F_INTERNAL_ERROR;
                }

                Logger.Error("Exception Occurred : " +  ex.Message + ". Error Code - " + NativeWinSCardMethods.WinScardErrorString(SCardFuncRes));
            }
        }

        /// <summary>
        /// Wait for polling thread to terminate
        /// </summary>
        /// <returns>Poll result code of the wait.</returns>
        public PollResultCode waitForPollingThread()
        {
            PollResultCode retValue = PollResultCode.SUCCESS;

            try
            {
                //This method runs in an application thread context. So yield for polling thread start access.
                lock (_threadGuard) {
                    // The lock stays held through Join, so a startPollingThread call from another
                    // thread blocks until the polling thread has ended. The polling thread's own
                    // code does not take _threadGuard.
                    if (_pollingThread != default(Thread)) {
                        Logger.Info("Waiting for polling thread to join.");

                        // Returns only after the loop stops, whether through a shutdown code from
                        // a handler, an exception, or doPolling being set false. For a thread that
                        // has already finished, it returns at once with SUCCESS.
                        _pollingThread.Join();

                        Logger.Info("The polling thread has joined.");
                    } else {
                        retValue = PollResultCode.NOT_RUNNING;
                        throw new Exception("Polling Thread is not running");
                    }
                }
            } catch (Exception ex) {
                // Keeps NOT_RUNNING when no thread was ever started.
                if (retValue == PollResultCode.SUCCESS) retValue = PollResultCode.EXCEPTION;
                Logger.Error("Exception Occurred : " + ex.Message + ".");
            }
            return retValue;
        }

        /// <summary>
        /// Poll for Smart Card Reader Status changes
        /// </summary>
        /// <param name="obj">Application specific object</param>
        /// <returns></returns>
        public SCardFunctionReturnCodes pollSmartCardReaderForCardChange(System.Object obj)
        {
            // Returns SCARD_S_SUCCESS when the loop ends normally and SCARD_F_INTERNAL_ERROR when
            // an exception escapes it. Card outcomes reach the caller through events, not through
            // this value.
            PollResultCode PollRes = PollResultCode.SUCCESS;
            SCardFunctionReturnCodes retValue = SCardFunctionReturnCodes.SCARD_S_SUCCESS;
            IntPtr hndContext = default(IntPtr);
            IntPtr hndCard = default(IntPtr);
            IntPtr hndProtocol = default(IntPtr);         //Type for gerenric use - COULD BE USED FOR Protocol OR INTERFACE
            IntPtr mszReaders = default(IntPtr);
            // SCARD_AUTOALLOCATE asks SCardStatus to allocate the reader-name buffer itself, which
            // is why mszReaders is later released with SCardFreeMemory.
            uint   dwReadersLen = NativeWinSCardMethods.SCARD_AUTOALLOCATE;
            uint   dwStateAfter = 0;     //OUT - 32 bit int
            uint   dwProt = 0;         //OUT - 32 bit uint
            uint   dwAttrLen = 0;        //OUT - 32 bit uint
            bool   transacted = false;
            bool   cntrctInvalid = false;
            bool   cardRemoved = false;
            bool   handleEvent = false;
            bool   svcUnavailable = false;
            string eventName = null;

            bool SCardServiceWaitRequired = false;
            SCardFunctionReturnCodes SCardFuncRes = SCardFunctionReturnCodes.SCARD_S_SUCCESS;

            try {
                // Checked once before the loop. Each connect rereads the name through the
                // readerName property.
                if (_readerName == null || _readerName.Length == 0 || _readerName == String.Empty) {
                    throw new Exception("Smart Card Reader Name is invalid");
                }

                // The context handle survives from pass to pass and is released only when the
                // service is lost or the method exits. The card connection and the reader buffer
                // are released at the end of every pass.
                while (doPolling) {
                    cntrctInvalid = false;
                    cardRemoved = false;
                    transacted = false;
                    handleEvent = false;
                    // Reset on every pass because SCardStatus overwrites the length with the size
                    // it allocated.
                    dwReadersLen = NativeWinSCardMethods.SCARD_AUTOALLOCATE;
                    mszReaders  = IntPtr.Zero;

                    if (SCardServiceWaitRequired) {
                        SCardServiceWaitRequired = false;
                        // Waits with a timeout of smartCardServiceUnavailableRetryCount times
                        // 1000. If the wait fails, the pass restarts without sleeping, and because
                        // the flag is already cleared, the next pass goes straight to the context
                        // check.
                        SCardFuncRes = NativeWinSCardMethods.WaitForSmartCardService((uint)NativeWinSCardMethods.smartCardServiceUnavailableRetryCount * 1000);
                        if (SCardFuncRes != SCardFunctionReturnCodes.SCARD_S_SUCCESS) {
                            continue;
                        }
                    }

                    // On the first pass hndContext is still zero, so this check fails and a
                    // context is established.
                    SCardFuncRes = NativeWinSCardMethods.SCardIsValidContext(hndContext);
                    if (SCardFuncRes != SCardFunctionReturnCodes.SCARD_S_SUCCESS) {
                        SCardFuncRes = NativeWinSCardMethods.SCardEstablishContext(SCardScope.SCARD_SCOPE_SYSTEM,
                                                                                     IntPtr.Zero,
                                                                                     IntPtr.Zero,
                                                                                     out hndContext
                                                                                    );
                        // A newly established context raises no event on this pass. Connecting
                        // waits for the next pass, after the usual sleep.
                        if(SCardFuncRes != SCardFunctionReturnCodes.SCARD_S_SUCCESS) {
                            // A service outage releases any partial context and makes the next
                            // pass wait for the service. Any other failure is reported through the
                            // failing event.
                            if (SCardFuncRes == SCardFunctionReturnCodes.SCARD_E_NO_SERVICE ||
                                SCardFuncRes == SCardFunctionReturnCodes.SCARD_E_SYSTEM_CANCELLED ||
                                SCardFuncRes == SCardFunctionReturnCodes.SCARD_E_SERVICE_STOPPED) {
                                if (hndContext != IntPtr.Zero) {
                                    NativeWinSCardMethods.SCardReleaseContext(hndContext);
                                }
                                hndContext = IntPtr.Zero;
                                SCardServiceWaitRequired = true;
                                continue;
                            } else {
                                cntrctInvalid = true;
                            }
                        }
                    } else {
                        // Shared mode lets other applications use the card while it is polled.
                        // Either T=0 or T=1 is accepted, and the protocol chosen comes back in
                        // hndProtocol.
                        SCardFuncRes = NativeWinSCardMethods.SCardConnect(hndContext,
                                                                           readerName,
                                                                           SCardShareMode.SCARD_SHARE_SHARED,
                                                                           (uint)(SCardProtocol.SCARD_PROTOCOL_T0 | SCardProtocol.SCARD_PROTOCOL_T1),
                                                                           out hndCard,
                                                                           out hndProtocol);
                        if (SCardFuncRes == SCardFunctionReturnCodes.SCARD_S_SUCCESS) {
                            // Marks an open card handle, so the end of the pass, the outage path
                            // and the finally block each disconnect it.
                            transacted = true;
                            dwAttrLen = 0;
                            SCardFuncRes = NativeWinSCardMethods.SCardStatus(hndCard,
                                                                              readerName,
                                                                              ref dwAttrLen,
                                                                              out dwStateAfter,
                                                                              out dwProt,
                                                                              ref mszReaders,
                                                                              ref dwReadersLen);
                            // Only a reader state between SCARD_PRESENT and SCARD_SPECIFIC counts
                            // as a present card. The command sent to the card then decides between
                            // success and removal.
                            if (SCardFuncRes == SCardFunctionReturnCodes.SCARD_S_SUCCESS &&
                                (dwStateAfter >= (uint)SCardReaderState.SCARD_PRESENT && dwStateAfter <= (uint)SCardReaderState.SCARD_SPECIFIC
                                ))
                            {
                                SCardFuncRes = pollingAPDU(hndCard, (uint)hndProtocol.ToInt32());
                                if (SCardFuncRes == SCardFunctionReturnCodes.SCARD_S_SUCCESS) {
                                    handleEvent = true;
                                } else {
                                    cardRemoved = true;
                                }
                            } else {
                                if (SCardFuncRes == SCardFunctionReturnCodes.SCARD_S_SUCCESS)
                                {
                                    // A successful status call with a state outside that range
                                    // raises the failing event, with SCARD_W_REMOVED_CARD as its
                                    // code, rather than the removed event.
                                    Logger.Error(string.Format("dwState value is {0}. Treating Smart card as removed at this stage.", (SCardReaderState)dwStateAfter));
                                    SCardFuncRes = SCardFunctionReturnCodes.SCARD_W_REMOVED_CARD;
                                    cntrctInvalid = true;
                                } else if (SCardFuncRes == SCardFunctionReturnCodes.SCARD_E_NO_SERVICE ||
                                    SCardFuncRes == SCardFunctionReturnCodes.SCARD_E_SYSTEM_CANCELLED ||
                                    SCardFuncRes == SCardFunctionReturnCodes.SCARD_E_SERVICE_STOPPED) {
                                    svcUnavailable = true;
                                } else if (SCardFuncRes == SCardFunctionReturnCodes.SCARD_W_REMOVED_CARD ||
                                           SCardFuncRes == SCardFunctionReturnCodes.SCARD_E_READER_UNAVAILABLE) {
                                    cardRemoved = true;
                                } else {
                                    cntrctInvalid = true;
                                }
                            }
                        } else if (SCardFuncRes == SCardFunctionReturnCodes.SCARD_W_REMOVED_CARD) {
                            cardRemoved = true;
                        } else if (SCardFuncRes == SCardFunctionReturnCodes.SCARD_E_NO_SERVICE ||
                                   SCardFuncRes == SCardFunctionReturnCodes.SCARD_E_SYSTEM_CANCELLED ||
                                   SCardFuncRes == SCardFunctionReturnCodes.SCARD_E_SERVICE_STOPPED) {
                            svcUnavailable = true;
                        } else {
                            // Every other connect failure is reported through the failing event.
                            cntrctInvalid = true;
                        }
                    }

                    // A lost service raises no event. All handles, including the context, are
                    // dropped, and the next pass starts immediately with the service wait.
                    if (svcUnavailable) {
                        SCardServiceWaitRequired = true;
                        if (mszReaders != IntPtr.Zero) {
                            NativeWinSCardMethods.SCardFreeMemory(hndContext, mszReaders);
                            mszReaders = IntPtr.Zero;
                        }
                        if (transacted) {
                            NativeWinSCardMethods.SCardDisconnect(hndCard,
                                                                  SCardDisposition.SCARD_LEAVE_CARD);
                            transacted = false;
                        }
                        if (hndContext != IntPtr.Zero) {
                            NativeWinSCardMethods.SCardReleaseContext(hndContext);
                            hndContext = IntPtr.Zero;
                        }
                        svcUnavailable = false;
                        continue;
                    }

                    // At most one event is raised per pass, checked in the order success, removed,
                    // failing. A pass that set none of the flags raises nothing and leaves PollRes
                    // from the previous event.
                    if (handleEvent) {                                                            
                        eventName = "onPollSuccessEvent";
                        // The card handle is disconnected later in this pass, so a handler must
                        // not keep it beyond the call.
                        PollRes = raiseOnPollSuccessEvent(_assocObj, hndContext, hndCard);
                        handleEvent = false;
                    } else if (cardRemoved) {
                        eventName = "OnRemovedEvent";
                        PollRes = raiseOnRemovedEvent(_assocObj, SCardFuncRes);
                        handleEvent = false;
                    } else if (cntrctInvalid) {
                        eventName = "OnFailingEvent";
                        PollRes = raiseOnFailingEvent(_assocObj, SCardFuncRes);
                        handleEvent = false;
                    }

                    // handleEvent is cleared in every branch above, so the shutdown check runs on
                    // every pass that reaches here.
                    if (!handleEvent) {
                        if (PollRes == PollResultCode.EVENT_ERROR_SHUTDOWN ||
                            PollRes == PollResultCode.EVENT_SUCCESS_SHUTDOWN)
                        {
                            if (PollRes == PollResultCode.EVENT_ERROR_SHUTDOWN)
                            {
                                Logger.Error("Event '" + eventName + "' returned a shutdown error event. Card Status polling will terminate.");
                            }
                            else if (PollRes == PollResultCode.EVENT_SUCCESS_SHUTDOWN)
                            {
                                Logger.Info("Event '" + eventName + "' returned a shutdown success event. Card Status polling will terminate.");
                            }

                            // Ends the loop after this pass's cleanup; no sleep follows.
                            doPolling = false;
                        }
                    }


                    // The buffer is freed against the context that allocated it, so this happens
                    // before any release of that context.
                    if (mszReaders != IntPtr.Zero)
                    {
                        NativeWinSCardMethods.SCardFreeMemory(hndContext, mszReaders);
                        mszReaders = IntPtr.Zero;
                    }

                    // SCARD_LEAVE_CARD disconnects without resetting or powering down the card.
                    if (transacted) {
                        NativeWinSCardMethods.SCardDisconnect(hndCard,
                                                              SCardDisposition.SCARD_LEAVE_CARD);
                        transacted = false;
                    }

                    if (doPolling) {
                        // The interval is read through the property on every pass, so a new value
                        // set from another thread applies to the next wait.
                        Thread.Sleep(pollMilliseconds);
                    }
                }

                Logger.Info("Terminating monitoring of Smart Card Reader '" + _readerName + "'.");

            } catch (Exception ex) {
                if (retValue == SCardFunctionReturnCodes.SCARD_S_SUCCESS) {
                    retValue = SCardFunctionReturnCodes.SCARD_F_INTERNAL_ERROR;
                }
                // Cleared so the flag shows that polling has stopped; a restart needs it set true
                // again.
                doPolling = false;
                Logger.Error("Exception Occurred : " + ex.Message + ".");
            } finally {
                //Cleanup
                if (mszReaders != IntPtr.Zero) {
                    NativeWinSCardMethods.SCardFreeMemory(hndContext, mszReaders);
                }
                if (transacted) {
                    NativeWinSCardMethods.SCardDisconnect(hndCard,
                                                          SCardDisposition.SCARD_LEAVE_CARD);
                }
                // After a normal exit, only the context is still open here, since every pass ends
                // by freeing the reader buffer and disconnecting.
                if (hndContext != IntPtr.Zero) {
                    NativeWinSCardMethods.SCardReleaseContext(hndContext);
                }
                hndContext = IntPtr.Zero;
            }

            return retValue;
        }

        #region Smart Card Polling APDU
        /// <summary>
        /// A small APDU to get the card to "load balance". Do nothing.
        /// </summary>
        /// <param name="hndCard">SCARD handle for a successfully connected to, reader</param>
        /// <param name="protocol">Card reader protocol</param>
        /// <returns></returns>
        protected SCardFunctionReturnCodes pollingAPDU(IntPtr hndCard, uint protocol)
        {
            // Returns the result of SCardTransmit, SCARD_E_PROTO_MISMATCH for a protocol with no
            // matching PCI, or SCARD_F_INTERNAL_ERROR on an exception. The polling loop treats any
            // result other than success as a removed card.
            SCardFunctionReturnCodes retValue = SCardFunctionReturnCodes.SCARD_S_SUCCESS;
            const int maxLen = 255;
            uint respBytesRet = maxLen;
            byte[] pbRecvBuffer = new byte[maxLen];
            uint sendLen = 0;

            SCARD_IO_REQUEST pioSendPci;
            SCARD_IO_REQUEST pioRecvPci = new SCARD_IO_REQUEST();
            pioRecvPci.dwProtocol = 0;
            pioRecvPci.cbPciLength = 0;

            try {
                // protocol is the value SCardConnect returned in hndProtocol and selects the
                // matching send PCI.
                if (protocol == (uint) SCardProtocol.SCARD_PROTOCOL_T0) {
                    pioSendPci = NativeWinSCardMethods.SCARD_PCI_T0;
                } else if (protocol == (uint) SCardProtocol.SCARD_PROTOCOL_T1) {
                    pioSendPci = NativeWinSCardMethods.SCARD_PCI_T1;
                } else if (protocol == 4u) {
                    pioSendPci = NativeWinSCardMethods.SCARD_PCI_RAW;
                } else {
                    return SCardFunctionReturnCodes.SCARD_E_PROTO_MISMATCH;
                }

                // The five command bytes are written into the receive buffer, which is sent and
                // then overwritten by the response. respBytesRet starts at the buffer size of 255
                // and comes back as the length of the response.
                pbRecvBuffer[0] = 0;
                pbRecvBuffer[1] = 255;
                pbRecvBuffer[2] = 0;
                pbRecvBuffer[3] = 0;
                pbRecvBuffer[4] = 0;
                sendLen = 5;

                retValue = NativeWinSCardMethods.SCardTransmit(hndCard,
                                                                ref pioSendPci,
                                                                pbRecvBuffer,
                                                                sendLen,
                                                                ref pioSendPci,
                                                                pbRecvBuffer,
                                                                ref respBytesRet);

            } catch (Exception ex) {
                retValue = SCardFunctionReturnCodes.SCARD_F_INTERNAL_ERROR;
                Logger.Error("Exception Occurred : " + ex.Message + ".");
            }
            return retValue;
        }
        #endregion

    } //End of class PollSmartCardReaderHandler
}
