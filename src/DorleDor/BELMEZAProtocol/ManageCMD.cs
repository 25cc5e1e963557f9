/*
 * Sends command frames through a TCP client and matches each reply to the caller waiting for it.
 * It also runs one background loop that executes queued jobs one at a time.
 * SendCMDWaitResultWithFrame serializes the shared send entity under a lock and registers a
 * completion source keyed by (device index, function code). It then sends and waits until
 * ReceFrame completes that source or the timeout elapses. ReceFrame also records the latest frame
 * per device index for GetLastReceivedFrame. Jobs reach the loop in two ways. AddFuncToTaskTail
 * queues only while HeartFlag is on and the loop is idle. AddFuncToTask switches HeartFlag off,
 * waits for the loop to drain and then queues; ContinueHeart turns queuing through
 * AddFuncToTaskTail back on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using TELTAFEN.APPConstUtils;
using TELTAFEN.ATKTCP;
using System.Threading;


using DorleDor.BELMEZAUtils;
namespace DorleDor.BELMEZAProtocol
{
    public class ManageCMD
    {

        //用于返回的帧
        private FrameEntity sendEntity;
        private FrameEntity recEntity;




        private int minLen = 6;
        private int timeout = 1000;
        private int time_delay = 10;
        private int heart_time_delay = 3000;
        private APPState state = APPState.APPState_OK;
        /// <summary>
        /// Guards sendEntity while it is filled and turned into bytes, since several callers can
        /// send at the same time.
        /// </summary>
        private readonly object sendLock = new object();
        /// <summary>
        /// 发送帧协议
        /// </summary>
        public FrameEntity SendEntity
        {
            get { return sendEntity; }
            set { sendEntity = value; }
        } 
        DateTime dt = DateTime.Now;
        bool heartFlag = true;

        public bool HeartFlag
        {
            get { return heartFlag; }
            set { heartFlag = value; }
        }


        /// <summary>
        /// A default CancellationToken cannot be cancelled, so sends passed this token are not
        /// cancelled through it.
        /// </summary>
        private CancellationToken _cts;  //上层操作取消
        private ManageTCPClient tcpClient;

        /// <summary>
        /// Holds the most recent reply per device index, overwritten on every received frame.
        /// </summary>
        private readonly ConcurrentDictionary<byte, FrameEntity> _lastFrameDict = new ConcurrentDictionary<byte, FrameEntity>();
        /// <summary>
        /// Allows at most one waiting caller per (device index, function code) pair; a second send
        /// for the same pair is refused while the first waits.
        /// </summary>
        private readonly ConcurrentDictionary<(byte devIndex, byte frameFunction), TaskCompletionSource<FrameEntity>> _pendingDict = new ConcurrentDictionary<(byte devIndex, byte frameFunction), TaskCompletionSource<FrameEntity>>();

        public ManageTCPClient TcpClient
        {
            get { return tcpClient; }
            set { tcpClient = value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ManageCMD()
        {

            _cts = new CancellationToken(); 
            sendEntity = new FrameEntity();
            recEntity = new FrameEntity();
            // The job loop starts at construction and runs until _taskCts is cancelled.
            StartBackgroundTask();
        }
        public virtual void ReceFrame(FrameEntity frame)
        {
            // The frame is copied because the parser reuses one entity object for every frame; the
            // Data array itself is shared, not copied.
            recEntity = new FrameEntity(frame);
            _lastFrameDict[recEntity.DevIndex] = recEntity;

            byte funcCode = frame.FrameFunction;
            byte devIndex = frame.DevIndex;

            var key = (devIndex, funcCode);

            // A reply with no waiter is only stored in _lastFrameDict. TrySetResult on an already
            // completed source does nothing.
            if (_pendingDict.TryGetValue(key, out var tcs))
            {
                // 匹配到，返回结果
                tcs.TrySetResult(recEntity);


            }
        }
        #region 命令代码
        /// <summary> 普通命令通用发送代码</summary>
        public async Task<(APPState, FrameEntity)> SendCMDWaitResultWithFrame(byte devindex, byte cmd, byte[] data, int timeout)
        {


            byte[] cmdBuf;
            // The lock covers only building the bytes; cmdBuf is a fresh array, so sendEntity may
            // be overwritten by another caller once the lock is released.
            lock (sendLock) // the heartbeats of several devices and the pages send at once
            {
            sendEntity.Flag = 0xEF;
            sendEntity.DevIndex = devindex;
            sendEntity.Dev = 0xffff;
            sendEntity.FrameFunction = cmd;
            // Convert.ToUInt16 throws OverflowException for more than 65535 data bytes.
            sendEntity.DataLenght = Convert.ToUInt16(data.Length);
            sendEntity.Data = data;
            sendEntity.SetCheck();
            cmdBuf = ConvertFrameEntityToBytes();
            }

            // RunContinuationsAsynchronously keeps this method's continuation from running inline
            // on the thread that calls ReceFrame.
            var tcs = new TaskCompletionSource<FrameEntity>(TaskCreationOptions.RunContinuationsAsynchronously);
            var key = (devindex, cmd);

            if (!_pendingDict.TryAdd(key, tcs))
            {
                // 已经有 pending 的命令（重复发送）
                return (APPState.APPState_CMD_WaitRepeat, null);
            }

            // SendCMD reports success without sending when tcpClient is null, so such a call
            // normally ends in a timeout.
            if (!await SendCMD(cmdBuf))
            {
                _pendingDict.TryRemove(key, out _);
                return (APPState.APPState_SendCMD_Err, null);
            }

            // 等待接收或者超时
            var timeoutTask = Task.Delay(timeout);
            var completedTask = await Task.WhenAny(tcs.Task, timeoutTask);

            // The key is removed before the result is read, so a reply arriving after the timeout
            // finds no waiter and only updates _lastFrameDict.
            _pendingDict.TryRemove(key, out _);  // 不管成功失败都清除

            if (completedTask == timeoutTask)
            {
                // 超时处理
                return (APPState.APPState_CMD_TimeOut, null);
            }
            FrameEntity recvFrame = tcs.Task.Result;
            // The reply's Dev word carries a status. 0xFFFF means success, and any value other
            // than 0xFFFF, 1 or 2 maps to APPState_CMD_RetValERR.
            if (recvFrame.Dev == 0xffff)
            {
                return (APPState.APPState_OK, recvFrame);
            }
            else if (recvFrame.Dev == 0x0001)  //蓝牙发送异常
            {
                return (APPState.APPState_BLE_Send_Err, recvFrame);
            }
            else if (recvFrame.Dev == 0x0002) //蓝牙发送超时
            {
                return (APPState.APPState_BLE_Send_TimeOut, recvFrame);
            }
            else
            {
                return (APPState.APPState_CMD_RetValERR, recvFrame);
            }
        }



        #region 数据转换
        private byte[] ConvertFrameEntityToBytes()
        {
            // Size is data + 8: flag 1, index 1, dev 2, function 1, length 2, and check 1. For
            // example, 3 data bytes give an 11-byte buffer.
            byte[] cmdBuffer = new byte[sendEntity.DataLenght + 8];
            int offset = 0;
            Utils.ValueToArray(cmdBuffer, sendEntity.Flag, ref offset);
            Utils.ValueToArray(cmdBuffer, sendEntity.DevIndex, ref offset);
            Utils.ValueToArray(cmdBuffer, sendEntity.Dev, ref offset);
            Utils.ValueToArray(cmdBuffer, sendEntity.FrameFunction, ref offset);
            Utils.ValueToArray(cmdBuffer, sendEntity.DataLenght, ref offset);
            Utils.ValueToArray(cmdBuffer, sendEntity.Data, ref offset);
            // The check is computed over the same fields written above, so the final byte makes
            // the whole buffer sum to 0 mod 256.
            sendEntity.SetCheck();
            Utils.ValueToArray(cmdBuffer, sendEntity.Check, ref offset);
            return cmdBuffer;
        }

        #endregion

        #region 基础代码 - 发送命令
        private async Task<bool> SendCMD(byte[] cmdBuf)
        {
            try
            {
                if (tcpClient != null)
                {
                    await tcpClient.SendAsync(cmdBuf, _cts);
                }
                return true;

            }
            catch (Exception ex)
            {
                return false;
            }
        }





        #endregion
        #endregion


        /// <summary>
        /// Cancelling this source is the only thing that stops the background loop.
        /// </summary>
        private CancellationTokenSource _taskCts = new CancellationTokenSource();
        private readonly ConcurrentQueue<Func<Task<APPState>>> _taskQueue = new ConcurrentQueue<Func<Task<APPState>>>();

        /// <summary>
        /// 同步执行
        /// </summary>
        private readonly SemaphoreSlim _taskSemaphore = new SemaphoreSlim(1, 1);

        private        Task _backgroundTask;


        /// <summary>
        /// True while a dequeued job is running. AddFuncToTaskTail and StopHeart read it to treat
        /// the loop as busy even when the queue is empty.
        /// </summary>
        bool taskFlag = false;
        void StartBackgroundTask()
        {
            // Polls the queue every millisecond when it is empty. Job exceptions are swallowed and
            // the returned APPState is discarded.
            _backgroundTask = Task.Run(async () =>
            {
                while (!_taskCts.IsCancellationRequested)
                {
                    //看下需不需要执行
                    if (_taskQueue.TryDequeue(out var sendfunc))
                    {
                        taskFlag = true;
                        await _taskSemaphore.WaitAsync();
                        try
                        {
                            await sendfunc();

                        }
                        catch (Exception e)
                        {

                        }
                        finally
                        {
                            _taskSemaphore.Release();
                            taskFlag = false;
                        }
                    }
                    else
                    {
                        // Delay with the token throws once cancellation is requested, which ends
                        // the loop task as cancelled.
                        await Task.Delay(1, _taskCts.Token);
                    }
                }
            }, _taskCts.Token);
        }



        /// <summary>
        /// Drops the job when HeartFlag is off, when anything is already queued, or when a job is
        /// running, so at most one such job is ever pending.
        /// </summary>
        public async Task AddFuncToTaskTail(Func<Task<APPState>> func)
        {

            if (!HeartFlag)
            {
                return;
            }

            if (_taskQueue.Count > 0 || taskFlag)
            {
                return;
            }

            _taskQueue.Enqueue(async () =>
            {
                return await func();
            });
        }


        /// <summary>
        /// 往队列中添加功能，即往任务队列中正式添加
        /// </summary>
        public async Task AddFuncToTask(Func<Task<APPState>> func)
        {
            // Once StopHeart returns the loop is idle, and HeartFlag stays off after this job is
            // queued until ContinueHeart is called.
            await StopHeart();
            _taskQueue.Enqueue(async () =>
            {
                return await func();
            });
        }
        public async Task StopHeart()
        {
            HeartFlag = false;

            // Polls every 30 ms. If other callers keep adding jobs, this keeps waiting until the
            // queue is empty and no job is running.
            while (_taskQueue.Count > 0 || taskFlag)
            {
                await Task.Delay(30); // 略大于心跳的 delay 时间
                await Task.Yield();   // 让出线程给其他可能正在执行的任务
            }
        }

        public void ContinueHeart()
        {
            HeartFlag = true;
        }

        private void ClearRecEntity()
        {
            // Only the function code is reset to 0xFF; the other fields keep their values.
            recEntity.FrameFunction = 0xff;
        }

        /// <summary>
        /// Returns null when no frame has yet been received from that device index.
        /// </summary>
        public FrameEntity GetLastReceivedFrame(byte devIndex)
        {
            if (_lastFrameDict.TryGetValue(devIndex, out var frame))
                return frame;
            return null;
        }
    }
}
