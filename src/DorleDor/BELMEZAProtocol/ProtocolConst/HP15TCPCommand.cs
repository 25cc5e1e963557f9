namespace DorleDor.BELMEZAProtocol.ProtocolConst
{
    /// <summary>
    /// Function codes run 0xA0 to 0xAA with no gaps. Each Set code is followed by its Get code:
    /// 0xA3/0xA4, 0xA6/0xA7, 0xA8/0xA9. The values match HP20TCPCommand, so a function byte alone
    /// cannot tell which class it belongs to.
    /// </summary>
    public static class HP15TCPCommand
    {
        /// <summary>
        /// 注册-设备
        /// </summary>
        public const byte Function_Register = 0xA0;

        /// <summary>
        /// 注册-App
        /// </summary>
        public const byte Function_Conn = 0xA1;

        /// <summary>
        /// 版本
        /// </summary>
        public const byte Function_Ver = 0xA2;

        /// <summary>
        /// 设置-恒温焊
        /// </summary>
        public const byte Function_Thermostat_Set = 0xA3;

        /// <summary>
        /// 获取-恒温焊
        /// </summary>
        public const byte Function_Thermostat_Get = 0xA4;

        /// <summary>
        /// 加热
        /// </summary>
        public const byte Function_Heat = 0xA5;

        /// <summary>
        /// 设置-回流焊
        /// </summary>
        public const byte Function_Reflow_Set = 0xA6;

        /// <summary>
        /// 获取-回流焊
        /// </summary>
        public const byte Function_Reflow_Get = 0xA7;

        /// <summary>
        /// 设置-蓝牙名称
        /// </summary>
        public const byte Function_BleName_Set = 0xA8;

        /// <summary>
        /// 获取-蓝牙名称
        /// </summary>
        public const byte Function_BleName_Get = 0xA9;

        /// <summary>
        /// 获取-实时温度
        /// </summary>
        public const byte Function_Real_Get = 0xAA;
    }
}
