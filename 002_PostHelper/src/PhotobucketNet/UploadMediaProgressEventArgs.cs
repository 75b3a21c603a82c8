/*
 * Immutable snapshot of upload progress for event handlers; the constructor takes sent, then total
 * to send, then current, which differs from the order of the fields.
 */
using System;

namespace PhotobucketNet
{
    public class UploadMediaProgressEventArgs : EventArgs
    {
        private int _dataToSend;
        private int _dataSent;
        private int _dataCurrentSent;

        public int DataSent
        {
            get { return _dataSent; }
        }

        public int DataToSend
        {
            get { return _dataToSend; }
        }

        public int DataCurrentSent
        {
            get { return _dataCurrentSent; }
        }

        public UploadMediaProgressEventArgs(int dataSent, int dataToSend, int datacurrentsend)
        {
            _dataToSend = dataToSend;
            _dataSent = dataSent;
            _dataCurrentSent = datacurrentsend;
        }
    }
}
