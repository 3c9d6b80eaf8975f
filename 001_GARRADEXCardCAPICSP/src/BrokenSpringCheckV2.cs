/*
 * Starts one polling handler, each on its own thread, for every reader with an active, present
 * card. When a handler reports a removal or failure, it completes card removal on the reader and
 * puts the reader back into listening. brokenSpringCheck is the periodic entry point: under
 * _pollerGuard it looks up the reader's handler by name, keeps a live one, and replaces a stopped
 * one with a fresh handler. shutDownSpringCheck and removeDeadReader stop handlers by clearing
 * doPolling and waiting on their thread, also under _pollerGuard, so the list never changes while
 * brokenSpringCheck is searching it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GARRADEX.NeoCrossCutter;
using NLog;

namespace GARRADEX.CardCAPICSP
{
  public class BrokenSpringCheckV2
  {
    private static readonly Logger                     Logger = LogManager.GetCurrentClassLogger();
    private readonly        ICardReaderListener        _cardReaderListener;
    /// <summary>
    /// Holds one entry per reader name, guarded by _pollerGuard. Entries are matched on readerName,
    /// which is assigned in BrokenSpringCheckV2_onStartPollingEvent.
    /// </summary>
    private                 List<PollSmartCardReaderHandler> _cardReaderPollers;

    private readonly object _monitorLockObject = new object();
    private          object _pollerGuard       = new object();

    public BrokenSpringCheckV2(ICardReaderListener cardReaderListener)
    {
      _cardReaderListener = cardReaderListener;
      _cardReaderPollers  = new List<PollSmartCardReaderHandler>();
    }

    public void shutDownSpringCheck()
    {
      lock (_pollerGuard)
      {
        foreach (PollSmartCardReaderHandler pollHndlr in _cardReaderPollers)
        {
          // Handlers that have already stopped are just dropped. Running ones are told to stop and
          // are waited for before the list is cleared.
          if (pollHndlr.isPolling)
          {
            pollHndlr.doPolling = false;
            pollHndlr.waitForPollingThread();
          }
        }

        _cardReaderPollers.Clear();

        Logger.Info("Terminated all Smart Card Presence Polling threads.");
      }
    }

    public void removeDeadReader(SmartCardReader deadReader)
    {
      lock (_pollerGuard)
      {
        // Finds the handler by reader name. If none matches nothing happens; otherwise it is
        // stopped, waited for and removed.
        PollSmartCardReaderHandler pollHndlr = _cardReaderPollers.Find(hndlr =>
                                                                       {
                                                                         if (hndlr.readerName == deadReader.ReaderName)
                                                                         {
                                                                           return true;
                                                                         }

                                                                         return false;
                                                                       });

        if (pollHndlr != null)
        {
          pollHndlr.doPolling = false;
          pollHndlr.waitForPollingThread();
          _cardReaderPollers.Remove(pollHndlr);
        }
      }
    }


    public void brokenSpringCheck(Object sender, System.Timers.ElapsedEventArgs e)
    {
      // A tick that cannot get the monitor within 200 ms is skipped and logged, so ticks never
      // overlap.
      if (Monitor.TryEnter(_monitorLockObject, 200))
      {
        try
        {
          foreach (SmartCardReader reader in _cardReaderListener.Readers)
          {
            if (reader != null)
            {
              SmartCardCertificateProvider cardcert = reader.SmartCard as SmartCardCertificateProvider;
              if (cardcert != null)
              {
                if (cardcert.IsCardActiveAndPresent)
                {
                  lock (_pollerGuard)
                  {
                    Boolean startThread = false;

                    PollSmartCardReaderHandler pollHndlr = _cardReaderPollers.Find(hndlr =>
                                                                                   {
                                                                                     // Any exception during the comparison counts as no
                                                                                     // match.
                                                                                     try
                                                                                     {
                                                                                       if (hndlr.readerName == reader.ReaderName)
                                                                                       {
                                                                                         return true;
                                                                                       }

                                                                                       return false;
                                                                                     }
                                                                                     catch (Exception)
                                                                                     {
                                                                                       return false;
                                                                                     }
                                                                                   });
                    if (pollHndlr != null)
                    {
                      // A handler that has stopped polling is removed and replaced. A reader whose
                      // thread ended therefore gets a fresh thread on the next tick, as long as
                      // its card is still active.
                      if (pollHndlr.isPolling == false)
                      {
                        startThread = true;

                        _cardReaderPollers.Remove(pollHndlr);
                      }
                    }
                    else
                    {
                      startThread = true;
                    }

                    if (startThread)
                    {
                      pollHndlr                  = new PollSmartCardReaderHandler();
                      pollHndlr.doPolling        = true;
                      pollHndlr.pollMilliseconds = ConfigReader.Instance.GetInt32(ConfigurationKeys.BrokenSpringPollMilliseconds);

                      // The retry count is stored in a static on NativeWinSCardMethods and is
                      // refreshed from configuration each time a handler starts. It affects every
                      // user of that class, including the service wait in CardReaderDetectionPnP.
                      NativeWinSCardMethods.smartCardServiceUnavailableRetryCount = ConfigReader.Instance.GetInt32(ConfigurationKeys.SCardSvcUnavailableRetryCount);
                      pollHndlr.onFailingEvent                                    += BrokenSpringCheckV2_onFailingEvent;
                      pollHndlr.onRemovedEvent                                    += BrokenSpringCheckV2_onRemovedEvent;
                      pollHndlr.onStartPollingEvent                               += BrokenSpringCheckV2_onStartPollingEvent;

                      // The callbacks are attached before startPollingThread, which receives the
                      // reader. The callbacks below treat their object argument as that
                      // SmartCardReader.
                      pollHndlr.startPollingThread(reader);

                      _cardReaderPollers.Add(pollHndlr);
                    }
                  }

                  Thread.Sleep(0);
                }
              }
            }
          }
        }
        finally
        {
          Monitor.Exit(_monitorLockObject);
        }
      }
      else
      {
        Logger.Debug("Broken spring check - can't get access to monitor.");
      }
    }

    /// <summary>
    /// Records the reader name and the reader on the handler. Returns INVALID_ARGUMENT for a null
    /// object and EXCEPTION if the cast or the logging throws.
    /// </summary>
    private  PollResultCode BrokenSpringCheckV2_onStartPollingEvent(PollSmartCardReaderHandler hndlr, Object obj)
    {
      PollResultCode pollingResult = PollResultCode.UNKNOWN;
      try
      {
        if (obj == null)
        {
          return PollResultCode.INVALID_ARGUMENT;
        }

        hndlr.readerName       = ((SmartCardReader) obj).ReaderName;
        hndlr.associatedObject = obj;
        pollingResult          = PollResultCode.SUCCESS;

        Logger.Info("Starting Thread to perform advanced Smart Card presence monitoring for reader '" + ((SmartCardReader) obj).ReaderName + "'.");
      }
      catch (Exception ex)
      {
        if (pollingResult == PollResultCode.UNKNOWN)
        {
          pollingResult = PollResultCode.EXCEPTION;
        }

        Logger.Error("Exception Occurred : " + ex.Message + ".");
      }

      return pollingResult;
    }

    private  PollResultCode BrokenSpringCheckV2_onRemovedEvent(PollSmartCardReaderHandler hndlr, Object obj, SCardFunctionReturnCodes eventRes)
    {
      PollResultCode pollingResult = PollResultCode.UNKNOWN;
      try
      {
        // A plain card-removed result ends polling as a success without touching the reader.
        if (eventRes == SCardFunctionReturnCodes.SCARD_W_REMOVED_CARD)
        {
          return PollResultCode.EVENT_SUCCESS_SHUTDOWN;
        }

        // A non-reader object throws InvalidCastException and a null one throws explicitly, and
        // both end in EVENT_ERROR_SHUTDOWN.
        SmartCardReader reader = (SmartCardReader) obj;
        if (reader == null)
        {
          throw new Exception("Smart Card Reader object is invalid");
        }

        Logger.Error("Broken Spring Check has detected a Remove Event. Result Code - " + NativeWinSCardMethods.WinScardErrorString(eventRes) + ".");

        // Removal is completed before StartListening, so the reader goes back to waiting for a
        // card. Polling then ends with EVENT_SUCCESS_SHUTDOWN.
        reader.OnCompleteSmartcardRemove();
        reader.StartListening();
        pollingResult = PollResultCode.EVENT_SUCCESS_SHUTDOWN;
      }
      catch (Exception ex)
      {
        Logger.Error("Exception Occurred : " + ex.Message + ".");
        pollingResult = PollResultCode.EVENT_ERROR_SHUTDOWN;
      }

      return pollingResult;
    }

    /// <summary>
    /// Same handling as the removal callback, differing only in the logged message.
    /// </summary>
    private PollResultCode BrokenSpringCheckV2_onFailingEvent(PollSmartCardReaderHandler hndlr, Object obj, SCardFunctionReturnCodes eventRes)
    {
      PollResultCode pollingResult = PollResultCode.UNKNOWN;
      try
      {
        if (eventRes == SCardFunctionReturnCodes.SCARD_W_REMOVED_CARD)
        {
          return PollResultCode.EVENT_SUCCESS_SHUTDOWN;
        }

        SmartCardReader reader = (SmartCardReader) obj;
        if (reader == null)
        {
          throw new Exception("Smart Card Reader object is invalid");
        }

        Logger.Error("Broken Spring Check has detected a Failing Event. Result Code - " + NativeWinSCardMethods.WinScardErrorString(eventRes) + ".");

        reader.OnCompleteSmartcardRemove();
        reader.StartListening();
        pollingResult = PollResultCode.EVENT_SUCCESS_SHUTDOWN;
      }
      catch (Exception ex)
      {
        Logger.Error("Exception Occurred : " + ex.Message + ".");
        pollingResult = PollResultCode.EVENT_ERROR_SHUTDOWN;
      }

      return pollingResult;
    }
  }
}
