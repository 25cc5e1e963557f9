/*
 * Event argument carrying a device index and that device's bytes; the constructor stores the array
 * reference as given, without copying.
 */
using System;

namespace DorleDor.Models
{
    /// <summary>
    /// 字节数组数据传递
    /// </summary>
    public class ReceDataEvent : EventArgs
    {
        private byte devIndex;

        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }


        public byte DevIndex
        {
            get { return devIndex; }
            set { devIndex = value; }
        }
        private byte[] data;

        public ReceDataEvent(byte devIndex,byte[] data)
        {
            this.devIndex = devIndex;   
            this.data = data;
        }


    }
}
