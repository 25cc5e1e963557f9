/*
 * Reassembles protocol frames from raw bytes appended by AddData. Producers add bytes to receBuf
 * under a lock. The parse loop moves them into aBuf, then runs a chain of steps in which each step
 * reads one field only when frameStatu shows the previous field is done, advancing offset. When
 * the recomputed checksum matches the received byte, FrameParsed is raised with the shared
 * recEntity and the consumed bytes are dropped. StartAnalysisFrame loops until StopAnalysisFram
 * clears flag; AnalysisFrame returns after the first valid frame or after 500 ms without one.
 */
using TELTAFEN.APPConstUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using DorleDor.BELMEZAUtils;
using System.Threading.Tasks;
namespace DorleDor.BELMEZAProtocol
{
    public class ManageFrame //帧解析

    {
        /// <summary>
        /// Filled by AddData under lockObj; aBuf is touched only by the parse loop.
        /// </summary>
        List<byte> receBuf;
        List<byte> aBuf;
        /// <summary>
        /// Index in aBuf of the next unread byte. Reset removes everything before it.
        /// </summary>
        int offset;
        /// <summary>
        /// The last field successfully read; None means the parser is searching for a header byte.
        /// </summary>
        AnalyFrameStatu frameStatu;
        DateTime dateTime;

        public event Action<FrameEntity> FrameParsed;

        private readonly object lockObj = new object();
        public ManageFrame()
        {
            receBuf = new List<byte>();
            aBuf = new List<byte>();
            recEntity = new FrameEntity();
        }
        public async void AddData(byte[] data)
        {
            lock (lockObj)
            {
                receBuf.AddRange(data);
            }
        }
        public byte[] GetBufferData()
        {

            lock (lockObj)
            {
                return receBuf.ToArray();
            }
        }
        public void ClearBuffer()
        {
            lock (lockObj)
            {
                receBuf.Clear();
            }
        }
        /// <summary>
        /// Removes only the first lenght bytes, so data appended between DataCopy's snapshot and
        /// this call is kept.
        /// </summary>
        public void ClearBuffer(int lenght)
        {
            lock (lockObj)
            {
                receBuf.RemoveRange(0, lenght);
            }
        }



        FrameEntity recEntity;

        public FrameEntity RecEntity
        {
            get { return recEntity; }
            set { recEntity = value; }
        }






        public async Task RunBackgroundTask()
        {
            // The task is started but not awaited, so this returns at once while parsing continues
            // on the thread pool.
            Task.Run(() => StartAnalysisFrame());
        }
        bool flag;

        /// <summary>
        /// 最新版的异步解析
        /// </summary>
        public async Task StartAnalysisFrame()
        {
            flag = true;
            while (flag)
            {
                try
                {
                    DataCopy();

                    // Eight bytes is the smallest possible frame (7 header bytes plus the check
                    // byte with no data). aBuf keeps a frame's bytes until Reset, so the count
                    // covers the whole partial frame.
                    if (aBuf.Count < 8)
                    {
                        await Task.Delay(1);
                        await Task.Yield();
                        continue;

                    }
                    // Each step returns unless frameStatu matches, so one pass can run from header
                    // to check. When the data is incomplete, later passes resume from the
                    // DataLenght state.
                    AnalyFrameTimeOut();
                    AnalyFrameFlag();
                    AnalyFrameDevIndex();
                    AnalyFrameDev();
                    AnalyFrameFunction();
                    AnalyFrameLenght();
                    AnalyFrameData();
                    AnalyFrameCheck();
                }
                catch (Exception e)
                {
                    // Any exception, such as reading past the end of aBuf, resets and drops the
                    // bytes before offset.
                    Reset();
                }
            }
        }


        /// <summary> 开始解析 通用 异步 </summary>
        /// <returns></returns>
        public async Task AnalysisFrame()
        {
            try
            {
                flag = true;
                dateTime = DateTime.Now;
                do
                {
                    DataCopy();

                    if (aBuf.Count == 0)
                    {

                        return;
                    }



                    AnalyFrameTimeOut();
                    AnalyFrameFlag();
                    AnalyFrameDevIndex();
                    AnalyFrameDev();
                    AnalyFrameFunction();
                    AnalyFrameLenght();
                    AnalyFrameData();
                    // Returns true only for a fully checked frame; this method stops after the
                    // first one.
                    if (AnalyFrameCheck())
                    {
                        Reset();
                        return;
                    }
                    await Task.Yield();
                } while (!Utils.IsTimeOut(dateTime, 500));
                Reset();
            }
            catch (Exception e)
            {
            }
            finally
            {
                flag = false;
            }

            return;
        }
        /// <summary> 停止解析 </summary>
        public void StopAnalysisFram()
        {
            flag = false;
        }



        /// <summary>
        /// 判断时间是否超时
        /// </summary>
        /// <returns></returns>
        private bool IsTimeOut()
        {
            // Measured from dateTime, which is set at the call to AnalysisFrame and again at each
            // header byte.
            return (DateTime.Now - dateTime).TotalMilliseconds > 1000;
        }

