/*
 * Holds the fields of one protocol frame and works out its one-byte checksum. SetCheck lays the
 * fields out in wire order (flag, device index, two-byte dev word, function byte, two-byte length,
 * data) and passes them to CalculationCheck. That method returns the byte that makes the sum of
 * all frame bytes plus the check come to zero mod 256. Both the sender and the parser call
 * SetCheck on a filled entity, and then either send the result or compare it with a received check
 * byte.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DorleDor.BELMEZAProtocol
{
    public class FrameEntity : EventArgs
    {
        private byte flag;
        private byte devIndex;

        private UInt16 dev;
        private byte frameFunction;    //sw
        private UInt16 dataLenght;
        private byte[] data;
        private byte check;
        public byte Flag
        {
            get { return flag; }
            set { flag = value; }
        }


        /// <summary>
        /// 固定为FFFF
        /// </summary>
        public UInt16 Dev
        {
            get { return dev; }
            set { dev = value; }
        }


        /// <summary>
        /// 功能字
        /// </summary>
        public byte FrameFunction
        {
            get { return frameFunction; }
            set { frameFunction = value; }
        }


        /// <summary>
        /// 数据长度
        /// </summary>
        public UInt16 DataLenght
        {
            get { return dataLenght; }
            set { dataLenght = value; }
        }


        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }


        public byte Check
        {
            get { return check; }
            set { check = value; }
        }


        public byte DevIndex
        {
            get { return devIndex; }
            set { devIndex = value; }
        }
        public FrameEntity() : base()
        {
        }
        public FrameEntity(FrameEntity frame) : base()
        {
            this.flag = frame.flag;
            this.devIndex = frame.devIndex;
            this.dev = frame.Dev;
            this.frameFunction = frame.FrameFunction;
            // The copy shares the same Data array as the source, so later writes into that array
            // show up in both frames.
            this.data = frame.Data;
            this.dataLenght = frame.dataLenght;
            this.check = frame.Check;
        }

        /// <summary>
        /// Defined as the data length plus 5, so 3 data bytes give 8.
        /// </summary>
        public int BufLen => dataLenght + 5;

        //计算校验
        public void SetCheck()
        {
            List<byte> Buffer = new List<byte>();
            Buffer.Add(Flag);
            Buffer.Add(DevIndex);
            // BitConverter writes the two-byte fields in the platform's byte order. That is low
            // byte first on little-endian machines, which matches how ManageFrame reads them back.
            Buffer.AddRange(BitConverter.GetBytes(dev));
            Buffer.Add(FrameFunction);
            Buffer.AddRange(BitConverter.GetBytes(DataLenght));
            // Data must be set before SetCheck is called, because AddRange throws on a null
            // collection.
            Buffer.AddRange(Data);
            Check = CalculationCheck(Buffer);
        }

        public byte CalculationCheck(List<byte> buff)
        {
            try
            {
                // The ushort sum may wrap at 65536, but 65536 is a multiple of 256, so the low
                // byte that matters stays correct.
                ushort sum = 0;
                for (int i = 0; i < buff.Count; i++)
                {
                    sum = (ushort)(sum + Convert.ToUInt16(buff[i]));
                }
                // Two's complement of the low byte. For example, a sum of 0x1F3 gives 0xF3, and
                // 256 - 0xF3 = 0x0D. When the sum is already a multiple of 256, 256 & 0xff gives
                // 0.
                sum = Convert.ToUInt16(((256 - sum % 256)) & 0xff);
                return Convert.ToByte(sum);
            }
            catch (Exception e)
            {
                // Any exception yields 0, which is also a valid checksum value.
                return 0;
            }
        }

        public override string ToString()
        {
            var str = string.Empty;
            str = str + Convert.ToString(this.flag, 16);
            str = str + " ";
            str = str + Convert.ToString(this.devIndex, 16);
            str = str + " ";
            str = str + Convert.ToString(this.dev, 16);
            str = str + " ";
            str = str + Convert.ToString(this.frameFunction, 16);
            str = str + " ";
            str = str + Convert.ToString(this.dataLenght, 16);
            str = str + "  ***";
            // Iterates up to dataLenght, not data.Length, so data must hold at least that many
            // bytes or indexing throws.
            for (int i = 0; i < this.dataLenght; i++)
            {
                str = str + Convert.ToString(this.data[i], 16);
                str = str + " ";
            }
            str = str + "***  ";
            str = str + Convert.ToString(this.check, 16);

            return str;
        }

        public void Clear()
        {
            // Only dev, devIndex and frameFunction are reset to all-ones; flag, length, data and
            // check keep their values.
            this.dev = 0xffff;
            this.devIndex = 0xff;
            this.frameFunction = 0xff;

        }
    }
}
