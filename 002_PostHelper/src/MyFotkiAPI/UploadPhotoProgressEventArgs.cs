/*
 * Progress snapshot with the same shape as UploadProgressEventArgs: bytes sent so far, total to
 * send and last chunk size, all fixed at construction.
 */
using System;


namespace MyFotkiAPI {
    public class UploadPhotoProgressEventArgs : EventArgs {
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
        /// Arguments come in the order sent, total, current chunk.
        /// </summary>
        public UploadPhotoProgressEventArgs(int dataSent, int dataToSend, int datacurrentsend) {
            _dataToSend = dataToSend;
            _dataSent = dataSent;
            _dataCurrentSent = datacurrentsend;
        }
    }
}
