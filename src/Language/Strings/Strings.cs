/*
 * Supplies the app's user-facing text as static read-only properties, each returning one of three
 * translations. Each getter builds a fresh three-element array on every read and indexes it with
 * LanguageType, which forwards LanguageHelper.language; position 0 holds simplified Chinese, 1
 * English and 2 traditional Chinese. Because nothing is cached, the first read after the language
 * index changes already returns the new text. No change notification is raised here, however, so
 * views must read the values again themselves. Any index other than 0, 1 or 2 makes every getter
 * throw IndexOutOfRangeException.
 */
using TELTAFEN.BELMEZALanguage;

namespace Strings
{
    /// <summary>
    /// The class is static and stateless: every member depends only on LanguageType, so it needs no
    /// instance and no initialization order.
    /// </summary>
    public static class Strings
    {

        /// <summary>
        /// This is re-evaluated on each access rather than stored, which is what lets every
        /// property below follow the current language without a reload.
        /// </summary>
        public static int LanguageType => LanguageHelper.language;

        public static string Language
        {
            get
            {
                // This pattern repeats in every property of the class. The array must keep exactly
                // three entries, ordered simplified Chinese, English, traditional Chinese, because
                // LanguageType selects by position. For example, with LanguageType 1 this getter
                // returns "Language", and with 2 it returns the traditional entry.
                string[] str = new string[]
                {
                    "语言设置", "Language", "語言設置"
                };
                return str[LanguageType];
            }

        }
        /// <summary>
        /// UpdateOnline and AboutUs are plain labels; neither of them triggers an action.
        /// </summary>
        public static string UpdateOnline
        {
            get
            {
                string[] str = new string[]
                {
                    "在线更新", "Update Online", "線上更新"
                };
                return str[LanguageType];
            }

        }

        public static string AboutUs
        {
            get
            {
                string[] str = new string[]
                {
                    "关于我们", "About Us", "關於我們"
                };
                return str[LanguageType];
            }

        }
        /// <summary>
        /// The language names are themselves translated, so the option list appears in the current
        /// language. LanguageZh has the same text at positions 0 and 2.
        /// </summary>
        public static string LanguageZh
        {
            get
            {
                string[] str = new string[]
                {
                    "中文", "Chinese", "中文"
                };
                return str[LanguageType];
            }

        }

        /// <summary>
        /// Unlike the Chinese variants, the English entry here names the language rather than the
        /// script.
        /// </summary>
        public static string LanguageEn
        {
            get
            {
                string[] str = new string[]
               {
                    "英文", "English", "英文"
               };
                return str[LanguageType];
            }
        }



        /// <summary>
        /// This names the language held at index 2 of every array in this class.
        /// </summary>
        public static string LanguageZhx
        {
            get
            {
                string[] str = new string[]
                {
                    "中文繁体", "Traditional Chinese", "中文繁體"
                };
                return str[LanguageType];
            }
        }




        /// <summary>
        /// Manage, HistoryLog and Delete are short labels, so the entries at 0 and 2 can coincide,
        /// as they do for Manage.
        /// </summary>
        public static string Manage
        {
            get
            {
                string[] str = new string[]
                {
                    "管理", "Manage", "管理"
                };
                return str[LanguageType];
            }
        }

        public static string HistoryLog
        {
            get
            {
                string[] str = new string[]
                {
                     "历史记录", "History Log", "歷史記錄"
                };
                return str[LanguageType];
            }
        }

        public static string Delete
        {
            get
            {
                string[] str = new string[]
                {
                     "删除", "Delete", "刪除"
                };
                return str[LanguageType];
            }
        }


        /// <summary>
        /// The English entries of these device titles carry only the model code, while both Chinese
        /// entries add a device-type word. Title lengths therefore differ noticeably between
        /// languages.
        /// </summary>
        public static string Hp15Title
        {
            get
            {
                string[] str = new string[]
                {
                     "hp15加热台", "HP15", "hp15加熱臺"
                };
                return str[LanguageType];
            }
        }

        public static string DM40Title
        {
            get
            {
                string[] str = new string[]
                {
                     "DM40万用表", "DM40", "DM40萬用表"
                };
                return str[LanguageType];
            }
        }

        public static string ND1Title
        {
            get
            {
                string[] str = new string[]
                {
                     "ND1核辐射检测仪", "ND1", "ND1核輻射檢測儀"
                };
                return str[LanguageType];
            }
        }








