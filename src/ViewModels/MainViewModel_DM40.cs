/*
 * Turns the state of a DM40 meter, held in one ParametersDM40 object, into the texts, images and
 * brushes a bound Avalonia view shows. Every display property is computed again from that object
 * each time it is read and nothing is cached, so the view picks up new readings only after
 * RefreshUI, RefreshShowInfo or RefreshOtherInfo raise PropertyChanged. A ring of eight
 * QuickRecordDataItem rows keeps recent main readings, filled by SetRecordVal. RefreshBtn
 * recolours two rows of DM40BtnUIDataItem buttons from the hold, rel and gear fields and the local
 * run flag. Callers update or replace the parameters first and then call the refresh methods.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using TELTAFEN.APPConstUtils;
using TELTAFEN.BELMEZAProtocol.DM40;
using TELTAFEN.ViewModels;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Avalonia.Media;
using Avalonia.Layout;
using Avalonia.Media.Imaging;
using TELTAFEN.BELMEZAUtils;

namespace TELTAFEN.ViewModels;

public class MainViewModel_DM40 : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Raises PropertyChanged for one property name; the Refresh methods call it to make the view
    /// read the computed getters again.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Stores the run flag without raising any notification; RefreshBtn reads the field to choose
    /// the start or stop image and the highlight of the first lower button.
    /// </summary>
    public bool IsRun { get => isRun; set => isRun = value; }
    public string GearStrStr
    {
        get
        {
            // The voltage, current and resistance gears look up range text by GearRange, so
            // GearRange must be a valid index into that gear's table. Frequency, capacitance and
            // temperature show a fixed "AUTO", and any other gear value shows "Err".
            switch (parameters.GearValue)
            {
                case ParametersDM40.AppGear.GearVol:
                    return parameters.VoltageRange[parameters.GearRange];
                case ParametersDM40.AppGear.GearCurr:
                    return parameters.CurrentRange[parameters.GearRange];
                case ParametersDM40.AppGear.GearRes:
                    return parameters.ResistanceRnage[parameters.GearRange];
                case ParametersDM40.AppGear.GearFre:
                    return "AUTO";
                case ParametersDM40.AppGear.GearCap:
                    return "AUTO";
                case ParametersDM40.AppGear.GearTemp:
                    return "AUTO";
                default:
                    return "Err";
            }
        }
    }
    public string IsRunStr
    {
        get
        {
            // Only a Hold of exactly 1 shows HOLD; every other value, including 0 or 2, shows RUN.
            if (parameters.Hold == 1)
                return "HOLD";
            else
                return "RUN";
        }
    }
    public Bitmap ImgLockScreenStr
    {
        get
        {
            // A DevLock of 1 selects the lockscreen0 image, and any other value selects
            // lockscreen1.
            if (parameters.DevLock == 1)
                return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40lockscreen0.png");
            else
                return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40lockscreen1.png");
        }
    }
    public Bitmap ImgBleStateStr
    {
        get
        {
            if (parameters.bleConn)
                return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mainble1.png");
            else
                return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mainble0.png");
        }
    }
    public Bitmap ImgBleRssi
    {
        get
        {
            // Returns the same image whatever the link state, and none of the Refresh methods
            // raise a change for it.
            return ResUtils.GetResImg($"avares://TELTAFEN/Assets/Img/rssi4.png");
        }
    }
    public Bitmap ImgBatteryStr
    {
        get
        {
            // Charging takes priority over the level. Otherwise the file name is "dm40battery0"
            // followed by DevBattery as plain text, so a level of 3 loads dm40battery03.png.
            if (parameters.DevCharge == 1)
                return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40charge.png");
            else
                return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40battery0" + parameters.DevBattery.ToString() + ".png");
        }
    }
    public string SecValueStr1
    {
        get
        {
            // When mode, power and sign are all zero the secondary slot counts as empty and shows
            // an empty string. SecValueUnitStr1 and SecValueModeStr1 use the same test to return
            // no image.
            if (parameters.SecValueMode1 == 0 && parameters.SecValuePower1 == 0 && parameters.SecValueSign1 == 0 && parameters.SecValuePower1 == 0)
            {
                return "";
            }
            else
            {
                // The raw value is divided by GetPow of its power and formatted with GetStrFormat
                // of the same power. A positive sign field negates the result, and subtracting
                // from 0d makes the result a double before formatting.
                if (parameters.SecValueSign1 > 0)
                    return (0d - parameters.SecValue1 / parameters.GetPow(parameters.SecValuePower1)).ToString(parameters.GetStrFormat(parameters.SecValuePower1));
                else
                    return (parameters.SecValue1 / parameters.GetPow(parameters.SecValuePower1)).ToString(parameters.GetStrFormat(parameters.SecValuePower1));
            }
        }
    }
    public Bitmap? SecValueUnitStr1
    {
        get
        {
            // An empty slot gets no unit image, so the view hides it along with the blank value
            // text.
            if (parameters.SecValueMode1 == 0 && parameters.SecValuePower1 == 0 && parameters.SecValueSign1 == 0 && parameters.SecValuePower1 == 0)
            {
                return null;
            }
            else
            {
                // Voltage and current in mode 1 map units 0 to 2 to the fixed dm40unit05000N
                // images. Any other unit in that case falls through to the generic name below, as
                // do voltage and current in the other modes.
                if (parameters.GearValue == ParametersDM40.AppGear.GearVol || parameters.GearValue == ParametersDM40.AppGear.GearCurr)
                {
                    if (parameters.GearMode == 1)
                    {
                        if (parameters.SecValueUnit1 == 0)
                            return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40unit050000.png");
                        else if (parameters.SecValueUnit1 == 1)
                            return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40unit050001.png");
                        else if (parameters.SecValueUnit1 == 2)
                            return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40unit050002.png");
                    }
                }
                else if (parameters.GearValue == ParametersDM40.AppGear.GearTemp)
                {
                    // In mode 1 the temperature gear always uses one fixed unit image, whatever
                    // SecValueUnit1 holds.
                    if (parameters.GearMode == 1)
                    {
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40unit050100.png");
                    }
                }
                // The generic name is "dm40unit", then the gear padded to two digits, then "01"
                // only in mode 1, then the unit padded to two digits. In mode 0, unit 1 therefore
                // ends the name in "01.png".
                if (parameters.GearMode == 1)
                    return ResUtils.GetResImg($"avares://TELTAFEN/Assets/Img/DM40/dm40unit{parameters.GearValue:00}01{parameters.SecValueUnit1:00}.png");
                else
                    return ResUtils.GetResImg($"avares://TELTAFEN/Assets/Img/DM40/dm40unit{parameters.GearValue:00}{parameters.SecValueUnit1:00}.png");
            }
        }
    }
    public Bitmap? SecValueModeStr1
    {
        get
        {
            // Only voltage or current in mode 2 show a badge here, the AC image. Every other gear
            // and mode, and an empty slot, give null.
            if (parameters.SecValueMode1 == 0 && parameters.SecValuePower1 == 0 && parameters.SecValueSign1 == 0 && parameters.SecValuePower1 == 0)
            {
                return null;
            }
            else
            {
                if (parameters.GearValue == ParametersDM40.AppGear.GearVol || parameters.GearValue == ParametersDM40.AppGear.GearCurr)
                {
                    if(parameters.GearMode == 1)
                    {
                        return null;
                    }
                    else if (parameters.GearMode == 2)
                    {
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40currentac.png");
                    }
                }
                return null;
            }
        }
    }
    public string SecValueStr2
    {
        get
        {
            // Same empty-slot test as slot 1, applied to the slot 2 fields.
            if (parameters.SecValueMode2 == 0 && parameters.SecValuePower2 == 0 && parameters.SecValueSign2 == 0 && parameters.SecValuePower2 == 0)
            {
                return "";
            }
            else
            {
                // A raw value of 0xffff shows the text "0L" instead of a number. The test comes
                // before the sign, so the sign field is ignored for that value.
                if (parameters.SecValue2 == 0xffff)
                    return "0L";
                if (parameters.SecValueSign2 > 0)
                    return (0d - parameters.SecValue2 / parameters.GetPow(parameters.SecValuePower2)).ToString(parameters.GetStrFormat(parameters.SecValuePower2));
                else
                    return (parameters.SecValue2 / parameters.GetPow(parameters.SecValuePower2)).ToString(parameters.GetStrFormat(parameters.SecValuePower2));
            }
        }
    }
    /// <summary>
    /// Unit image for the second secondary slot. Unlike slot 1, the generic name here never carries
    /// a mode segment.
    /// </summary>
    public Bitmap? SecValueUnitStr2
    {
        get
        {
            if (parameters.SecValueMode2 == 0 && parameters.SecValuePower2 == 0 && parameters.SecValueSign2 == 0 && parameters.SecValuePower2 == 0)
            {
                return null;
            }
            else
            {
                if (parameters.GearValue == ParametersDM40.AppGear.GearVol || parameters.GearValue == ParametersDM40.AppGear.GearCurr)
                {
                    // Current in mode 0, or voltage or current in mode 1, use dm40unit000001.
                    // Voltage in mode 0 and both gears in mode 2 fall through to the generic name.
                    if (parameters.GearValue == ParametersDM40.AppGear.GearCurr && parameters.GearMode == 0)
                    {
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40unit000001.png");

                    }
                    if (parameters.GearMode == 1)
                    {
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40unit000001.png");
                    }
                }
                else if (parameters.GearValue == ParametersDM40.AppGear.GearCap)
                {
                    // Capacitance in mode 0 uses dm40unit0401 and in mode 1 shows no unit. Other
                    // modes fall through to the generic name.
                    if (parameters.GearMode == 0)
                    {
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40unit0401.png");
                    }
                    else if (parameters.GearMode == 1)
                    {
                        return null;
                    }
                }
                else if (parameters.GearValue == ParametersDM40.AppGear.GearTemp)
                {
                    // Temperature in modes 0 and 1 uses fixed images; other modes fall through.
                    if (parameters.GearMode == 0)
                    {
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40unit000001.png");
                    }
                    else if (parameters.GearMode == 1)
                    {
                        return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40unit050101.png");
                    }

                }
                // Generic name: "dm40unit", the gear padded to two digits, then SecValueUnit2
                // padded to two digits.
                return ResUtils.GetResImg($"avares://TELTAFEN/Assets/Img/DM40/dm40unit{parameters.GearValue:00}{parameters.SecValueUnit2:00}.png");
            }
        }
    }
    public Bitmap? SecValueModeStr2
    {
        get
        {
            // This getter does not apply the empty-slot test, so the DC badge follows only gear
            // and mode: voltage or current in mode 2 show it even when slot 2 is blank.
            if (parameters.GearValue == ParametersDM40.AppGear.GearVol || parameters.GearValue == ParametersDM40.AppGear.GearCurr)
            {
                if (parameters.GearMode == 1)
                {
                    return null;
                }
                else if (parameters.GearMode == 2)
                {
                    return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40currentdc.png");
                }
            }
            return null;
        }
    }
    public HorizontalAlignment SecValueAlign2
    {
        get => HorizontalAlignment.Center;
    }
    /// <summary>
    /// Passed straight through from the parameters; it changes on screen only when RefreshShowInfo
    /// runs.
    /// </summary>
    public bool AlarmImgStr => parameters.AlarmImgStr;
    public Bitmap? ElectricityImg
    {
        get
        {
            return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40electricity.png");
        }
    }
    public HorizontalAlignment MainValueAlign
    {
        get => HorizontalAlignment.Center;
    }
    public string MainValueStr => parameters.MainValueStr;
    /// <summary>
    /// A new brush is created on every read.
    /// </summary>
    public IBrush MainValueColor
    {
        get
        {
            // Red only for the voltage gear with MainValueUnit 1, MainValueR of 30 or more, and a
            // MainValue other than 65535 (the same value as the 0xffff that SecValueStr2 shows as
            // "0L"). MainValueR of 30 gives red and 29 gives the orange default, as does any other
            // gear.
            if (parameters.GearValue == ParametersDM40.AppGear.GearVol && parameters.MainValueUnit == 1 && parameters.MainValueR >= 30 && parameters.MainValue != 65535)
                return new SolidColorBrush(Colors.Red, 1);
            else
                return new SolidColorBrush(Color.FromRgb(255, 141, 26), 1);
        }
    }
    public Bitmap? MainValueModeStr
    {
        get
        {
            // Voltage and current map modes 0, 1 and 2 to the DC, AC and AC+DC badges. Capacitance
            // maps modes 0 and 1 to their own images. Any other gear or mode shows no badge.
            if (parameters.GearValue == ParametersDM40.AppGear.GearVol || parameters.GearValue == ParametersDM40.AppGear.GearCurr)
            {
                if (parameters.GearMode == 0)
                {
                    return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40currentdc.png");
                }
                else if (parameters.GearMode == 1)
                {
                    return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40currentac.png");
                }
                else if(parameters.GearMode == 2)
                {
                    return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40currentacdc.png");
                }
            }
            else if(parameters.GearValue == ParametersDM40.AppGear.GearCap)
            {
                if (parameters.GearMode == 0)
                {
                    return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40unit040000.png");
                }
                else if (parameters.GearMode == 1)
                {
                    return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40unit040100.png");
                }
            }
            return null;
        }
    }
    public Bitmap? MainValueUnitStr
    {
        get
        {
            // Capacitance in modes 0 and 1 uses fixed unit images. Other capacitance modes fall
            // through to the generic name.
            if (parameters.GearValue == ParametersDM40.AppGear.GearCap)
            {
                if (parameters.GearMode == 0)
                {
                    return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40unit0400.png");
                }
                else if (parameters.GearMode == 1)
                {
                    return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40unit0401.png");
                }
            }
            if (parameters.GearValue == ParametersDM40.AppGear.GearTemp)
            {
                // Only the temperature gear puts the mode, padded to two digits, between the gear
                // and the unit in the file name.
                return ResUtils.GetResImg($"avares://TELTAFEN/Assets/Img/DM40/dm40unit{parameters.GearValue:00}{parameters.GearMode:00}{parameters.MainValueUnit:00}.png");
            }
            // Generic name: the gear, then MainValueUnit, each padded to two digits.
            return ResUtils.GetResImg($"avares://TELTAFEN/Assets/Img/DM40/dm40unit{parameters.GearValue:00}{parameters.MainValueUnit:00}.png");
        }
    }
    /// <summary>
    /// Eight rows of the quick record list. The first starts highlighted in orange at size 20; the
    /// others start White at size 18 from the item defaults. The row count must be at least
    /// recordLen, because the record methods index rows 0 to recordLen − 1.
    /// </summary>
    public ObservableCollection<QuickRecordDataItem> DataItems { get; } = new ObservableCollection<QuickRecordDataItem>()
    {
        new QuickRecordDataItem{Value="", Color = "#FF9800", FontSize=20},
        new QuickRecordDataItem{Value=""},
        new QuickRecordDataItem{Value=""},
        new QuickRecordDataItem{Value=""},
        new QuickRecordDataItem{Value=""},
        new QuickRecordDataItem{Value=""},
        new QuickRecordDataItem{Value=""},
        new QuickRecordDataItem{Value=""}
    };

    public string BleName => parameters.BleName;
    /// <summary>
    /// Length of the ring that SetRecordVal and ResetRecordVal walk through. It must not exceed the
    /// number of rows in DataItems.
    /// </summary>
    private int recordLen = 8;
    /// <summary>
    /// Stores the current MainShowStr in the next ring slot, moves the orange highlight to that
    /// slot and advances the index.
    /// </summary>
    public void SetRecordVal()
    {
        // While held, nothing is recorded and the index does not move.
        if (parameters.Hold == 1)
            return;
        // The wrap happens before the write, so the stored index may be 8 between calls. When
        // recordIndex is 7, slot 7 is written and the index becomes 8; the next call resets it to
        // 0 and overwrites the oldest row.
        if (recordIndex >= recordLen)
            recordIndex = 0;
        DataItems[recordIndex].Value = parameters.MainShowStr;
        // Every row is set back to White first, so exactly one row, the newest, stays highlighted.
        for (int i = 0; i < recordLen; i++)
        {
            DataItems[i].Color = "White";
        }
        DataItems[recordIndex].Color = "#FF9800";
        recordIndex+=1;
    }
    /// <summary>
    /// Clears the text of every row and restarts at slot 0. Colours are left as they are, so the
    /// old highlight stays until the next SetRecordVal.
    /// </summary>
    public void ResetRecordVal()
    {
        for (int i = 0; i < recordLen; i++)
        {
            DataItems[i].Value = "";
        }
        recordIndex = 0;
    }
    /// <summary>
    /// Upper button row. RefreshBtn treats positions as fixed: 0 hold, 1 and 2 no state, 3 rel, 4
    /// to 9 the six gears from voltage to temperature. Item 4 starts with a blue background; the
    /// others keep the constructor's dark grey.
    /// </summary>
    public ObservableCollection<DM40BtnUIDataItem> BtnDataItems { get; } = new ObservableCollection<DM40BtnUIDataItem>()
    {
        new DM40BtnUIDataItem
        {
            Index = 0,
            Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40b60.png"),
        },
        new DM40BtnUIDataItem
        {
            Index = 1,
            Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40b90.png"),
        },
        new DM40BtnUIDataItem
        {
            Index = 2,
            Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40b100.png"),
        },
        new DM40BtnUIDataItem
        {
            Index = 3,
            Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40b70.png"),
        },
        new DM40BtnUIDataItem
        {
            Index = 4,
            Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40b00.png"),
            BgColor = new SolidColorBrush(Color.FromRgb(42, 130, 228), 1),
        },
        new DM40BtnUIDataItem
        {
            Index = 5,
            Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40b10.png"),
        },
        new DM40BtnUIDataItem
        {
            Index = 6,
            Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40b20.png"),
        },
        new DM40BtnUIDataItem
        {
            Index = 7,
            Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40b30.png"),
        },
        new DM40BtnUIDataItem
        {
            Index = 8,
            Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40b40.png"),
        },
        new DM40BtnUIDataItem
        {
            Index = 9,
            Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40b50.png"),
        },
    };
    /// <summary>
    /// Lower button row. RefreshBtn updates only item 0, switching it between the start and stop
    /// images.
    /// </summary>
    public ObservableCollection<DM40BtnUIDataItem> BtnDownDataItems { get; } = new ObservableCollection<DM40BtnUIDataItem>()
    {
        new DM40BtnUIDataItem
        {
            Index = 0,
            Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mstart.png")
        },
        new DM40BtnUIDataItem
        {
            Index = 1,
            Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mset.png")
        },
        new DM40BtnUIDataItem
        {
            Index = 2,
            Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/msave.png")
        },
        new DM40BtnUIDataItem
        {
            Index = 3,
            Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mdel.png")
        }
    };
    /// <summary>
    /// Recomputes background brushes and the images of items 4 to 6 from the current parameters.
    /// The positions must match the order of BtnDataItems.
    /// </summary>
    public void RefreshBtn()
    {
        BtnDataItems[0].BgColor = parameters.Hold == 1 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
        BtnDataItems[1].BgColor = ColorHelper.BgDefBrush;
        BtnDataItems[2].BgColor = ColorHelper.BgDefBrush;
        BtnDataItems[3].BgColor = parameters.Rel == 1 ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
        // At most one of the gear buttons 4 to 9 gets the selected brush; a gear value outside the
        // six gears leaves them all at the default.
        BtnDataItems[4].BgColor = parameters.GearValue == ParametersDM40.AppGear.GearVol ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
        BtnDataItems[5].BgColor = parameters.GearValue == ParametersDM40.AppGear.GearCurr ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
        BtnDataItems[6].BgColor = parameters.GearValue == ParametersDM40.AppGear.GearRes ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
        BtnDataItems[7].BgColor = parameters.GearValue == ParametersDM40.AppGear.GearFre ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
        BtnDataItems[8].BgColor = parameters.GearValue == ParametersDM40.AppGear.GearCap ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
        BtnDataItems[9].BgColor = parameters.GearValue == ParametersDM40.AppGear.GearTemp ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
        // Items 4 to 6 take their images from the parameters, replacing the images set in the
        // collection initializer.
        BtnDataItems[4].Img = parameters.Btn0Img;
        BtnDataItems[5].Img = parameters.Btn1Img;
        BtnDataItems[6].Img = parameters.Btn2Img;

        // Uses the isRun field, so a change to IsRun shows only after the next RefreshBtn.
        BtnDownDataItems[0].BgColor = isRun ? ColorHelper.BgSelBrush : ColorHelper.BgDefBrush;
        BtnDownDataItems[0].Img = (isRun == true) ? ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mstop.png") : ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/mstart.png");

    }
    /// <summary>
    /// Announces every measurement-related property, so the view rereads the primary and secondary
    /// values, units, badges, colour and alarm.
    /// </summary>
    public void RefreshShowInfo()
    {
        OnPropertyChanged(nameof(SecValueStr1));
        OnPropertyChanged(nameof(SecValueUnitStr1));
        OnPropertyChanged(nameof(SecValueModeStr1));
        OnPropertyChanged(nameof(SecValueStr2));
        OnPropertyChanged(nameof(SecValueUnitStr2));
        OnPropertyChanged(nameof(SecValueModeStr2));
        OnPropertyChanged(nameof(MainValueStr));
        OnPropertyChanged(nameof(MainValueModeStr));
        OnPropertyChanged(nameof(MainValueUnitStr));
        OnPropertyChanged(nameof(MainValueColor));
        OnPropertyChanged(nameof(AlarmImgStr));
        OnPropertyChanged(nameof(ElectricityImg));
    }
    /// <summary>
    /// Announces the status-area properties: range text, hold state, lock, link, battery and device
    /// name.
    /// </summary>
    public void RefreshOtherInfo()
    {
        OnPropertyChanged(nameof(GearStrStr));
        OnPropertyChanged(nameof(IsRunStr));
        OnPropertyChanged(nameof(ImgLockScreenStr));
        OnPropertyChanged(nameof(ImgBleStateStr));
        OnPropertyChanged(nameof(ImgBatteryStr));
        OnPropertyChanged(nameof(BleName));
    }
    /// <summary>
    /// Runs all three refresh steps: buttons first, then measurement values, then status. Call it
    /// after changing parameters or IsRun.
    /// </summary>
    public void RefreshUI()
    {
        RefreshBtn();

        RefreshShowInfo();

        RefreshOtherInfo();
    }
    /// <summary>
    /// Replacing the parameters object raises nothing, so RefreshUI must follow for the view to
    /// show the new state.
    /// </summary>
    public ParametersDM40 ParametersDM40 { get => parameters; set => parameters = value; }
    private bool isRun;
    /// <summary>
    /// Next ring slot that SetRecordVal will write; ResetRecordVal sets it back to 0.
    /// </summary>
    private int recordIndex;
    private ParametersDM40 parameters;
    public MainViewModel_DM40()
    {
        // Gives every getter an object to read before any parameters are assigned, so bindings
        // read at start-up do not meet a null.
        parameters = new ParametersDM40();
    }
}

/// <summary>
/// One row of the quick record list. Each setter raises PropertyChanged only when the new value
/// differs from the old.
/// </summary>
public class QuickRecordDataItem : INotifyPropertyChanged
{
    /// <summary>
    /// Starts as null; the rows in DataItems are created with an empty string instead.
    /// </summary>
    private string val;
    public string Value { 
        get=> val;
        set
        {
            // String comparison by value, so writing the same reading again raises no event.
            if (value != val)
            {
                val = value;
                OnPropertyChanged(nameof(Value));
            }
        }
    }
    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
      => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    #region Color
    /// <summary>
    /// Holds a colour name or hex text, such as "White" or "#FF9800", which SetRecordVal switches
    /// between.
    /// </summary>
    private string color = "White";
    public string Color
    {
        get => color;
        set
        {
            if (value != color)
            {
                color = value;
                OnPropertyChanged(nameof(Color));
            }
        }
    }
    #endregion

    #region FontSize
    /// <summary>
    /// Default size 18; the first row of DataItems sets 20.
    /// </summary>
    private double fontSize= 18;
    public double FontSize
    {
        get => fontSize;
        set
        {
            if (value != fontSize)
            {
                fontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }
    }
    #endregion
}
/// <summary>
/// One button cell with a bindable background and image. Index is a plain field that raises
/// nothing.
/// </summary>
public class DM40BtnUIDataItem : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
      => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    #region BgColor
    private IBrush? bgColor;
    public IBrush? BgColor
    {
        get => bgColor;
        set
        {
            // The brush is compared by reference, so assigning a new brush with the same colour
            // still raises a change.
            if (bgColor != value)
            {
                bgColor = value;
                OnPropertyChanged(nameof(BgColor));
            }
        }
    }
    #endregion

    #region Img
    private Bitmap? img;
    public Bitmap? Img
    {
        get => img;
        set
        {
            if (img != value)
            {
                img = value;
                OnPropertyChanged(nameof(Img));
            }
        }
    }
    #endregion

    private byte index;
    public byte Index { get => index; set => index = value; }

    /// <summary>
    /// Sets a dark grey background and a default image. Values given in a collection's object
    /// initializer are applied after this constructor and replace these defaults.
    /// </summary>
    public DM40BtnUIDataItem()
    {
        bgColor = new SolidColorBrush(Color.FromRgb(53, 56, 59), 1);
        Img = ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DM40/dm40b00.png");
    }
}
