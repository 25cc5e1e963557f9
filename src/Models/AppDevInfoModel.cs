/*
 * Carries one device's uuid, name, sequence number and type code as a plain mutable object. It
 * raises no change notification, and the four-argument constructor stores its inputs without any
 * checks, nulls included.
 */
using TELTAFEN.APPConstUtils;
using System;

namespace TELTAFEN.Models
{
    //从扫描界面传递到主界面的设备对象
    public class AppDevInfoModel
    {
        private string uuid = "0000";
        private string name = "Null";
        private int index = 0;
        private UInt16 devType;


        /// <summary>
        /// 设备的uuid
        /// </summary>
        public string Uuid { get => uuid; set => uuid = value; }
        /// <summary>
        /// 设备的序号
        /// </summary>
        public int Index { get => index; set => index = value; }
        /// <summary>
        /// 设备的类型
        /// </summary>
        public UInt16 DevType { get => devType; set => devType = value; }
        /// <summary>
        ///  设备的名字
        /// </summary>
        public string Name { get => name; set => name = value; }

        public AppDevInfoModel()
        {
            // Only this constructor sets the type to 0xFFFF; otherwise the field would keep its
            // default 0. Uuid, name and index keep their initializer values.
            this.devType = 0xFFFF;
        }
        
        public AppDevInfoModel(string uuid,string name, int index, UInt16 devType)
        {
            this.uuid = uuid;
            this.index = index;
            this.devType = devType;
            this.name = name;
        }

        
    }
}