        /// <summary>
        /// This help text spans several lines: \n splits them, and the two-space indents under the
        /// menu line appear only in the Chinese entries, so the English version shows its menu
        /// items flush left. The search path is written lower-case in the Chinese entries and
        /// capitalised in English. Nothing here formats the text; it is returned as written.
        /// </summary>
        public static string TipDelExport
        {
            get
            {
                string[] str = new string[]
                {
                     "单击文件名查看数据信息\n长按文件名弹出菜单选项\n  删除数据：删除数据文件\n  导出数据：将数据导出到手机文件系统，导出后可在文件系统，搜索torravo/DM40，查找相关文件",
                     "Click the file name to view the data information\nLong press the file name to pop up the menu options\nDelete data: delete the data file\nExport data: export the data to the mobile phone file system. After exporting, you can search for Torravo/DM40 in the file system to find related files",
                     "單擊文件名查看數據信息\n長按文件名彈出菜單選項\n  刪除數據：刪除數據文件\n  導出數據：將數據導出到手機文件系統，導出後可在文件系統，搜索torravo/DM40，查找相關文件"
                };
                return str[LanguageType];
            }
        }

        /// <summary>
        /// DelData and ExportData are the two menu items that TipDelExport describes; keep their
        /// wording in step with that text.
        /// </summary>
        public static string DelData
        {
            get
            {
                string[] str = new string[]
                {
                     "删除数据", "Delete Data", "刪除數據"
                };
                return str[LanguageType];
            }
        }

        public static string ExportData
        {
            get
            {
                string[] str = new string[]
                {
                     "导出数据", "Export Data", "導出數據"
                };
                return str[LanguageType];
            }
        }






        public static string FunSel
        {
            get
            {
                string[] str = new string[]
                {
                     "功能选择", "Function Select", "功能選擇"
                };
                return str[LanguageType];
            }
        }


        /// <summary>
        /// TipTitle is a generic caption whose Chinese entries at 0 and 2 are identical.
        /// </summary>
        public static string TipTitle
        {
            get
            {
                string[] str = new string[]
                {
                     "提示", "Tip", "提示"
                };
                return str[LanguageType];
            }
        }


        /// <summary>
        /// These are section headings for the DM40 measurement settings. The property spelled
        /// DM40RessistanceMeasurement must be referenced by that exact name.
        /// </summary>
        public static string DM40CurrentMeasurement
        {
            get
            {
                string[] str = new string[]
                {
                     "电流测量设置", "Current Measurement", "電流測量設置"
                };
                return str[LanguageType];
            }
        }


        public static string DM40VoltageMeasurement
        {
            get
            {
                string[] str = new string[]
                {
                     "电压测量设置", "Voltage Measurement", "電壓測量設置"
                };
                return str[LanguageType];
            }
        }

        public static string DM40RessistanceMeasurement
        {
            get
            {
                string[] str = new string[]
                {
                      "电阻测量设置", "Resistance Measurement", "電阻測量設置"
                };
                return str[LanguageType];
            }
        }

        /// <summary>
        /// Every entry here is built around the model name and the mode code, which stay the same
        /// in all three languages.
        /// </summary>
        public static string DM40TIP_NOT_ACDC
        {
            get
            {
                string[] str = new string[]
                {
                      "DM40A不支持AC+DC", "DM40A does not support AC+DC", "DM40A不支持AC+DC"
                };
                return str[LanguageType];
            }
        }


        /// <summary>
        /// DM40_R_OnLine and DM40_R_OffLine form a pair of opposing choices, so their translations
        /// should stay parallel.
        /// </summary>
        public static string DM40_R_OnLine
        {
            get
            {
                string[] str = new string[]
                {
                      "在线测量", "Online", "在線測量"
                };
                return str[LanguageType];
            }
        }


        public static string DM40_R_OffLine
        {
            get
            {
                string[] str = new string[]
                {
                      "离线测量", "Offline", "離線測量"
                };
                return str[LanguageType];
            }
        }


        /// <summary>
        /// Tip_OK and Tip_Cancel are generic confirm and cancel captions. ND1_Close further down
        /// has its own separate text.
        /// </summary>
        public static string Tip_OK
        {
            get
            {
                string[] str = new string[]
                {
                      "确定", "OK", "確定"
                };
                return str[LanguageType];
            }
        }


