/*
 * Holds the current data-channel and web-API endpoint lists and persists them in a compact binary
 * form. Set takes the lists from an MdtEndPoints result and reports whether either one differed.
 * Write emits the data-channel list and then the web-API list, and Read must consume them in that
 * same order. Each list is a one-byte count followed by, for each entry, a length-prefixed string
 * host and a four-byte Int32 port.
 */
using Zaltelio.Core.Data;
using System;
using System.Collections.Generic;
using System.IO;

namespace Zaltelio.Parameters.Network
{
    public class EndPointSettings
    {
        #region Fields

        public List<MdtEndPoint> iDataChannelEndPoints;
        public List<MdtEndPoint> iWebApiEndPoints;

        private object iLock = new object();

        #endregion Fields

        #region Constructors

        public EndPointSettings()
        {
            iDataChannelEndPoints = new List<MdtEndPoint>();
            iWebApiEndPoints = new List<MdtEndPoint>();
        }

        #endregion Constructors

        #region Properties

        public List<MdtEndPoint> DataChannelEndPoints
        {
            get { return iDataChannelEndPoints; }
        }

        public List<MdtEndPoint> WebApiEndPoints
        {
            get { return iWebApiEndPoints; }
        }

        public bool HaveDataChannelEndPoints
        {
            // True when the current data-channel list holds any endpoint; the constructor starts
            // both lists empty.
            get { return iDataChannelEndPoints.Count > 0; }
        }

        #endregion Properties

        #region Methods

        public bool Set(MdtEndPoints aEndPoints)
        {
            bool changed = false;

            lock (iLock)
            {
                // Only a list that GpcListUtils.AreEqual reports as different is replaced. The
                // incoming list object itself is stored, so later changes made to it show through
                // here. Status, UseHttps and TcpSystemComms of the argument are not kept.
                if (!GpcListUtils.AreEqual(iDataChannelEndPoints, aEndPoints.DataChannelEndPoints))
                {
                    iDataChannelEndPoints = aEndPoints.DataChannelEndPoints;
                    changed = true;
                }

                if (!GpcListUtils.AreEqual(iWebApiEndPoints, aEndPoints.WebApiEndPoints))
                {
                    iWebApiEndPoints = aEndPoints.WebApiEndPoints;
                    changed = true;
                }
            }

            // True if either list was replaced; false when both matched.
            return changed;
        }

        public void Read(BinaryReader aReader)
        {
            iDataChannelEndPoints = ReadEndPoints(aReader);
            iWebApiEndPoints = ReadEndPoints(aReader);
        }

        public void Write(BinaryWriter aWriter)
        {
            WriteEndPoints(iDataChannelEndPoints, aWriter);
            WriteEndPoints(iWebApiEndPoints, aWriter);
        }

        #endregion Methods

        #region Implementation

        private List<MdtEndPoint> ReadEndPoints(BinaryReader aReader)
        {
            // The count is a single byte, as WriteEndPoints emits it. Each host goes through the
            // Host setter, which trims it.
            Byte count = aReader.ReadByte();

            List<MdtEndPoint> endPoints = new List<MdtEndPoint>(count);

            for (int cnt = 0; cnt < count; cnt++)
            {
                MdtEndPoint endPoint = new MdtEndPoint();
                endPoint.Host = aReader.ReadString();
                endPoint.Port = aReader.ReadInt32();
                endPoints.Add(endPoint);
            }
            return endPoints;
        }

        private void WriteEndPoints(List<MdtEndPoint> aEndPoints, BinaryWriter aWriter)
        {
            // The count is written as a single byte, which ReadEndPoints reads back as its loop
            // bound.
            aWriter.Write((Byte)aEndPoints.Count);

            foreach (MdtEndPoint endPoint in aEndPoints)
            {
                aWriter.Write(endPoint.Host);
                aWriter.Write(endPoint.Port);
            }
        }

        #endregion Implementation
    }
}
