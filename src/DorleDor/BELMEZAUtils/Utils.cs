/*
 * Static helpers for packing values into byte arrays and reading them back, converting
 * zero-terminated byte strings, and small numeric and time formatting. The ValueToArray overloads
 * write in BitConverter's platform byte order and advance the caller's ref offset by the bytes
 * written, so successive calls lay fields end to end, as ManageCMD does when building frames. The
 * reading helpers take a start index and expect the requested bytes to be present. The string
 * helpers cut text at the first zero and default to ASCII when no encoding is given.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DorleDor.BELMEZAUtils
{
    public class Utils
    {
        // 数值转数组
        /// <summary> 数值转数组</summary>
        public static void ValueToArray(byte[] dstArray, byte value, ref int offset)
        {
            // Throws IndexOutOfRangeException when offset is past the end; offset is then left
            // unchanged.
            dstArray[offset] = value;
            offset += 1;
        }

        public static void ValueToArray(byte[] dstArray, UInt16 value, ref int offset)
        {
            // BlockCopy throws ArgumentException when fewer than 2 bytes remain after offset.
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, dstArray, offset, 2);
            offset += 2;
        }

        public static void ValueToArray(byte[] dstArray, Int16 value, ref int offset)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, dstArray, offset, 2);
            offset += 2;
        }

        public static void ValueToArray(byte[] dstArray, UInt32 value, ref int offset)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, dstArray, offset, 4);
            offset += 4;
        }

        public static void ValueToArray(byte[] dstArray, Int32 value, ref int offset)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, dstArray, offset, 4);
            offset += 4;
        }

        public static void ValueToArray(byte[] dstArray, UInt64 value, ref int offset)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, dstArray, offset, 8);
            offset += 8;
        }

        public static void ValueToArray(byte[] dstArray, byte[] value, ref int offset)
        {
            Buffer.BlockCopy(value, 0, dstArray, offset, value.Length);
            offset += value.Length;
        }

        public static void ValueToArray(byte[] dstArray, byte[] value, ref UInt32 offset)
        {
            // Convert.ToInt32 throws OverflowException for offsets above int.MaxValue.
            System.Buffer.BlockCopy(value, 0, dstArray, Convert.ToInt32(offset), value.Length);
            offset += Convert.ToUInt32(value.Length);
        }

        /// <summary>
        /// Writes value.Length bytes but advances by fixOffset, giving fixed-width slots. A 3-byte
        /// value with fixOffset 8 moves the offset by 8 and leaves slot bytes 3 to 7 as they were.
        /// A fixOffset smaller than the length makes the next write overlap.
        /// </summary>
        public static void ValueToArray(byte[] dstArray, byte[] value, int fixOffset, ref int offset)
        {
            Buffer.BlockCopy(value, 0, dstArray, offset, value.Length);
            offset += fixOffset;
        }


        public static byte[] GetSubArray(byte[] srcArray, int start, int size)
        {
            byte[] dataArr = new byte[size];
            // start + size must lie within srcArray, or BlockCopy throws.
            Buffer.BlockCopy(srcArray, start, dataArr, 0, size);
            return dataArr;
        }

        /// <summary>
        /// 数组转字符串
        /// </summary>
        /// <param name="src">数组支持v</param>
        /// <param name="startIndex">起始位置</param>
        /// <param name="size">大小</param>
        /// <returns></returns>
        public static string ByteArrayToString(byte[] src, int startIndex, int size)
        {
            // Truncates at the first zero byte: [0x41, 0x42, 0x00, 0x43] with size 4 decodes only
            // 2 bytes. Encoding.Default depends on the runtime the code runs on.
            for (int i = 0; i < size; i++)
            {
                if (src[startIndex + i] == 0)
                {
                    size = i;
                    break;
                }
            }

            return Encoding.Default.GetString(src, startIndex, size);
        }


        /// <summary>数组转UInt16</summary>
        public static UInt16 ByteArrayToUInt16(byte[] src, int startIndex)
        {
            byte[] dataArr = new Byte[2];
            // startIndex + 2 must lie within src; the result uses the platform byte order.
            Buffer.BlockCopy(src, startIndex, dataArr, 0, 2);
            return BitConverter.ToUInt16(dataArr, 0);
        }

        /// <summary>数组转UInt32</summary>
        public static UInt32 ByteArrayToUInt32(byte[] src, int startIndex)
        {
            byte[] dataArr = new Byte[4];
            Buffer.BlockCopy(src, startIndex, dataArr, 0, 4);
            return BitConverter.ToUInt32(dataArr, 0);
        }


        /// <summary>数组转Int32</summary>
        public static Int32 ByteArrayToInt32(byte[] src, int startIndex)
        {
            // Reads directly from src with the same byte order; startIndex + 4 must lie within
            // src.
            return BitConverter.ToInt32(src, startIndex);
        }

        /// <summary>数组转UInt64</summary>
        public static UInt64 ByteArrayToUInt64(byte[] src, int startIndex)
        {
            byte[] dataArr = new Byte[8];
            Buffer.BlockCopy(src, startIndex, dataArr, 0, 8);
            return BitConverter.ToUInt64(dataArr, 0);
        }

        /// <summary>数组转In64</summary>
        public static Int64 ByteArrayToInt64(byte[] src, int startIndex)
        {
            return BitConverter.ToInt64(src, startIndex);
        }


        /// <summary>超时判断</summary>
        /// <param name="dt">时间起点</param>
        /// <param name="timeout">超时时长(ms)</param>
        /// <returns></returns>
        public static bool IsTimeOut(DateTime dt, int timeout)
        {
            // Strictly greater, so exactly timeout milliseconds is not yet a timeout.
            return (DateTime.Now - dt).TotalMilliseconds > timeout;
        }

        /// <summary>
        /// 字节数组转字符串，数组末尾可能为00
        /// </summary>
        public static string ByteArrayToString(byte[] bytes, Encoding encoding = null)
        {
            // Unlike the overload above, this decodes the whole array first and then cuts at the
            // first '\0' character.
            if (bytes == null)
                throw new ArgumentNullException("bytes", "byte 数组不能为 null");

            encoding ??= Encoding.ASCII; // 如果没有提供编码方式，默认使用 ASCII

            // 转换为字符串
            string text = encoding.GetString(bytes);

            // 注意，在某些变体字符集中可能需要转换端序或进行BOM的处理
            // 这里我们简化了对'\0'的识别
            // UTF-8 下 '\0' 也不常用，但是传统 C 字符串经常使用 \0 来判断结尾
            int nullIndex = text.IndexOf('\0');
            if (nullIndex < 0)
            {
                // 没有找到结尾标志直接返回
                return text;
            }

            // 否则截取到第一个 \0 的位置
            return text.Substring(0, nullIndex);
        }


        /// <summary>
        /// The result is always exactly len bytes, with at most len - 1 copied, so the last byte is
        /// always zero. "ABCDE" with len 4 gives 'A', 'B', 'C', 0. With len 0, copyLen becomes -1
        /// and BlockCopy throws.
        /// </summary>
        public static byte[] PackStr(string str, int len, Encoding? encod = null)
        {
            // 创建指定长度的字节数组并初始化为 0
            byte[] bytes = new byte[len];

            // 判断编码，若未传入则默认 ASCII
            encod ??= Encoding.ASCII;

            // 将字符串转换为字节数组
            byte[] originalBytes = encod.GetBytes(str);

            // 获取字符串字节数组的实际长度
            int copyLen = originalBytes.Length;

            // 如果字符串字节长度大于 len 则截断（保留末尾\0）
            if (copyLen >= len)
            {
                copyLen = len - 1; // 保证最后一位保留\0或末尾为补0
            }

            // 将字符串字节数组的内容复制到目标数组
            Buffer.BlockCopy(originalBytes, 0, bytes, 0, copyLen);

            // 返回生成的字节数组
            return bytes;
        }




        /// <summary>
        /// 获取字符串包转字节数组后的长度
        /// </summary>
        public static int GetStrBufLen(string str, Encoding? encod = null)
        {
            // A null string gives 0 rather than an exception.
            if (str == null)
                return 0;

            encod ??= Encoding.ASCII; // 默认使用 ASCII 编码
            return encod.GetBytes(str).Length;
        }

        public static string ByteToHexStrLow(byte[] by)
        {
            StringBuilder sb = new StringBuilder();

            // Each byte becomes a leading space plus two uppercase hex digits, so { 0x0A, 0xFF }
            // gives " 0A FF".
            for (int i = 0; i < by.Length; i++)
            {
                sb.Append(" ");
                sb.Append(by[i].ToString("X2"));
            }
            return sb.ToString();

        }

        /// <summary>
        /// Returns 10 raised to pow; a negative pow gives a fraction, such as -1 giving 0.1.
        /// </summary>
        public static double GetPow(int pow)
        {
            //获取整数倍数  2 为 100
            return Math.Pow(10, pow);
        }

        /// <summary>
        /// 动态计算浮点数误差/最小精度
        /// 如 2 为 0.01
        /// </summary>
        public static float GetMinScale(int pow)
        {
            // The reciprocal of 10^pow as a float, so 3 gives 0.001.
            return Convert.ToSingle(1 / GetPow(pow));
        }


        //获取标准小数点格式化字符串
        public static string GetStrFormat(int pow)
        {
            // 2 gives "0.00"; a negative pow gives "0." because the loop never runs.
            if (pow == 0)
            {
                return "0";
            }
            string format = "0.";
            for (int i = 0; i < pow; i++)
            {
                format = format + "0";
            }
            return format;
        }

        /// <summary>
        /// 处理手机非系统进程导致的 Task.Delay 误差问题
        /// </summary>
        public static async Task PreciseDelay(int milliseconds)
        {
            // 创建 TaskCompletionSource 来包装回调完成状态
            var tcs = new TaskCompletionSource<bool>();

            // 创建系统定时器，精确延迟
            using (var waitHandle = new AutoResetEvent(false))
            {
                // 注册定时回调
                ThreadPool.RegisterWaitForSingleObject(
                    waitHandle,
                    (_, __) => tcs.TrySetResult(true),
                    null,
                    milliseconds,
                    true); // executeOnlyOnce = true

                // 等待直到定时器触发
                await tcs.Task;
            }
        }

        /// <summary>
        /// 获取系统时间
        /// </summary>
        public static int GetTimeSpan()
        {
            // Milliseconds since local midnight; the largest value, 86,399,999, fits in an int.
            DateTime now = DateTime.Now; //获取当前系统时间
            DateTime targetTime = now.Date; //模拟系统内部启动时间
            return Convert.ToInt32((now - targetTime).TotalMilliseconds);
        }


        /// <summary>
        /// 格式化秒数，即将正常秒显示为  HH:mm:ss
        /// </summary>
        public static string FormatSecondsToTime(int totalSeconds)
        {
            // The "hh" format shows only the hours part, so whole days are dropped: 90061 seconds
            // (1 day, 1 h, 1 min, 1 s) prints "01:01:01".
            TimeSpan timeSpan = TimeSpan.FromSeconds(totalSeconds);
            return timeSpan.ToString(@"hh\:mm\:ss");
        }

    }
}
