namespace TELTAFEN.ViewModels
{
    /// <summary>
    /// Values are implicit from 0 in declaration order, so reordering members changes each one's
    /// number.
    /// </summary>
    public enum InterfaceStatusEnum
    {
        /// <summary>
        /// 主界面
        /// </summary>
        MainInterface,
        /// <summary>
        /// 回流焊
        /// </summary>
        ReflowSolderingInterface,
        /// <summary>
        /// 恒温焊
        /// </summary>
        ConstantTemperatureHeatingInterface,
        /// <summary>
        /// 设置界面
        /// </summary>
        SettingsInterface,
        /// <summary>
        /// 信息界面
        /// </summary>
        InformationInterface
    }
}
