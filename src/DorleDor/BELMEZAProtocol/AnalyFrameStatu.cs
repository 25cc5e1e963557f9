namespace DorleDor.BELMEZAProtocol
{
    /// <summary>
    /// Values are implicit and run from 0 (None) to 7 (Check) in declaration order. Inserting a
    /// member renumbers every member after it.
    /// </summary>
    internal enum AnalyFrameStatu
    {
        /// <summary>
        /// 未开始解析
        /// </summary>
        None = 0,

        /// <summary>
        /// 解析帧头
        /// </summary>
        Start,

        /// <summary>
        /// 解析设备位置
        /// </summary>
        DevIndex,

        /// <summary>
        /// 解析设备
        /// </summary>
        Dev,

        /// <summary>
        /// 解析功能码
        /// </summary>
        FrameFunction,

        /// <summary>
        /// 解析帧长
        /// </summary>
        DataLenght,

        /// <summary>
        /// 解析帧数据
        /// </summary>
        Data,

        /// <summary>
        /// 解析校验
        /// </summary>
        Check
    }
}
