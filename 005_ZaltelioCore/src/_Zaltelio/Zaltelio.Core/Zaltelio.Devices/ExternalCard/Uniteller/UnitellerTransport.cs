/*
 * Owns the serial port and one read thread that does both the receiving and the sending for the
 * terminal link. The thread decodes incoming bytes with UnitellerCodec, acknowledges good frames
 * and passes their text to the observer. When no bytes arrive, it either times out a receive
 * session or advances the send state machine. A request armed by SendRequest goes out as ENQ, wait
 * for ACK, the framed request, wait for ACK, then EOT, after which it waits for a response until
 * its timeout. Only one request runs at a time: SendRequest refuses while iSending is set, and
 * only RequestComplete clears it.
 */
using System;
using Zaltelio.Core.Ports;
using Zaltelio.Core.Threading;
using Zaltelio.Debug;

#nullable enable

namespace Zaltelio.Devices
{
   internal class UnitellerTransport
   {
      /// <summary>
      /// All three are in milliseconds. The first is the wait for an ACK after ENQ or a frame. The
      /// second is the quiet gap within a partly received frame before a NAK. The third is the
      /// quiet time after which a receive session opened by the terminal's ENQ is abandoned.
      /// </summary>
      private const int KAckTimeout = 3250;
      private const int KDataTimeout = 250;
      private const int KReceiveTimeout = 5250;

      private enum TxState
      {
         Ready,
         SentEnq,
         SentRequest,
         AwaitingResponse,
         Complete
      }

      private IUnitellerTransportObserver iObserver;
      private DebugLogger iLogger;
      private bool iVerboseLogging;
      private MySerialPort? iSerialPort;

      // Thread used for receive only
      private ZaltelioThread? iThread;
      /// <summary>
      /// Cleared by Close to stop the read loop.
      /// </summary>
      private bool iRun;

      // State based on receiving
      private bool iReceiving;

      // State based on sending
      private object iLock = new object();
      /// <summary>
      /// The send fields are shared between callers and the read thread, and are changed under
      /// iLock. The exception is iTxTime, which Send sets to the time of the last write of any
      /// kind, including ACKs sent to the terminal.
      /// </summary>
      private bool iSending;
      private TxState iTxState;
      private bool iRequestSent;
      private string? iRequest;
      private int iTxTime;
      private int iTxFails;
      private int iRequestTimeout;

      public UnitellerTransport(IUnitellerTransportObserver aObserver, DebugLogger aLogger, bool aVerboseLogging)
      {
         iObserver = aObserver;
         iLogger = aLogger;
         iVerboseLogging = aVerboseLogging;
      }

      public bool Open(string aPort)
      {
         try
         {
            // Returns false, logging any exception, when the port cannot be reserved. Only a
            // reserved port starts the read thread.
            iSerialPort = MySerialPort.Reserve(aPort, 9600, 0, -1, 2000, 0);
            if (iSerialPort != null)
            {
               iRun = true;
               iThread = new ZaltelioThread("UnitellerTransport", ReadThreadFunc);
               iThread.Start();
               return true;
            }
         }
         catch (Exception ex)
         {
            iLogger.Log("Error: " + ex.Message);
         }
         return false;
      }

      public void Close()
      {
         // The read thread checks iRun once per loop, so Join waits for its current read or sleep
         // to finish before the port is released.
         iRun = false;
         if (iThread != null)
         {
            iThread.Join();
            iThread = null;
         }

         if (iSerialPort != null)
         {
            iSerialPort.Release();
            iSerialPort = null;
         }
      }

      public bool SendRequest(string aMessage, int aTimeout)
      {
         lock (iLock)
         {
            // While a request is in progress, the new one is refused and false is returned.
            // Otherwise the state starts at Ready, and the read thread sends the ENQ on its next
            // idle pass.
            if (!iSending)
            {
               iTxState = TxState.Ready;
               iRequest = aMessage;
               iRequestTimeout = aTimeout;
               iTxFails = 0;
               iRequestSent = false;
               iSending = true;
               return true;
            }
         }
         return false;
      }

      public void RequestComplete()
      {
         lock (iLock)
         {
            // Must be called, normally by the observer, once a response or failure has been
            // handled. Until then no other request can start.
            iSending = false;
         }
      }