        public static string Tip_Cancel
        {
            get
            {
                string[] str = new string[]
                {
                      "取消", "Cancel", "取消"
                };
                return str[LanguageType];
            }
        }


        /// <summary>
        /// These prompts end in a full-width question mark in the Chinese entries and an ASCII one
        /// in English.
        /// </summary>
        public static string Tip_ConnBle
        {
            get
            {
                string[] str = new string[]
                {
                      "连接蓝牙设备？", "Connect Bluetooth device?", "連接藍牙設備？"
                };
                return str[LanguageType];
            }
        }


        public static string Tip_DisBle
        {
            get
            {
                string[] str = new string[]
                {
                      "断开设备连接？", "Disconnect device?", "斷開設備連接？"
                };
                return str[LanguageType];
            }
        }


        /// <summary>
        /// These progress messages end in an ASCII "..." in all three entries, including the
        /// Chinese ones.
        /// </summary>
        public static string Tip_BleConnIng
        {
            get
            {
                string[] str = new string[]
                {
                      "蓝牙连接中...", "Bluetooth connecting...", "藍牙連接中..."
                };
                return str[LanguageType];
            }
        }



        public static string Tip_BleDisIng
        {
            get
            {
                string[] str = new string[]
                {
                      "蓝牙断开中...", "Bluetooth disconnecting...", "藍牙斷開中..."
                };
                return str[LanguageType];
            }
        }


        /// <summary>
        /// The text asks the user not to click again while a task runs; returning the text does not
        /// block any input.
        /// </summary>
        public static string Tip_TaskIng
        {
            get
            {
                string[] str = new string[]
                {
                      "任务中... 勿重复点击", "Task in progress... Do not click repeatedly", "任務中... 勿重複點擊"
                };
                return str[LanguageType];
            }
        }


        /// <summary>
        /// Tip_SetFail pairs with Tip_SetOK, defined near the end of the class.
        /// </summary>
        public static string Tip_SetFail
        {
            get
            {
                string[] str = new string[]
                {
                      "设置失败", "Set failed", "設置失敗"
                };
                return str[LanguageType];
            }
        }



        /// <summary>
        /// "REL" stays untranslated in all three entries.
        /// </summary>
        public static string DM40Tip_CloseRel
        {
            get
            {
                string[] str = new string[]
                {
                      "关闭REL", "Close REL", "關閉REL"
                };
                return str[LanguageType];
            }
        }


















        /// <summary>
        /// These are measurement-function names: the run from Voltage to Capacitance lists eight
        /// functions, each with a one- or two-character Chinese form.
        /// </summary>
        public static string Voltage
        {
            get
            {
                string[] str = new string[]
                {
                      "电压", "Voltage", "電壓"
                };
                return str[LanguageType];
            }
        }



        public static string Current
        {
            get
            {
                string[] str = new string[]
                {
                      "电流", "Current", "電流"
                };
                return str[LanguageType];
            }
        }


        public static string Resistance
        {
            get
            {
                string[] str = new string[]
                {
                      "电阻", "Resistance", "電阻"
                };
                return str[LanguageType];
            }
        }

        /// <summary>
        /// The Chinese entries differ only in the script of 极/極.
        /// </summary>
        public static string Diode
        {
            get
            {
                string[] str = new string[]
                {
                      "二极管", "Diode", "二極管"
                };
                return str[LanguageType];
            }
        }

        public static string OnOff
        {
            get
            {
                string[] str = new string[]
                {
                      "通断", "On-Off", "通斷"
                };
                return str[LanguageType];
            }
        }

        public static string Frequency
        {
            get
            {
                string[] str = new string[]
                {
                      "频率", "Frequency", "頻率"
                };
                return str[LanguageType];
            }
        }

        public static string Temperature
        {
            get
            {
                string[] str = new string[]
                {
                      "温度", "Temperature", "溫度"
                };
                return str[LanguageType];
            }
        }
        public static string Capacitance
        {
            get
            {
                string[] str = new string[]
                {
                      "电容", "Capacitance", "電容"
                };
                return str[LanguageType];
            }
        }














