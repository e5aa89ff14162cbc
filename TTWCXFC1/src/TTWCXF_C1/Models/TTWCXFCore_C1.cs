/*
 * Wraps one PPWcxfClass and the file handle it returns, so a WCXF file can be read or written one
 * card at a time. For reading, OpenFile opens the file and copies the root info into Header, then
 * ReadOneRecord is called repeatedly until it returns false. For writing, CreateFile copies a
 * header onto the library object and writes the root info, then WriteOneRecord appends cards.
 * Index counts cards handled since the last open, and Dispose closes the handle.
 */
using Sollano.W7S.PPWcxfNetLib;
using System;
using TTWCXF_C1.Extensions;

namespace TTWCXF_C1.Models
{
    internal class TTWCXFCore_C1 : IDisposable
    {
        #region Properties
        private IntPtr _fileH;
        private PPWcxfClass _wcxf;
        public TTWCXFHeader_C1 Header { get; private set; }
        public int Index { get; private set; }
        public string WCXFPath { get; private set; }
        #endregion
        #region Constructor
        public TTWCXFCore_C1()
        {
            _wcxf = new Sollano.W7S.PPWcxfNetLib.PPWcxfClass();
        }
        #endregion
        #region Public Method
        /// <summary>
        /// Hashes the JSON form of Header, so headers with equal fields give the same digest; it
        /// reflects whichever header OpenFile or CreateFile last set.
        /// </summary>
        public string ComputeHeaderMD5()
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(this.Header);
            var result = BrasaNor.Util.ToMD5(json);
            return result;
        }
        #region Read W.C.X.F.
        public bool OpenFile(string filePath)
        {
            this.WCXFPath = filePath;
            this._fileH = _wcxf.OpenWCXFFile(filePath, (uint)Mode.Read);
            // A zero handle means the open failed; Header and Index then keep their earlier
            // values, but WCXFPath already holds the new path.
            if (this._fileH.Equals(IntPtr.Zero)) return false;

            // The header is built without a generated FileID and then filled from the values the
            // library read, so the default FormatVersion 105 is replaced by the file's own
            // version.
            TTWCXFHeader_C1 h = Header = new TTWCXFHeader_C1(false);
            h.FileCreatedTime = _wcxf.m_FileCreateTime.ToDateTime();
            h.Generator = _wcxf.m_Generator;
            h.CardCount = _wcxf.m_CardCount;
            h.FileID = _wcxf.m_FileID;
            h.FormatVersion = _wcxf.m_FormatVersion;

            this.Index = 0;
            return true;
        }
        /// <summary>
        /// Read out one card-record, and pass to callback to consume it.  
        /// </summary>
        /// <param name="record"></param>
        /// <returns>returns false if no more record in wcxf file.</returns>
        public bool ReadOneRecord(Action<TTWCXFRecord_C1> record)
        {
            PPWcxfRecord_V105 wcxf = new PPWcxfRecord_V105();
            int i = _wcxf.GetOneCard(this._fileH, ref wcxf);
            // GetOneCard returns 1 when a card was read; any other value makes this method return
            // false, which ends a read loop.
            bool ret = i == 1;

            // Conversion, the callback and the Index increment happen only for a card that was
            // read; the original library record is kept on the converted one.
            if (ret && wcxf != null)
            {
                var dest = wcxf.ToWCXFRecord();
                dest.OriginWcxf = wcxf;
                record(dest);
                this.Index++;
            }

            return ret;
        }
        #endregion
        #region Write W.C.X.F.

        public bool CreateFile(string filePath, TTWCXFHeader_C1 header)
        {
            this.WCXFPath = filePath;
            this._fileH = _wcxf.OpenWCXFFile(filePath, (uint)Mode.Write);
            if (this._fileH.Equals(IntPtr.Zero)) return false;

            this.Header = header;

            // The header values are copied onto the library object before WriteRootInfo, which
            // receives only the handle.
            _wcxf.m_FileCreateTime = header.FileCreatedTime.ToPPWcxfDateType();
            _wcxf.m_Generator = header.Generator;
            _wcxf.m_CardCount = header.CardCount;
            _wcxf.m_FileID = header.FileID;
            _wcxf.m_FormatVersion = header.FormatVersion;
            _wcxf.WriteRootInfo(this._fileH);

            this.Index = 0;
            return true;
        }

        public bool WriteOneRecord(TTWCXFRecord_C1 record)
        {
            var wcxf = record.ToPPWcxfRecord();
            // The write call's result is not checked; the method always returns true and Index
            // grows by one per call.
            _wcxf.WriteOneCard(_fileH, ref  wcxf);
            this.Index++;

            return true;
        }

        #endregion
        #region Misclaneous
        /// <summary>
        /// Cast to uint when passed to OpenWCXFFile to choose read or write access.
        /// </summary>
        public enum Mode : uint
        {
            Read = 0,
            Write = 1,
        }

        #endregion
        #endregion
        #region Dispose
        public void Dispose()
        {
            // After Dispose _wcxf is null, so the instance cannot be opened or used again.
            _wcxf.CloseWCXFFile(this._fileH);
            _wcxf = null;
        }

        #endregion
    }
}