      private void ReadThreadFunc()
      {
         UnitellerCodec codec = new UnitellerCodec();
         byte[] buffer = new byte[100];
         // rxReceiveTime is the time of the last received bytes. txReceiveTime is where the
         // response timeout is measured from; every good message moves it forward, so progress
         // messages from the terminal extend the wait.
         int rxReceiveTime = 0;
         int txReceiveTime = 0;
         bool dataValid = false;
         bool ackRx = false;
         bool badMsg = false;

         while (iRun)
         {
            int bytesRead = iSerialPort!.Read(buffer);
            if (bytesRead > 0)
            {
               if (iVerboseLogging) iLogger.Log(buffer, bytesRead, "RX");
               rxReceiveTime = Environment.TickCount;
               for (uint i = 0; i < bytesRead; i++)
               {
                  UnitellerCodec.State state = codec.Decode(buffer[i]);
                  switch (state)
                  {
                     case UnitellerCodec.State.Data:
                        dataValid = true;
                        break;

                     // A good frame is acknowledged before the observer runs, and it restarts the
                     // response timeout.
                     case UnitellerCodec.State.MessageOK:
                        Send(UnitellerCodec.AckMsg);
                        txReceiveTime = rxReceiveTime;
                        iObserver.OnEftPosMessage(codec.GetMessage());
                        break;

                     case UnitellerCodec.State.MessageBad:
                        Send(UnitellerCodec.NakMsg);
                        break;

                     // The terminal announces a message. Sending is held off until its EOT or the
                     // receive timeout.
                     case UnitellerCodec.State.Enq:
                        iReceiving = true;
                        dataValid = false;
                        Send(UnitellerCodec.AckMsg);
                        break;

                     case UnitellerCodec.State.Eot:
                        iReceiving = false;
                        break;

                     // ACK and NAK are only flagged here. The send state machine acts on them on
                     // its next idle pass.
                     case UnitellerCodec.State.Ack:
                        ackRx = true;
                        break;

                     case UnitellerCodec.State.Nak:
                        badMsg = true;
                        break;
                  }
               }
            }
            else
            {
               // Receiving takes priority: no send step runs while a terminal message is in
               // progress.
               if (iReceiving)
               {
                  int diff = Environment.TickCount - rxReceiveTime;
                  if (diff > KReceiveTimeout)
                  {
                     iLogger.Log("RX timeout");
                     iReceiving = false;
                  }
                  else if (dataValid && diff > KDataTimeout)
                  {
                     // A partial frame that stalls for longer than KDataTimeout gets a NAK.
                     dataValid = false;
                     Send(UnitellerCodec.NakMsg);
                  }
               }
               else if (iSending)
               {
                  // Monitor locks are re-entrant, so the observer's calls to RequestComplete and
                  // SendRequest from within this block take iLock again on the same thread. A
                  // request armed there resets iTxState to Ready, and the switch below sends its
                  // ENQ at once.
                  lock (iLock)
                  {
                     int tickCount = Environment.TickCount;
                     // Once the failure count exceeds 3, the exchange is ended with EOT. The
                     // failure is reported together with whether the frame ever went out.
                     if (iTxFails > 3 && iTxState != TxState.Complete)
                     {
                        iLogger.Log("Transport write aborted");
                        Send(UnitellerCodec.EotMsg);
                        iTxState = TxState.Complete;
                        iObserver.OnEftPosTxFailed(iRequest!, iRequestSent);
                     }
                     switch (iTxState)
                     {
                        case TxState.Ready:
                           Send(UnitellerCodec.EnqMsg);
                           ackRx = false;
                           iTxState = TxState.SentEnq;
                           break;

                        case TxState.SentEnq:
                           if (ackRx)
                           {
                              Send(UnitellerCodec.Encode(iRequest!));
                              iRequestSent = true;
                              ackRx = false;
                              badMsg = false;
                              iTxState = TxState.SentRequest;
                           }
                           else if (tickCount - iTxTime > KAckTimeout)
                           {
                              // No ACK within KAckTimeout of the last write counts as a failure,
                              // and sending starts again with ENQ.
                              iTxFails++;
                              iTxState = TxState.Ready;
                           }
                           break;

                        case TxState.SentRequest:
                           if (ackRx)
                           {
                              Send(UnitellerCodec.EotMsg);
                              // The response timeout runs from the time of the EOT write.
                              txReceiveTime = iTxTime;
                              iTxState = TxState.AwaitingResponse;
                           }
                           else if (badMsg || tickCount - iTxTime > KAckTimeout)
                           {
                              // On NAK or timeout, setting ackRx makes the SentEnq step resend the
                              // frame straight away, without another ENQ.
                              iTxFails++;
                              iTxState = TxState.SentEnq;
                              ackRx = true;
                           }
                           break;

                        case TxState.AwaitingResponse:
                           // iRequestTimeout comes from the caller. A response that never arrives
                           // is reported as a failure with iRequestSent true.
                           if (tickCount - txReceiveTime > iRequestTimeout)
                           {
                              iLogger.Log("Response timeout");
                              iTxState = TxState.Complete;
                              iObserver.OnEftPosTxFailed(iRequest!, iRequestSent);
                           }
                           break;
                     }
                  }
               }
               // Idle passes run every 100 ms. While bytes keep arriving, the loop reads without
               // sleeping.
               System.Threading.Thread.Sleep(100);
            }
         }
      }

      /// <summary>
      /// Write errors are logged and not rethrown, and iTxTime then keeps its old value. A failed
      /// write shows up only as a later ACK timeout.
      /// </summary>
      private void Send(byte[] aRequest)
      {
         try
         {
            if (iVerboseLogging) iLogger.Log(aRequest, aRequest.Length, "TX");
            iSerialPort!.Write(aRequest, 0, aRequest.Length);
            iTxTime = Environment.TickCount;
         }
         catch (Exception ex)
         {
            iLogger.Log("Transport write error: " + ex.Message);
         }
      }
   }
}