        /// <summary>
        /// These entries form a parameter group: the ParameterSet heading, the BleName label, and
        /// SaveType with its Manual and Auto options.
        /// </summary>
        public static string ParameterSet
        {
            get
            {
                string[] str = new string[]
                {
                      "参数设置", "Parameter Set", "參數設置"
                };
                return str[LanguageType];
            }
        }
        /// <summary>
        /// This is only the fixed label text. The device's actual Bluetooth name is held in
        /// ParametersHP20.BleName, which starts out empty.
        /// </summary>
        public static string BleName
        {
            get
            {
                string[] str = new string[]
                {
                      "蓝牙名称", "Bluetooth Name", "藍牙名稱"
                };
                return str[LanguageType];
            }
        }
        public static string SaveType
        {
            get
            {
                string[] str = new string[]
                {
                      "保存类型", "Save Type", "保存類型"
                };
                return str[LanguageType];
            }
        }
        public static string Manual
        {
            get
            {
                string[] str = new string[]
                {
                      "手动", "Manual", "手動"
                };
                return str[LanguageType];
            }
        }

        public static string Auto
        {
            get
            {
                string[] str = new string[]
                {
                      "自动", "Auto", "自動"
                };
                return str[LanguageType];
            }
        }



        /// <summary>
        /// Tip_BleName_Fail and Tip_BleName_OK report the result of a name change; Tip_GetNameFail
        /// below covers reading the name.
        /// </summary>
        public static string Tip_BleName_Fail
        {
            get
            {
                string[] str = new string[]
                {
                      "蓝牙名称设置失败", "Bluetooth name set failed", "藍牙名稱設置失敗"
                };
                return str[LanguageType];
            }
        }

        public static string Tip_BleName_OK
        {
            get
            {
                string[] str = new string[]
                {
                      "蓝牙名称设置成功", "Bluetooth name set successfully", "藍牙名稱設置成功"
                };
                return str[LanguageType];
            }
        }





        /// <summary>
        /// These are the update-dialog texts: Tip_NewVer, Tip_Ver, Tip_UpdateInfo, Tip_GotoUpdate
        /// and Tip_MaxVer. The English Tip_MaxVer is shorter than its Chinese entries, which add
        /// "no update needed".
        /// </summary>
        public static string Tip_NewVer
        {
            get
            {
                string[] str = new string[]
                {
                      "发现新版本", "New version found", "發現新版本"
                };
                return str[LanguageType];
            }
        }






        public static string Tip_Ver
        {
            get
            {
                string[] str = new string[]
                {
                      "版本", "Version", "版本"
                };
                return str[LanguageType];
            }
        }








        public static string Tip_UpdateInfo
        {
            get
            {
                string[] str = new string[]
                {
                      "更新内容", "Update Info", "更新內容"
                };
                return str[LanguageType];
            }
        }





        public static string Tip_GotoUpdate
        {
            get
            {
                string[] str = new string[]
                {
                      "前往更新", "Go to Update", "前往更新"
                };
                return str[LanguageType];
            }
        }


        public static string Tip_MaxVer
        {
            get
            {
                string[] str = new string[]
                {
                      "当前为最新版本，无需更新", "Already latest version", "當前為最新版本，無需更新"
                };
                return str[LanguageType];
            }
        }








        /// <summary>
        /// ND1_RealTime and ND1_Cumulative label the two value kinds. Their Chinese entries are
        /// longer than the one-word English ones.
        /// </summary>
        public static string ND1_RealTime
        {
            get
            {
                string[] str = new string[]
                {
                      "实时累计值", "Real Time", "實時累計值"
                };
                return str[LanguageType];
            }
        }

        public static string ND1_Cumulative
        {
            get
            {
                string[] str = new string[]
                {
                      "累计存储值", "Cumulative", "累計存儲值"
                };
                return str[LanguageType];
            }
        }




        public static string ND1_MAPView
        {
            get
            {
                string[] str = new string[]
                {
                      "地图查看", "Map View", "地圖查看"
                };
                return str[LanguageType];
            }
        }




        /// <summary>
        /// This is the heading for the alarm-type choice, whose options are ND1_Alarm_Buzzer and
        /// ND1_Alarm_Shake.
        /// </summary>
        public static string ND1_AlarmType
        {
            get
            {
                string[] str = new string[]
                {
                      "报警方式", "Alarm Type", "報警方式"
                };
                return str[LanguageType];
            }
        }

        public static string ND1_Alarm_Buzzer
        {
            get
            {
                string[] str = new string[]
                {
                      "声音", "Buzzer", "聲音"
                };
                return str[LanguageType];
            }
        }



        public static string ND1_Alarm_Shake
        {
            get
            {
                string[] str = new string[]
                {
                      "震动", "Shake", "震動"
                };
                return str[LanguageType];
            }
        }



