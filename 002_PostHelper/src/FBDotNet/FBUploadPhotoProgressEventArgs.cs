/*
 * Immutable upload progress snapshot: DataSent is the running byte total, DataToSend the body
 * length and DataCurrentSent the size of the last chunk, all fixed in the constructor.
 */
using System;

namespace FBDotNet {
    public class FBUploadPhotoProgressEventArgs : EventArgs {
        private int _dataToSend;
        private int _dataSent;
        private int _dataCurrentSent;
        public int DataSent { 
            get {
                return _dataSent;
            } 
        }

        public int DataToSend {
            get {
                return _dataToSend;
            }
        }

        public int DataCurrentSent {
            get {
                return _dataCurrentSent;
            }
        }

        /// <summary>
        /// Arguments come in the order sent, total, current chunk. The opening event passes (0,
        /// length, 0).
        /// </summary>
        public FBUploadPhotoProgressEventArgs(int dataSent, int dataToSend, int datacurrentsend) {
            _dataToSend = dataToSend;
            _dataSent = dataSent;
            _dataCurrentSent = datacurrentsend;
        }
    }
}