        /// <summary>
        /// 复制数据到解析队列
        /// </summary>
        private void DataCopy()
        {
            byte[] data = GetBufferData();
            if (data.Length == 0)
            {
                return;
            }
            aBuf.AddRange(data);
            ClearBuffer(data.Length);
        }


        /// <summary>
        /// A partial frame that has waited more than 1000 ms since its header is discarded.
        /// </summary>
        private void AnalyFrameTimeOut()
        {
            if (frameStatu == AnalyFrameStatu.None)
            {
                return;
            }
            if (IsTimeOut())
            {
                Reset();
            }
        }

        /// <summary>
        /// 解析帧头
        /// </summary>
        private void AnalyFrameFlag()
        {
            if (frameStatu != AnalyFrameStatu.None)
            {
                return;
            }
            // A byte other than 0xFF is skipped and dropped by Reset. For example, aBuf [0x12,
            // 0xFF, ...] loses 0x12 on the first pass and finds the header on the next.
            if (aBuf[offset] != 0xff)
            {
                offset++;
                Reset();
                return;
            }
            recEntity.Flag = 0xff;
            offset++;
            frameStatu = AnalyFrameStatu.Start;
            dateTime = DateTime.Now;
        }

        /// <summary>
        /// 解析索引
        /// </summary>
        private void AnalyFrameDevIndex()
        {
            if (frameStatu != AnalyFrameStatu.Start)
            {
                return;
            }
            recEntity.DevIndex = aBuf[offset];
            offset++;
            frameStatu = AnalyFrameStatu.DevIndex;
        }

        /// <summary>
        /// 解析通道号
        /// </summary>
        private void AnalyFrameDev()
        {
            try
            {
                if (frameStatu != AnalyFrameStatu.DevIndex)
                {
                    return;
                }
                // If the two bytes are missing, the exception is swallowed and the state stays
                // DevIndex, so the next pass retries.
                recEntity.Dev = BitConverter.ToUInt16(new byte[] { aBuf[offset], aBuf[offset + 1] }, 0);
                offset += 2;
                frameStatu = AnalyFrameStatu.Dev;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// 功能字
        /// </summary>
        private void AnalyFrameFunction()
        {
            if (frameStatu != AnalyFrameStatu.Dev)
            {
                return;
            }
            recEntity.FrameFunction = aBuf[offset];
            offset++;
            frameStatu = AnalyFrameStatu.FrameFunction;
        }

        /// <summary>
        /// 解析数据长度
        /// </summary>
        private void AnalyFrameLenght()
        {
            if (frameStatu != AnalyFrameStatu.FrameFunction)
            {
                return;
            }
            // This read has no local catch; an out-of-range index reaches the loop's handler,
            // which resets.
            recEntity.DataLenght = BitConverter.ToUInt16(new byte[] { aBuf[offset], aBuf[offset + 1] }, 0);
            offset += 2;
            frameStatu = AnalyFrameStatu.DataLenght;
        }

        /// <summary>
        /// 解析数据
        /// </summary>
        private void AnalyFrameData()
        {
            if (frameStatu != AnalyFrameStatu.DataLenght)
            {
                return;
            }
            //数据没到位
            if (aBuf.Count < offset + recEntity.DataLenght)
            {
                return;
            }
            recEntity.Data = new byte[RecEntity.DataLenght];
            for (int i = 0; i < recEntity.DataLenght; i++)
            {
                recEntity.Data[i] = aBuf[offset++];
            }
            frameStatu = AnalyFrameStatu.Data;
        }


        /// <summary> 解析校验码 </summary>
        private bool AnalyFrameCheck()
        {
            // The check byte itself must also have arrived.
            if (frameStatu != AnalyFrameStatu.Data || aBuf.Count <= offset)
            {
                return false;
            }
            // Recomputes the checksum from the parsed fields, including Flag 0xFF, and compares it
            // with the byte at the old offset.
            recEntity.SetCheck();
            offset++;
            if (recEntity.Check != aBuf[offset - 1])
            {
                // On a mismatch, everything up to and including the bad check byte is dropped.
                Reset();
                return false;
            }
            frameStatu = AnalyFrameStatu.Check;

            frameStatu = AnalyFrameStatu.Check;
            // AnalyFrame resets as well, so the Reset that follows sees offset 0 and removes
            // nothing. Handlers receive the shared recEntity, which the next frame overwrites, so
            // any that keep it must copy it.
            AnalyFrame();
            Reset();
            return true;
        }
        /// <summary>
        /// 解析一帧
        /// </summary>
        private void AnalyFrame()
        {
            if (frameStatu != AnalyFrameStatu.Check)
            {
                return;
            }
            FrameParsed?.Invoke(recEntity);
            Reset();
        }

        /// <summary> 重置标志等数据 </summary>
        private void Reset()
        {
            try
            {
                frameStatu = AnalyFrameStatu.None;
                // For example, with offset 5 and 12 buffered bytes, the first 5 are removed and
                // the remaining 7 begin the next frame.
                if (offset < aBuf.Count())
                {
                    aBuf.RemoveRange(0, offset);
                }
                else
                {
                    aBuf.Clear();
                }
                offset = 0;
            }
            catch (Exception e)
            {
            }
        }

    }
}
