using System;

namespace InstallationMonitor.Network
{
    /// <summary>
    /// General purpose class for holding a frame-buffer along with it's meta-data.
    /// </summary>
    internal class FrameBuffer
    {
        /// <summary>
        /// Size counts the valid bytes at the start of Buffer. Buffers are reused, so Buffer may be
        /// longer than the frame it holds now.
        /// </summary>
        private int mySize;
        private byte[] myBuffer;

        /// <summary>
        /// The size of the frame that is present in the buffer.
        /// </summary>
        public int Size
        {
            get
            {
                return mySize;
            }
            set
            {
                mySize = value;
            }
        }

        /// <summary>
        /// The underlying buffer. Note, the size may be greater than frameSize.
        /// </summary>
        public byte[] Buffer
        {
            get
            {
                return myBuffer;
            }
            set
            {
                myBuffer = value;
            }
        }

    }
}