        /// <summary>
        /// These are the labels for the two alarm thresholds, matching the real-time and cumulative
        /// value kinds above.
        /// </summary>
        public static string ND1_Realtime_alarm
        {
            get
            {
                string[] str = new string[]
                {
                      "实时报警值", "Realtime Alarm", "實時報警值"
                };
                return str[LanguageType];
            }
        }

        public static string ND1_Cumulative_alarm
        {
            get
            {
                string[] str = new string[]
                {
                      "累计报警值", "Cumulative Alarm", "累計報警值"
                };
                return str[LanguageType];
            }
        }



        /// <summary>
        /// ND1_Time_Synchronization heads the pair of status texts ND1_NotSynchronized and
        /// ND1_Synchronized, whose Chinese entries are identical at 0 and 2.
        /// </summary>
        public static string ND1_Time_Synchronization
        {
            get
            {
                string[] str = new string[]
                {
                      "时间同步", "Time Synchronization", "時間同步"
                };
                return str[LanguageType];
            }
        }

        public static string ND1_NotSynchronized
        {
            get
            {
                string[] str = new string[]
                {
                      "未同步", "Not Synchronized", "未同步"
                };
                return str[LanguageType];
            }
        }


        public static string ND1_Synchronized
        {
            get
            {
                string[] str = new string[]
                {
                      "已同步", "Synchronized", "已同步"
                };
                return str[LanguageType];
            }
        }













        /// <summary>
        /// There are six severity labels from ND1_Safety to ND1_Death, rising in severity as their
        /// wording shows. The English entries are single words, while the Chinese ones are four
        /// characters each.
        /// </summary>
        public static string ND1_Safety
        {
            get
            {
                string[] str = new string[]
                {
                      "安全范围", "Safety", "安全範圍"
                };
                return str[LanguageType];
            }
        }

        public static string ND1_Warning
        {
            get
            {
                string[] str = new string[]
                {
                      "需要警惕", "Warning", "需要警惕"
                };
                return str[LanguageType];
            }
        }

        public static string ND1_Danger
        {
            get
            {
                string[] str = new string[]
                {
                      "轻度危险", "Danger", "輕度危險"
                };
                return str[LanguageType];
            }
        }

        public static string ND1_Radioactivity
        {
            get
            {
                string[] str = new string[]
                {
                      "放射性病", "Radioactivity", "放射性病"
                };
                return str[LanguageType];
            }
        }

        public static string ND1_Serious
        {
            get
            {
                string[] str = new string[]
                {
                      "严重疾病", "Serious", "嚴重疾病"
                };
                return str[LanguageType];
            }
        }
        
        public static string ND1_Death
        {
            get
            {
                string[] str = new string[]
                {
                      "急症致死", "Death", "急症致死"
                };
                return str[LanguageType];
            }
        }











        /// <summary>
        /// Tip_GetNameFail and ND1_GetAlarmFail are read-failure messages, distinct from the
        /// set-failure texts above.
        /// </summary>
        public static string Tip_GetNameFail
        {
            get
            {
                string[] str = new string[]
                {
                      "获取蓝牙名称失败", "Get Bluetooth Name Failed", "獲取藍牙名稱失敗"
                };
                return str[LanguageType];
            }
        }






        public static string ND1_GetAlarmFail
        {
            get
            {
                string[] str = new string[]
                {
                      "获取报警失败", "Get Alarm Failed", "獲取報警失敗"
                };
                return str[LanguageType];
            }
        }




        /// <summary>
        /// ND1_Close has the same wording as a generic close, but it is a separate property, so
        /// changing it does not affect other captions.
        /// </summary>
        public static string ND1_Close
        {
            get
            {
                string[] str = new string[]
                {
                      "关闭", "Close", "關閉"
                };
                return str[LanguageType];
            }
        }



        public static string Tip_SetOK
        {
            get
            {
                string[] str = new string[]
                {
                      "设置成功", "Set OK", "設置成功"
                };
                return str[LanguageType];
            }
        }






        /// <summary>
        /// The English entry is the abbreviation "NOP", while the Chinese entries spell out the
        /// phrase.
        /// </summary>
        public static string AutoRunNo
        {
            get
            {
                string[] str = new string[]
                {
                      "无操作", "NOP", "無操作"
                };
                return str[LanguageType];
            }
        }











    }
}
