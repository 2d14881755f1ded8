/*
 * Queues captured signatures and uploads them one at a time over TCP. AddToQueue and Update feed
 * the in-memory list, replacing any record for the same id and job, and AddToQueue also persists
 * the record. SendNext hands the first eligible unsent record to a thread-pool worker.
 * SendCallback connects, sends the encoded record, polls for an ACK byte and posts the result
 * through Window.Synchroniser to OnSignatureSent. iSending stays true from SendNext until
 * OnSignatureSent runs, so at most one upload is in flight; only a successful upload removes the
 * record, stores its sent form and advances LastJobNumber.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Zaltelio.Debug;
using Zaltelio.Parameters;
using Zaltelio.Taxi;
using Zaltelio.UI.Controls;
using Zaltelio.Taxi.Data.Jobs;

namespace Zaltelio.Taxi.Data.Fare
{
    public class SignatureDataSource
    {
        /// <summary>
        /// Number of one-second polls for the reply, so a silent server holds the worker for about
        /// 30 seconds.
        /// </summary>
        private const int KTimeoutSeconds = 30;
        /// <summary>
        /// ASCII ACK; an upload counts as delivered only when the first reply byte equals it.
        /// </summary>
        private const byte ACK = 0x06;
        
        /// <summary>
        /// Job number of the latest signature confirmed sent or loaded as sent;
        /// FareDataSource.SetSignature compares the current job against it.
        /// </summary>
        private long iLastJobNumber;
        private List<SignatureRecord> iRecords = new List<SignatureRecord>();
        private DebugLogger iLogger = new DebugLogger();
        /// <summary>
        /// 0 selects the primary host and 1 the backup. It advances on every failed upload, so the
        /// next attempt starts on the other host.
        /// </summary>
        private int iRemoteHostIndex;
        private bool iSending;
        
        public long LastJobNumber
        {
            get
            {
                return iLastJobNumber;
            }
        }

        public SignatureDataSource()
        {
            iLogger.Open("\\SignatureDataSource.log");
        }
        
        /// <summary>
        /// Handles records loaded from storage. A sent record only moves LastJobNumber and is not
        /// queued, while an unsent one replaces any match and is queued for upload.
        /// </summary>
        public void Update(SignatureRecord aRecord)
        {
            SignatureRecord existingSignature = FindMatching(aRecord);
            if (existingSignature != null)
            {
                iRecords.Remove(existingSignature);
            }
            
            if (aRecord.Sent == true)
            {
                iLastJobNumber = aRecord.JobNumber;
            }
            else
            {
                iRecords.Add(aRecord);
            }
        }
        
        /// <summary>
        /// Replaces any queued record for the same id and job, so a re-captured signature
        /// supersedes the old one before it is queued and persisted.
        /// </summary>
        public void AddToQueue(SignatureRecord aRecord)
        {
            SignatureRecord existingSignature = FindMatching(aRecord);
            if (existingSignature != null)
            {
                iRecords.Remove(existingSignature);
            }
            
            iLogger.Log("Adding new signature for job {0}", aRecord.JobNumber);
            iRecords.Add(aRecord);

            TaxiDataSource.Current.StorageDatabase.SignatureStorage.Add(aRecord);
        }

        /// <summary>
        /// Removes at most one record for the job, and a null job does nothing. The break straight
        /// after Remove keeps the foreach from continuing over the changed list.
        /// </summary>
        public void ClearSignature(JobDataRow aJob)
        {
            if (aJob != null)
            {
                foreach (SignatureRecord record in iRecords)
                {
                    if (aJob.JobNumber == record.JobNumber)
                    {
                        iRecords.Remove(record);
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Does nothing while offline or while an upload is outstanding. Only the first unsent
        /// record is considered; if it belongs to the current job, the scan stops and nothing is
        /// sent on this call.
        /// </summary>
        public void SendNext()
        {
            if (TaxiDataSource.Current.ConnectedOnGprs == true && iSending == false)
            {
                JobDataRow currentJob = TaxiDataSource.Current.JobHistory.CurrentJob;

                foreach (SignatureRecord record in iRecords)
                {
                    if (record.Sent == false)
                    {
                        if (currentJob != null && currentJob.JobNumber == record.JobNumber)
                        {
                            // The current job may have just been sent
                            break;
                        }
                        
                        iSending = true;
                        iLogger.Log("Sending signature for job {0}", record.JobNumber);
                        ThreadPool.QueueUserWorkItem(new WaitCallback(SendCallback), record);
                        break;
                    }
                }
            }
        }

        private SignatureRecord FindMatching(SignatureRecord aRecord)
        {
            foreach (SignatureRecord existing in iRecords)
            {
                if (existing.Match(aRecord))
                {
                    return existing;
                }
            }
            
            return null;
        }   
        
        /// <summary>
        /// Runs on a thread-pool thread. Any exception from address lookup, encoding, connect or
        /// send is logged and treated as failure. A null address from GetRemoteHostAddress also
        /// ends up here when its AddressFamily is read.
        /// </summary>
        private void SendCallback(Object aState)
        {
            SignatureRecord record = (SignatureRecord)aState;
            bool success = false;
            
            try
            {
                IPAddress address = GetRemoteHostAddress();
                byte[] sigBytes = global::Comms.PacketCoder.Encode(record.ToBytes(), global::Comms.CommsSecurity.Create(0));
                
                using (Socket socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
                {
                    socket.Connect(new IPEndPoint(address, Configuration.Current.Comm.SignatureTcpPort));
                    int sentBytes = socket.Send(sigBytes);
                    
                    // A short send skips the wait and counts as failure. Otherwise the loop sleeps
                    // one second per pass and stops at the first bytes received or after
                    // KTimeoutSeconds passes.
                    if (sentBytes == sigBytes.Length)
                    {
                        byte[] receiveBytes = new byte[10];
                        int receivedBytes = 0;
                        
                        for (int wait = 0; wait < KTimeoutSeconds && receivedBytes == 0; wait++)
                        {
                            Thread.Sleep(1000);
                            
                            if (socket.Available > 0)
                            {
                                receivedBytes = socket.Receive(receiveBytes);
                            }
                        }

                        success = receivedBytes > 0 && receiveBytes[0] == ACK;
                    }

                    socket.Shutdown(SocketShutdown.Both);
                }
            }
            catch (Exception e)
            {
                iLogger.Log("Send error: " + e.Message);
            }
	
            if (!success)
            {
                iRemoteHostIndex ++;
            }
            
            // The result goes back through Window.Synchroniser, so iSending and the record list
            // are changed in OnSignatureSent rather than on this worker thread.
            Window.Synchroniser.BeginInvoke(new SignatureSentDelegate(OnSignatureSent), new object[] { success, record });
        }
        
        /// <summary>
        /// On success the record is marked sent before it is stored, so storage keeps the short
        /// sent form without signature data, and on reload Update only restores LastJobNumber from
        /// it. On failure the record stays queued for a later SendNext.
        /// </summary>
        private void OnSignatureSent(bool aSuccess, SignatureRecord aRecord)
        {
            iSending = false;
            
            if (aSuccess == true)
            {
                iLogger.Log("Signature for job {0} sent", aRecord.JobNumber);
                iLastJobNumber = aRecord.JobNumber;

                aRecord.MarkAsSent();
                TaxiDataSource.Current.StorageDatabase.SignatureStorage.Add(aRecord);
                iRecords.Remove(aRecord);
            }
        }
        
        /// <summary>
        /// Tries at most both slots, wrapping an index of 2 or more back to 0 and skipping empty or
        /// unparsable addresses. Example: index 1 with an empty backup moves to 2, wraps to 0 and
        /// returns the primary, leaving the index at 0. A successful lookup does not advance the
        /// index, so later uploads stay on that host until one fails. Returns null when neither
        /// address parses.
        /// </summary>
        private IPAddress GetRemoteHostAddress()
        {
            // Swap between primary and secondary addresses until a valid one is found
            for (int i = 0; i < 2; i++)
            {
                if (iRemoteHostIndex >= 2)
                {
                    iRemoteHostIndex = 0;
                }

                try
                {
                    string hostAddressString = (iRemoteHostIndex == 0) ? Configuration.Current.Comm.RemoteHostAddress : Configuration.Current.Comm.BackupRemoteHostAddress;

                    if (hostAddressString.Length > 0)
                    {
                        return IPAddress.Parse(hostAddressString);
                    }
                }
                catch
                {
                }

                iRemoteHostIndex ++;
            }
            
            return null;
        }
        
        private delegate void SignatureSentDelegate(bool aSuccess, SignatureRecord aRecord);
    }
}
