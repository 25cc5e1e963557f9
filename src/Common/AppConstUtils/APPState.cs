namespace TELTAFEN.APPConstUtils
{
    /// <summary>
    /// Backed by int, so APPState_ERROR's 0xFFFF is 65535, not a ushort maximum.
    /// </summary>
    public enum APPState
    {
        /// <summary>
        /// 发送准备
        /// 当试图发送命令时, 如果可以正常发送, 会报 ERR_OK
        /// 前提是控件状态正常, 没有数据发送中等情况
        /// </summary>
        APPState_OK = 0x00,

        /// <summary>
        /// 发送准备失败
        /// 表示控件发送数据期间, 当前状态不可以进行发送数据
        /// 如果发生这种情况, 命令将会丢弃, 不会执行
        /// 但是消息将会继续处理从设备的响应
        /// </summary>
        APPState_SendCMD_Err = 0x01,

        /// <summary>
        /// 命令超时
        /// 超过一定时间
        /// </summary>
        APPState_CMD_TimeOut = 0x02,

        /// <summary>
        /// 命令返回
        /// 返回值和预期值不符合
        /// </summary>
        APPState_CMD_RetValERR = 0x03,

        /// <summary>
        /// Has no explicit value, so it is 0x04. The members below follow as 0x05 to 0x08, and
        /// inserting a member here renumbers all of them.
        /// </summary>
        APPState_CMD_HeartWaitERR,

        /// <summary>
        /// 上位机错误，释放掉内部资源
        /// </summary>
        APPState_Server_Err,

        /// <summary>
        /// 蓝牙消息发送错误
        /// </summary>
        APPState_BLE_Send_Err,

        /// <summary>
        /// 蓝牙消息发送超时
        /// </summary>
        APPState_BLE_Send_TimeOut,

        /// <summary>
        /// 等待同指令重发
        /// </summary>
        APPState_CMD_WaitRepeat,

        /// <summary>
        /// 没有开始执行
        /// </summary>
        APPState_ERROR = 0xFFFF
    }
}
