/*
 * Holds the scale and layout state behind a scrolling waveform chart and turns each line's stored
 * samples into pixel points for System.Drawing, SkiaSharp and Avalonia drawing. Samples enter
 * through AddPointOfTime, which passes them to each LineModel, can buffer them and append them to
 * a comma-separated file, moves the x window forward through SyncTime and trims old points in
 * ClearCache. Before drawing, CalculationScale runs in a fixed order: it fits the y range (when
 * enabled), clamps the x range, computes pixels per unit, and then builds the tick lists. The
 * CalculationPoint methods read those results to map and thin each line. Zoom and pan methods
 * change the axis ranges and spacing indexes between redraws.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Controls;
using SkiaSharp;
using Point = System.Drawing.Point;

namespace TELTAFEN.ObdeZo.Waveform;

/// <summary>
///     波形图形数据
/// </summary>
public class WaveformUIModel:IDisposable
{
    /// <summary>
    ///     这个设置是为了public限制LineModel.Unit，因为范围是【0-20】左右，现在的最小的就是E3,E-3.不想后面再回来改窗体内容，所以把这个地方值乘以扩大10的某次方
    /// </summary>
    public ShowMultiplier ShowMultiplier;

    /// <summary>
    /// Left edge of the visible x window in data units. Points added by the time-based
    /// AddPointOfTime use elapsed milliseconds. _xAxisEnd is the right edge.
    /// </summary>
    public float _xAxisStart;

    public float _xAxisEnd;

    /// <summary>
    /// Value shown at the top of the plot. _yAxisEnd is the value at the bottom, so the y range is
    /// _yAxisStart − _yAxisEnd, and pixel rows grow downward as values fall.
    /// </summary>
    public float _yAxisStart;

    #region 图形参数
    /// <summary>
    ///     y轴最小刻度值
    /// </summary>
    private float minScaleValue = 1;

    /// <summary>
    /// 格式化字符串
    /// </summary>
    private string strFormat = "0";

    /// <summary>
    ///     最大x轴刻度数
    /// </summary>
    public int xAxisScaleNum_Max = 6;

    /// <summary>
    ///     最小x轴刻度数
    /// </summary>
    private int xAxisScaleNum_Min = 4;

    /// <summary>
    ///     最大y轴刻度数
    /// </summary>
    private int yAxisScaleNum_Max = 10;

    /// <summary>
    ///     最小y轴刻度数
    /// </summary>
    private int yAxisScaleNum_Min = 6;

    private float _yAxisEnd;

    /// <summary>
    /// First y tick value: _yAxisStart rounded toward zero to a multiple of the y spacing by
    /// CalculationScaleBasic. _xScaleValueStart is the x counterpart.
    /// </summary>
    private float _yScaleValueStart;

    private float _xScaleValueStart;

    /// <summary>
    /// Index into XScaleUnit that gives the x tick spacing; _yIntervalIndex does the same for
    /// YScaleUnit. The zoom methods move these by one step and stop at either end of the array.
    /// </summary>
    public int _xIntervalIndex;

    private int _yIntervalIndex;

    /// <summary>
    ///     计算控件范围参数的线程
    /// </summary>
    private bool _flagCalculat = true;

    /// <summary>
    /// Tick values rebuilt by each CalculationCalibrate. CalculationScaleBasic clears them first,
    /// so both must be non-null before the first redraw.
    /// </summary>
    private List<float> _yScaleValueList;

    private List<float> _xScaleValusList;

    /// <summary>
    ///     最大保存点位
    /// </summary>
    private int PointNumMax = 180000;

    /// <summary>
    /// When false, CalculationScanleYTask leaves the y range as zoom or pan set it instead of
    /// fitting it to the data.
    /// </summary>
    private bool _yAutoCen = true;

    /// <summary>
    /// Plot rectangle in pixels, filled by CalculationScaleBasic from the control size and the four
    /// margins. _yPStart and _yPEnd are the top and bottom rows; _xPStart and _xPEnd are the left
    /// and right columns.
    /// </summary>
    public int _yPStart;

    private int _yPEnd;

    public int _xPStart;

    private int _xPEnd;

    private int _yHeight;

    private int _xWidth;

    private int _fontHeight;

    private int _fontWidth;

    /*区域 */
    /// <summary>
    ///     触摸大概位置
    /// </summary>
    private float _touchX = 100;

    private float _touchY = 100;

    /// <summary>
    ///     实时显示上一个点位
    /// </summary>
    private bool isShowLastValues = true;

    /// <summary>
    ///     设置是是否有数据
    /// </summary>
    private bool isReceData;

    /// <summary>
    /// Only WorkStatus.Run lets AddPointOfTime accept samples and SyncTime scroll the window.
    /// </summary>
    private WorkStatus _workstatus;

    /// <summary>
    ///     线条
    /// </summary>
    private List<LineModel> lineModels;

    /// <summary>
    /// Margins in pixels between the control edge and the plot. The constructor sets 40/40/15/50,
    /// and the Init presets override them.
    /// </summary>
    private int _emptyLeft;

    private int _emptyRight;

    private int _emptyUp;

    private int _emptyBottom;

    /// <summary>
    /// Pixels per x unit, computed as width / (end − start); _yPxValue is pixels per y unit.
    /// CalculationScaleBasic recomputes both, and every mapping and pan uses them.
    /// </summary>
    public float _xPxValue;

    public float _yPxValue;

    /// <summary>
    /// Size of the whole control in pixels. It needs to be set before CalculationScaleBasic runs,
    /// because the plot rectangle is derived from it.
    /// </summary>
    private int mainHeight;

    private int mainWidth;

    private int chartHeight;

    private int chartWidth;
    /// <summary>
    /// Time origin for the elapsed-millisecond x values; InitTime and Clear reset it.
    /// </summary>
    public DateTime _dTime;

    #region 区域缩放参数

    private ZoomAxis _zoomAxis;

    private Point _downPoint;

    private MouseStatus _mouseStatus;

    #endregion

    #region x轴刻度值
    /// <summary>
    ///    y轴刻度值
    /// </summary>
    private float[] yScaleUnit = new[]
    {
        0.0001f, 0.0002f, 0.0004f, 0.0005f, 0.0006f, 0.0008f, 0.001f, 0.002f, 0.004f, 0.005f, 0.006f, 0.008f, 0.01f, 0.02f, 0.04f, 0.05f, 0.06f, 0.08f, 0.1f, 0.2f, 0.4f, 0.5f, 0.6f, 0.8f, 1, 2f, 4, 5f, 6f, 8f, 10f, 20f, 40f, 50f, 60f, 80f, 100f, 200f, 400f, 500f, 600f, 800f, 1000f, 2000f, 4000f, 5000f, 6000f, 8000f, 10000f, 20000f, 40000f, 50000f, 60000f, 80000f, 100000f, 200000f, 400000f, 500000f, 600000f, 800000f, 1000000f, 2000000f, 4000000f, 5000000f, 6000000f, 8000000f, 10000000f, 20000000f, 40000000f, 50000000f, 60000000f, 80000000f, 100000000f, 200000000f, 400000000f, 500000000f, 600000000f, 800000000f
    };
    /// <summary>
    ///   x轴刻度值
    /// </summary>
    private float[] xScaleUnit = { 1000, 2000, 5000, 10000, 30000, 60000, 120000, 180000, 300000, 600000 };

    #endregion
    private int _tickmarkflag;
    private bool isShowStatisticsInfo;

    /// <summary>
    /// Lower bound for the automatic y tick spacing. CalculationScanleYTask accepts only YScaleUnit
    /// entries strictly greater than this, so with 1 the smallest spacing it chooses is 2.
    /// </summary>
    public float MinScaleValue
    {
        get
        {
            return minScaleValue;
        }
        set
        {
            minScaleValue = value;
        }
    }

    /// <summary>
    /// Number format for tick labels. SetLayout(float, string) also copies it to the first line.
    /// </summary>
    public string StrFormat
    {
        get
        {
            return strFormat;
        }
        set
        {
            strFormat = value;
        }
    }

    public float TouchX
    {
        get
        {
            return this._touchX;
        }
        set
        {
            this._touchX = value;
        }
    }

    public float TouchY
    {
        get
        {
            return this._touchY;
        }
        set
        {
            this._touchY = value;
        }
    }

    public bool IsShowLastValues
    {
        get
        {
            return this.isShowLastValues;
        }
        set
        {
            this.isShowLastValues = value;
        }
    }

    public bool IsShowStatisticsInfo
    {
        get
        {
            return this.isShowStatisticsInfo;
        }
        set
        {
            isShowStatisticsInfo = value;
        }
    }


    #endregion

    #region 数据

    /// <summary>
    /// lockObj guards only saveData; ClearCache locks each line's point list separately.
    /// </summary>
    private string devName = string.Empty;
    private readonly object lockObj = new object();
    private string savefilepath = string.Empty;

    /// <summary>
    /// Rows waiting for AutoSaveData to write them, each holding the x value followed by one value
    /// per line.
    /// </summary>
    private List<List<float>> saveData = new List<List<float>>();
    private bool isAutoSave;
    private bool saveFlag;
    #endregion
    /// <summary>
    ///     初始化一个波形图model
    /// </summary> 
    public WaveformUIModel()
    {
        XAxisScaleNum_Max = 6;
        XAxisScaleNum_Min = 4;
        YAxisScaleNum_Max = 10;
        YAxisScaleNum_Min = 6;

        _emptyLeft = 40;
        _emptyRight = 40;
        _emptyUp = 15;
        _emptyBottom = 50;

        // Initial window: x from 0 to 60000, y from 12 at the top down to 0.
        _xAxisStart = 0;
        _xAxisEnd = 60000;
        _yAxisStart = 12;
        _yAxisEnd = 0;

        // Index 3 selects 10000 from XScaleUnit, giving six x ticks over 60000; index 18 selects
        // 0.1 from YScaleUnit.
        _xIntervalIndex = 3;
        _yIntervalIndex = 18;

        _fontHeight = _emptyBottom;
        _fontWidth = 50;

        // Created here rather than left null, because CalculationScaleBasic clears these lists on
        // every pass.
        YScaleValueList = new List<float>();
        XScaleValusList = new List<float>();
        lineModels = new List<LineModel>();
    }
    /// <summary>
    ///     y轴刻度值
    /// </summary>
    public float[] YScaleUnit
    {
        get { return yScaleUnit; }
        set { yScaleUnit = value; }
    }

    /// <summary>
    ///     x轴刻度值
    /// </summary>
    public float[] XScaleUnit
    {
        get { return xScaleUnit; }
        set { xScaleUnit = value; }
    }

    /// <summary>
    ///     最大x轴刻度数
    /// </summary>
    public int XAxisScaleNum_Max
    {
        get { return xAxisScaleNum_Max; }
        set { xAxisScaleNum_Max = value; }
    }

    /// <summary>
    ///     最小x轴刻度数
    /// </summary>
    public int XAxisScaleNum_Min
    {
        get { return xAxisScaleNum_Min; }
        set { xAxisScaleNum_Min = value; }
    }

    /// <summary>
    ///     最大y轴刻度数
    /// </summary>
    public int YAxisScaleNum_Max
    {
        get { return yAxisScaleNum_Max; }
        set { yAxisScaleNum_Max = value; }
    }

    /// <summary>
    ///     最小y轴刻度数
    /// </summary>
    public int YAxisScaleNum_Min
    {
        get { return yAxisScaleNum_Min; }
        set { yAxisScaleNum_Min = value; }
    }

    /// <summary>
    ///     坐标为x轴的值
    /// </summary>
    public float XAxisStart
    {
        get { return _xAxisStart; }
        set { _xAxisStart = value; }
    }

    /// <summary>
    ///     坐标为x轴的值
    /// </summary>
    public float XAxisEnd
    {
        get { return _xAxisEnd; }
        set { _xAxisEnd = value; }
    }

    /// <summary>
    ///     坐标为Y轴的值
    /// </summary>
    public float YAxisStart
    {
        get { return _yAxisStart; }
        set { _yAxisStart = value; }
    }

    /// <summary>
    ///     坐标为Y轴的值
    /// </summary>
    public float YAxisEnd
    {
        get { return _yAxisEnd; }
        set { _yAxisEnd = value; }
    }

    /// <summary>
    ///     y轴开始值
    /// </summary>
    public float YScaleValueStart
    {
        get { return _yScaleValueStart; }
        set { _yScaleValueStart = value; }
    }

    /// <summary>
    ///     x轴开始值
    /// </summary>
    public float XScaleValueStart
    {
        get { return _xScaleValueStart; }
        set { _xScaleValueStart = value; }
    }

    /// <summary>
    ///     x轴刻度区间
    /// </summary>
    public int XIntervalIndex
    {
        get { return _xIntervalIndex; }
        set { _xIntervalIndex = value; }
    }

    /// <summary>
    ///     y轴刻度区间
    /// </summary>
    public int YIntervalIndex
    {
        get { return _yIntervalIndex; }
        set { _yIntervalIndex = value; }
    }

    /// <summary>
    ///     y刻度区间  用于创建画布pathlist
    /// </summary>
    public List<float> YScaleValueList
    {
        get { return _yScaleValueList; }
        set { _yScaleValueList = value; }
    }

    /// <summary>
    ///     x刻度区间  用于创建画布pathlist
    /// </summary>
    public List<float> XScaleValusList
    {
        get { return _xScaleValusList; }
        set { _xScaleValusList = value; }
    }

    public int YPStart
    {
        get { return _yPStart; }
        set { _yPStart = value; }
    }

    public int YPEnd
    {
        get { return _yPEnd; }
        set { _yPEnd = value; }
    }

    public int XPStart
    {
        get { return _xPStart; }
        set { _xPStart = value; }
    }

    public int XPEnd
    {
        get { return _xPEnd; }
        set { _xPEnd = value; }
    }

    public int YHeight
    {
        get { return _yHeight; }
        set { _yHeight = value; }
    }

    public int XWidth
    {
        get { return _xWidth; }
        set { _xWidth = value; }
    }

    public int FontHeight
    {
        get { return _fontHeight; }
        set { _fontHeight = value; }
    }

    public int FontWidth
    {
        get { return _fontWidth; }
        set { _fontWidth = value; }
    }

    /// <summary>
    ///     设置是是否有数据
    /// </summary>
    public bool IsReceData
    {
        get { return isReceData; }
        set { isReceData = value; }
    }

    public WorkStatus Workstatus
    {
        get { return _workstatus; }
        set { _workstatus = value; }
    }

    /// <summary>
    ///     计算控件范围参数的线程
    /// </summary>
    public bool FlagCalculat
    {
        get { return _flagCalculat; }
        set { _flagCalculat = value; }
    }

    public int MainHeight
    {
        get { return mainHeight; }
        set { mainHeight = value; }
    }

    public int MainWidth
    {
        get { return mainWidth; }
        set { mainWidth = value; }
    }

    public int ChartHeight
    {
        get { return chartHeight; }
        set { chartHeight = value; }
    }

    public int ChartWidth
    {
        get { return chartWidth; }
        set { chartWidth = value; }
    }

    /// <summary> 
    /// 线条
    /// </summary>
    internal List<LineModel> LineModels
    {
        get { return lineModels; }
        set { lineModels = value; }
    }

    /// <summary>
    /// Current x tick spacing, looked up through _xIntervalIndex. The index must stay inside
    /// XScaleUnit or this lookup throws.
    /// </summary>
    public float _xIntervalValue => XScaleUnit[_xIntervalIndex];

    public float _yIntervalValue => YScaleUnit[_yIntervalIndex];

    public float XPxValue
    {
        get { return _xPxValue; }
        set { _xPxValue = value; }
    }

    public float YPxValue
    {
        get { return _yPxValue; }
        set { _yPxValue = value; }
    }

    public int EmptyLeft
    {
        get { return _emptyLeft; }
        set { _emptyLeft = value; }
    }

    public int EmptyRight
    {
        get { return _emptyRight; }
        set { _emptyRight = value; }
    }

    public int EmptyUp
    {
        get { return _emptyUp; }
        set { _emptyUp = value; }
    }

    public int EmptyBottom
    {
        get { return _emptyBottom; }
        set { _emptyBottom = value; }
    }

    /// <summary>
    /// AddPointOfTime requires exactly this many values per sample.
    /// </summary>
    public int LineModeCount => lineModels.Count;

    internal ZoomAxis ZoomAxis
    {
        get { return _zoomAxis; }
        set { _zoomAxis = value; }
    }

    public Point DownPoint
    {
        get { return _downPoint; }
        set { _downPoint = value; }
    }

    public MouseStatus MouseStatus
    {
        get { return _mouseStatus; }
        set { _mouseStatus = value; }
    }

    public bool YAutoCen
    {
        get { return _yAutoCen; }
        set { _yAutoCen = value; }
    }
    #region 计算

    /// <summary>
    ///     计算x轴和y轴的内部参数
    /// </summary>
    public void CalculationScale()
    {
        //计算y轴取值范围
        CalculationScaleY();
        //计算x的取值范围
        CalculationScaleX();
        //计算x y的刻度值 图形点位所在的像素点
        CalculationScaleBasic();

        //计算x和y定点画布坐标
        CalculationCalibrate();
    }

    /// <summary>
    ///     计算y轴的参数
    /// </summary>
    private async void CalculationScaleY()
    {
        // While FlagCalculat is false, the y range stays at its last value.
        if (!FlagCalculat) return;

        CalculationScanleYTask();
    }

    /// <summary>
    /// Fits the y range to the shown lines from the values GetYList_XValue returns for XAxisStart.
    /// It adds 10% headroom above, picks the smallest spacing that spans the data in
    /// YAxisScaleNum_Min ticks, and then centres a window of exactly that many ticks on the data.
    /// Example with data 3..9, minScaleValue 1 and six ticks: max becomes 9.6, and the spacing is 2
    /// because the strict test rejects 1. The window starts as 2..14, and moving its centre from 8
    /// to 6.3 gives 0.3..12.3.
    /// </summary>
    private void CalculationScanleYTask()
    {
        if (!YAutoCen) return;
        List<float> yList = new List<float>();
        foreach (var line in LineModels)
        {
            if (line.IsShow)
            {
                yList.AddRange(line.GetYList_XValue(this.XAxisStart));

            }
        }
        // With no shown line or no values, a single 0 is used so that Max and Min, which throw on
        // an empty sequence, still work. The range is then 0, and the first spacing above
        // minScaleValue is chosen.
        if (yList.Count == 0)
        {
            yList.Add(0);
        }
        var max = yList.Max();
        var min = yList.Min();
        var diff = max - min;
        max += diff / 10;
        var index = 0;
        // YScaleUnit ascends, so the first match is the smallest spacing above minScaleValue that
        // covers the range in YAxisScaleNum_Min steps. If none fits, YIntervalIndex keeps its
        // previous value.
        foreach (var y in YScaleUnit)
        {
            if (y > minScaleValue && y * YAxisScaleNum_Min > max - min)
            {
                YIntervalIndex = index;
                break;
            }
            index += 1;
        }

        #region  AutoCenter
        // Snaps the bottom down to a multiple of the spacing and places the top YAxisScaleNum_Min
        // spacings above it.
        _yAxisEnd = Convert.ToInt32(Math.Floor(min / YScaleUnit[YIntervalIndex])) * YScaleUnit[YIntervalIndex];
        _yAxisStart = _yAxisEnd + YAxisScaleNum_Min * YScaleUnit[YIntervalIndex];
        var oldcenter = (max + min) / 2;
        var newcenter = (_yAxisEnd + _yAxisStart) / 2.0f;
        // Shifts both ends by the same amount so the window's midpoint matches the data's
        // midpoint; the span stays YAxisScaleNum_Min spacings.
        _yAxisEnd -= newcenter - oldcenter;
        _yAxisStart -= newcenter - oldcenter;
        #endregion
    }


    /// <summary>
    ///     计算X轴的参数
    /// </summary>
    private void CalculationScaleX()
    {
        float startX = 0;
        if (LineModels.Count == 0) return;
        if (LineModels[0].PointCount > 0) startX = LineModels[0].LinePoints[0].X;
        if (XAxisStart < startX)
        {
            if (startX != 0)
            {
                float difValue = startX - XAxisStart;
                XAxisEnd += difValue;
                XAxisStart = startX;
            }
            else
            {
                XAxisEnd -= XAxisStart;
                XAxisStart = 0;
            }
        }
    }

    /// <summary>
    ///     计算屏幕像素和对应xy轴的点位
    /// </summary>
    public void CalculationScaleBasic()
    {
        // The axis ranges from CalculationScaleY and CalculationScaleX must be final before this
        // runs. CalculationCalibrate depends on the cleared lists and the start values set here.
        _yPStart = _emptyUp;
        _yPEnd = mainHeight - _emptyBottom;
        _xPStart = _emptyLeft;
        _xPEnd = mainWidth - _emptyRight;
        _yHeight = _yPEnd - _yPStart;
        _xWidth = _xPEnd - _xPStart;
        // Example: mainHeight 400 with margins 15 and 50 gives 335 rows, and a range of 12 to 0
        // gives about 27.9 pixels per unit. The two ends of each range must differ for these
        // ratios.
        YPxValue = _yHeight / (_yAxisStart - _yAxisEnd);
        XPxValue = _xWidth / (_xAxisEnd - _xAxisStart);
        // The C# remainder keeps the dividend's sign, so this rounds toward zero: 12.3 with
        // spacing 2 gives 12, and −3.5 gives −2. The result can lie outside the window, and
        // CalculationCalibrate filters that case.
        _yScaleValueStart = _yAxisStart - _yAxisStart % _yIntervalValue;
        _xScaleValueStart = _xAxisStart - _xAxisStart % _xIntervalValue;
        _yScaleValueList.Clear();
        _xScaleValusList.Clear();
    }

    /// <summary>
    /// 32像素限制在360000数据计算完成
    /// </summary>
    public void CalculationCalibrate()
    {
        int i = 0;
        double val = 0;

        // Walks y ticks downward from the rounded start and stops once the next tick's row passes
        // the bottom of the plot. The first value is tested only against _yAxisStart, because i
        // starts at the top row. Example for 0.3..12.3 with spacing 2: the ticks are 12, 10, 8, 6,
        // 4 and 2, and 0 falls below the plot.
        i = _yPStart;
        val = _yScaleValueStart;
        while (i <= _yPEnd)
        {
            // Skips a rounded start that sits above the top, which happens when _yAxisStart is
            // negative.
            if (val <= _yAxisStart) _yScaleValueList.Add(Convert.ToSingle(val));
            val -= _yIntervalValue;
            i = Convert.ToInt32((_yAxisStart - val) * (YPxValue) + _yPStart);
        }

        // Same walk for x, moving right. A start rounded down to the left of _xAxisStart is
        // skipped; for example, start 1500 with spacing 10000 yields 10000, 20000, and so on.
        i = _xPStart;
        val = _xScaleValueStart;
        while (i <= _xPEnd)
        {
            if (val >= _xAxisStart) _xScaleValusList.Add(Convert.ToSingle(val));
            val += _xIntervalValue;
            // 像素转换
            i = Convert.ToInt32((val - _xAxisStart) * XPxValue + _xPStart);
        }
    }

    /// <summary>
    ///    xy轴点位计算 
    /// </summary>
    /// <param name="line"></param>
    /// <param name="points"></param>
    public virtual void CalculationPointf(LineModel line, ref List<PointF> points)
    {
        // Maps the visible part of a line to pixel points and thins it to at most four points per
        // pixel column: the column's first y, its minimum, its maximum and its last y. This keeps
        // spikes and the joins between columns. The first visible sample and the sample at
        // rightindex are added unthinned. At 0.01 pixels per millisecond with one sample per
        // millisecond, 100 samples per column shrink to four.
        PointF currentpoint = new PointF(0, 0);
        points.Clear();
        if (line.PointCount == 0) return;
        // Index range of samples that covers the x window, as the line reports it; the loop below
        // includes both ends.
        int leftindex = line.GetStartIndex_left(line, _xAxisStart);
        int rightindex = line.GetEndIndex_right(line, _xAxisEnd);
        // short.MinValue marks that no column has been opened yet, so the first visible point
        // always starts a new column.
        int lastx = short.MinValue;
        int nowx = -1;
        float yval = -1;
        float minval = -1;
        float maxval = -1;
        // Despite the names, these hold pixel y values. currentMaxVal is the current column's
        // first y, and lastMaxVal is the previous point's y, which at a column change is the last
        // y of the finished column.
        float currentMaxVal = float.MinValue;
        float lastMaxVal = float.MinValue;
        //先按像素点合并，只保留最大值 最小值原始点
        for (int i = leftindex; i <= rightindex; i++)
        {
            // Any exception for a sample is swallowed, and the loop moves on to the next index.
            try
            {
                currentpoint.X = (line.LinePoints[i].X - _xAxisStart) * XPxValue + _xPStart;
                // The line's RMultiplier scales the raw value before mapping. Larger values get
                // smaller rows because _yAxisStart is at the top.
                currentpoint.Y = (_yAxisStart - (line.LinePoints[i].Y * line.RMultiplier)) * YPxValue - 1 + _yPStart;



                if (currentpoint.X < _xPStart) continue;        //过滤左侧不可视区域
                if (currentMaxVal == float.MinValue) currentMaxVal = currentpoint.Y;
                if (lastMaxVal == float.MinValue) lastMaxVal = currentpoint.Y;
                if (i == leftindex) points.Add(currentpoint);
                nowx = (int)Math.Floor(currentpoint.X);
                yval = currentpoint.Y;
                if (nowx - lastx >= 1)  //这里转成整数相减，因为浮点数相等判断是不合理的
                {
                    // Flushes the finished column at its integer x. When min equals max, the
                    // column held one distinct y, so only the two coinciding min/max points are
                    // written.
                    if (lastx > short.MinValue)
                    {
                        if (minval != maxval) points.Add(new PointF(lastx, currentMaxVal));
                        points.Add(new PointF(lastx, minval));
                        points.Add(new PointF(lastx, maxval));
                        if (minval != maxval) points.Add(new PointF(lastx, lastMaxVal));
                        // The current point opens the new column, so it becomes that column's
                        // first y and its initial min and max.
                        currentMaxVal = yval;
                    }
                    lastx = nowx;
                    minval = yval;
                    maxval = yval;
                }
                else
                {
                    if (yval > maxval) maxval = yval;
                    else if (yval < minval) minval = yval;
                }

                // The loop never flushes the final column; adding the sample at rightindex
                // unthinned closes the path.
                if (i == rightindex) points.Add(currentpoint);
                lastMaxVal = currentpoint.Y;
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// skiasharp画布
    /// </summary>
    /// <param name="line"></param>
    /// <param name="points"></param>
    public virtual void CalculationPointSK(LineModel line, ref List<SKPoint> points)
    {
        // Same column thinning as CalculationPointf, but emitting SKPoint for a SkiaSharp canvas.
        // The three mapping methods need to change together.
        SKPoint currentpoint = new SKPoint(0, 0);
        points.Clear();
        if (line.PointCount == 0) return;
        int leftindex = line.GetStartIndex_left(line, _xAxisStart);
        int rightindex = line.GetEndIndex_right(line, _xAxisEnd);
        int lastx = short.MinValue;
        int nowx = -1;
        float yval = -1;
        float minval = -1;
        float maxval = -1;
        float currentMaxVal = float.MinValue;
        float lastMaxVal = float.MinValue;
        //先按像素点合并，只保留最大值 最小值原始点
        for (int i = leftindex; i <= rightindex; i++)
        {
            try
            {
                currentpoint.X = (line.LinePoints[i].X - _xAxisStart) * XPxValue + _xPStart;
                currentpoint.Y = (_yAxisStart - (line.LinePoints[i].Y * line.RMultiplier)) * YPxValue - 1 + _yPStart;



                if (currentpoint.X < _xPStart) continue;        //过滤左侧不可视区域
                if (currentMaxVal == float.MinValue) currentMaxVal = currentpoint.Y;
                if (lastMaxVal == float.MinValue) lastMaxVal = currentpoint.Y;
                if (i == leftindex) points.Add(currentpoint);
                nowx = (int)Math.Floor(currentpoint.X);
                yval = currentpoint.Y;
                if (nowx - lastx >= 1)  //这里转成整数相减，因为浮点数相等判断是不合理的
                {
                    if (lastx > short.MinValue)
                    {
                        if (minval != maxval) points.Add(new SKPoint(lastx, currentMaxVal));
                        points.Add(new SKPoint(lastx, minval));
                        points.Add(new SKPoint(lastx, maxval));
                        if (minval != maxval) points.Add(new SKPoint(lastx, lastMaxVal));
                        currentMaxVal = yval;
                    }
                    lastx = nowx;
                    minval = yval;
                    maxval = yval;
                }
                else
                {
                    if (yval > maxval) maxval = yval;
                    else if (yval < minval) minval = yval;
                }

                if (i == rightindex) points.Add(currentpoint);
                lastMaxVal = currentpoint.Y;
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// avalonia画布
    /// </summary>
    /// <param name="line"></param>
    /// <param name="points"></param>
    public virtual void CalculationPointAvalonia(LineModel line, ref List<Avalonia.Point> points)
    {
        // Same column thinning in double precision for Avalonia. float.MinValue is still the unset
        // marker, and it compares exactly after widening to double.
        var currentpoint = new Avalonia.Point(0, 0);
        points.Clear();
        if (line.PointCount == 0) return;
        int leftindex = line.GetStartIndex_left(line, _xAxisStart);
        int rightindex = line.GetEndIndex_right(line, _xAxisEnd);
        int lastx = short.MinValue;
        int nowx = -1;
        double yval = -1;
        double minval = -1;
        double maxval = -1;
        double currentMaxVal = float.MinValue;
        double lastMaxVal = float.MinValue;
        //先按像素点合并，只保留最大值 最小值原始点
        for (int i = leftindex; i <= rightindex; i++)
        {
            try
            {

                // Avalonia.Point is immutable, so WithX and WithY return new values, which are
                // reassigned here.
                currentpoint = currentpoint.WithX((line.LinePoints[i].X - _xAxisStart) * XPxValue + _xPStart);
                currentpoint = currentpoint.WithY((_yAxisStart - (line.LinePoints[i].Y * line.RMultiplier)) * YPxValue - 1 + _yPStart);

                if (currentpoint.X < _xPStart) continue;        //过滤左侧不可视区域
                if (currentMaxVal == float.MinValue) currentMaxVal = currentpoint.Y;
                if (lastMaxVal == float.MinValue) lastMaxVal = currentpoint.Y;
                if (i == leftindex) points.Add(currentpoint);
                nowx = (int)Math.Floor(currentpoint.X);
                yval = currentpoint.Y;
                if (nowx - lastx >= 1)  //这里转成整数相减，因为浮点数相等判断是不合理的
                {
                    if (lastx > short.MinValue)
                    {
                        if (minval != maxval) points.Add(new Avalonia.Point(lastx, currentMaxVal));
                        points.Add(new Avalonia.Point(lastx, minval));
                        points.Add(new Avalonia.Point(lastx, maxval));
                        if (minval != maxval) points.Add(new Avalonia.Point(lastx, lastMaxVal));
                        currentMaxVal = yval;
                    }
                    lastx = nowx;
                    minval = yval;
                    maxval = yval;
                }
                else
                {
                    if (yval > maxval) maxval = yval;
                    else if (yval < minval) minval = yval;
                }

                if (i == rightindex) points.Add(currentpoint);
                lastMaxVal = currentpoint.Y;
            }
            catch (Exception)
            {
            }
        }
    }

    #endregion

    #region 事件相关

    /// <summary>
    /// 时间差,运行时间
    /// </summary>
    public void InitTime()
    {
        // Later x values from AddPointOfTime and GetCurrentTime are milliseconds since this
        // moment.
        _dTime = DateTime.Now;
    }

    /// <summary>
    ///     开始
    /// </summary>
    public void Start()
    {
        // Restores the default window 0..60000 with spacing 10000. The time origin is not touched,
        // which is why Reset calls InitTime first.
        XAxisStart = 0;
        XAxisEnd = 60000;
        XIntervalIndex = 3;
        Workstatus = WorkStatus.Run;
    }

    /// <summary>
    ///     停止
    /// </summary>
    public void Stop()
    {
        Workstatus = WorkStatus.Stop;
    }

    /// <summary>
    ///     重置
    /// </summary>
    public void Reset()
    {
        // Clear already stops and resets the time. Stop and InitTime repeat that before Start sets
        // Run again.
        Clear();
        Stop();
        InitTime();
        Start();
    }

    /// <summary>
    /// Appends one sample per line at the elapsed time since _dTime, truncated to whole
    /// milliseconds. It returns false with no changes unless the model is running and values has
    /// exactly one entry per line.
    /// </summary>
    public bool AddPointOfTime(List<float> values)
    {
        if (Workstatus != WorkStatus.Run) return false;
        if (values == null || values.Count != LineModeCount) return false;
        var xvalue = (int)(DateTime.Now - _dTime).TotalMilliseconds;
        for (int i = 0; i < LineModeCount; i++)
        {
            this.lineModels[i].AddPointF(xvalue, values[i]);
        }
        // The caller's list becomes the saved row: x goes in front, AutoSaveData copies it into
        // the buffer before its first await, and then the list is emptied. Callers therefore get
        // an empty list back.
        values.Insert(0, xvalue);
        // The returned task is not awaited, so the file write continues after this method returns.
        this.AutoSaveData(values);
        values.Clear();
        SyncTime(xvalue);
        ClearCache();
        return true;
    }

    /// <summary>
    /// Elapsed milliseconds since _dTime, truncated to an int and returned as float to match the x
    /// unit.
    /// </summary>
    public float GetCurrentTime()
    {
        return (int)(DateTime.Now - _dTime).TotalMilliseconds;
    }

    /// <summary>
    /// Same as the time-based overload, except the caller supplies x; SyncTime follows it only when
    /// it passes XAxisEnd.
    /// </summary>
    public bool AddPointOfTime(float x, List<float> values)
    {
        if (Workstatus != WorkStatus.Run) return false;
        if (values == null || values.Count != LineModeCount) return false;
        for (int i = 0; i < LineModeCount; i++)
        {
            lineModels[i].AddPointF(x, values[i]);
        }
        values.Insert(0, x);
        this.AutoSaveData(values);
        values.Clear();
        SyncTime(x);
        ClearCache();
        return true;
    }

    /// <summary>
    /// Only the first line receives the unit; with no lines, nothing happens.
    /// </summary>
    public void SetUnit(string unit, int unitIndex)
    {
        if (lineModels.Count == 0) return;
        lineModels[0].Unit = unit;
        lineModels[0].UnitIndex = unitIndex;
    }

    /// <summary>
    ///     清理缓存
    /// </summary>
    public void ClearCache()
    {
        if (lineModels[0].LinePoints.Count >= PointNumMax)
        {
            for (int i = 0; i < lineModels.Count(); i++)
                lock (lineModels[i].LinePoints)
                {
                    if (lineModels[i].LinePoints.Count > PointNumMax)
                        lineModels[i].LinePoints.RemoveRange(0, PointNumMax / 3);
                }
            GC.Collect();
            Console.WriteLine("ClearCache 清理缓存");
        }
    }

    /// <summary>
    ///     同步时间
    /// </summary>
    /// <param name="xVal"></param>
    public void SyncTime(float xVal)
    {
        // Scrolls the window when x runs past its right edge while running. The end moves to one
        // spacing beyond x, and the start moves by the same amount. Example: end 60000, spacing
        // 10000 and x 60005 give end 70005 and move the start by 10005.
        if (xVal > XAxisEnd && Workstatus == WorkStatus.Run)
        {
            var currentX = XAxisEnd;
            XAxisEnd = xVal + _xIntervalValue;
            XAxisStart += XAxisEnd - currentX;
        }
    }

    /// <summary>
    ///     清理
    /// </summary>
    public virtual void Clear()
    {
        // Empties every line, stops, resets the time origin, and slides the window back to start
        // at 0 with its width kept; for example, 10005..70005 becomes 0..60000.
        for (int i = 0; i < LineModeCount; i++)
            lineModels[i].Clear();
        Workstatus = WorkStatus.Stop;
        _dTime = DateTime.Now;
        var befX = XAxisStart;
        XAxisStart = 0;
        XAxisEnd -= befX;
    }
    #endregion
    #region 坐标轴移动缩放
    /// <summary>
    /// 移动坐标轴
    /// </summary>
    /// <param name="xOffset"></param>
    /// <param name="yOffset"></param>   
    public void MoveAxis(int xOffset, int yOffset)
    {
        // Offsets are in pixels and are converted to axis units. The y offset is added to both
        // ends, and the x offset is subtracted, so dragging right brings earlier x into view.
        // Example: at 0.01 pixels per unit, xOffset 50 moves both x ends back by 5000.
        _yAxisStart += yOffset / _yPxValue;
        _yAxisEnd += yOffset / _yPxValue;
        _xAxisStart -= xOffset / XPxValue;
        _xAxisEnd -= xOffset / XPxValue;
    }

    public void MoveAxis(double xOffset, double yOffset)
    {
        // Rounds xOffset to the nearest int and passes 0 for y to the pixel overload.
        MoveAxis(Convert.ToInt32(xOffset), 0);
    }

    public void SetLineShow(int index, bool isShow)
    {
        // Indexes at or beyond the line count are ignored.
        if (index < lineModels.Count)
            lineModels[index].IsShow = isShow;
    }

    /// <summary>
    ///     移动坐标轴
    /// </summary>
    /// <param name="e"></param>
    /// <param name="delta"></param>
    public void ZoomAxisWheel(Point e, int delta)
    {
        var pCount = LineModeCount;
    }

    /// <summary>
    ///     x轴方法  实际数据减少时间 放大坐标
    /// </summary>
    /// <param name="xPoint">鼠标左右坐标</param>
    public void XAxisZoom(int xPoint)
    {
        //首先更新，防止某些属性为0
        CalculationScaleBasic();
        float befX = xPoint / XPxValue + XAxisStart;
        if (befX > lineModels[0].GetMaxX) return;
        // At or below the minimum tick count, the spacing first drops one step; at index 0, the
        // zoom stops. The else belongs to the inner if.
        if ((XAxisEnd - _xAxisStart) / _xIntervalValue <= xAxisScaleNum_Min)
            if (_xIntervalIndex > 0)
                _xIntervalIndex--;
            else return;
        //如果不满足最小刻度数，则放大刻度
        //采用比例计算，根据鼠标点击位置占控件宽的比例，限制min刻度数
        //放大即向左右分布基于鼠标点击位置，这里计算出左边分布比例leftP 右边分布比例rightP
        var leftP = xPoint / (float)_xWidth;
        // The window narrows by one spacing, split by the cursor's share of the width. Example:
        // 0..60000 on 600 pixels with xPoint 150 gives leftP 0.25, so the window becomes
        // 2500..52500 and 15000 stays under the cursor.
        var rightP = 1 - leftP;
        //左右分布 计算刻度数 开始，结束值
        _xAxisStart += leftP * _xIntervalValue;
        _xAxisEnd -= rightP * _xIntervalValue;
        // Re-measures the value under xPoint after the change and shifts the window by the
        // difference.
        CalibrationXAxix(xPoint, befX);
    }

    /// <summary>
    ///     x轴方法  实际数据减少时间 放大坐标
    /// </summary>
    public void XAxisZoom()
    {
        // Zoom without a cursor: keeps the start and pulls the end in by one spacing, after the
        // same tick-count check.
        if ((XAxisEnd - _xAxisStart) / _xIntervalValue <= xAxisScaleNum_Min)
        {
            if (_xIntervalIndex > 0)
                _xIntervalIndex--;
            else
                return;
        }

        XAxisEnd -= _xIntervalValue;
    }

    /// <summary>
    ///     x轴方法  实际数据增加时间 缩小坐标
    /// </summary>
    public virtual void XAxisShrink()
    {
        if (lineModels[0].GetMaxX < XAxisEnd / 2) return; //数据太少且坐标较大时 不缩小
        // At or above the maximum tick count, the spacing grows one step, and widening stops at
        // the last XScaleUnit entry. The end then moves out by one spacing.
        if ((_xAxisEnd - _xAxisStart) / _xIntervalValue >= xAxisScaleNum_Max)
        {
            if (_xIntervalIndex < XScaleUnit.Length - 1)
                _xIntervalIndex++;
            else
                return;
        }

        _xAxisEnd += _xIntervalValue;
    }

    /// <summary>
    ///     x轴方法  实际数据增加时间 缩小坐标
    /// </summary>
    /// <param name="xPoint">鼠标左右坐标</param>
    public void XAxisShrink(int xPoint)
    {
        //首先更新，防止某些属性为0
        CalculationScaleBasic();
        var befX = xPoint / XPxValue + XAxisStart;
        if (lineModels[0].GetMaxX <= XAxisEnd) xPoint = 0;
        // This test still uses the value under the original cursor position; befX is then
        // recomputed for the possibly reset xPoint.
        if (befX > lineModels[0].GetMaxX) return; //鼠标左边是数据区域，才缩小
        befX = xPoint / XPxValue + XAxisStart;
        if (lineModels[0].GetMaxX < XAxisEnd / 2) return; //数据太少且坐标较大时 不缩小
        if ((_xAxisEnd - _xAxisStart) / _xIntervalValue >= xAxisScaleNum_Max)
        {
            if (_xIntervalIndex < XScaleUnit.Length - 1)
                _xIntervalIndex++;
            else
                return;
        }

        #region 采用比例计算，根据鼠标点击位置占控件宽的比例，限制min刻度数，
        //缩小即向两边靠拢，这里计算出左边比例*放大刻度 rp 右边比例*放大刻度 lp
        //采用比例计算，根据鼠标点击位置占控件宽的比例，限制min刻度数，
        //缩小即向两边靠拢，这里计算出左边比例leftP 右边比例rightP
        var leftP = xPoint / (float)_xWidth;
        // Both ends move out by one spacing in total, split by the cursor's share of the width;
        // with xPoint 0, only the end moves.
        var rightP = 1 - leftP;
        //更新轴参数
        _xAxisStart -= leftP * _xIntervalValue;
        _xAxisEnd += rightP * _xIntervalValue;
        #endregion
        CalibrationXAxix(xPoint, befX);
    }

    /// <summary>
    ///     y轴方法  实际数据减少 放大坐标
    /// </summary>
    /// <param name="yPoint">鼠标上下坐标</param>
    public void YAxisZoom(int yPoint)
    {
        //取负，因为向下为正，向上为负
        if (Math.Abs(_yAxisEnd - _yAxisStart) / _yIntervalValue <= YAxisScaleNum_Min)
        {
            // Uses _yHeight from the last CalculationScaleBasic without refreshing it, unlike the
            // x methods.
            if (_yIntervalIndex > 0) _yIntervalIndex--;
            else return;
        }

        //采用比例计算，根据鼠标点击位置占控件宽的比例，限制min刻度数，
        //缩小即向两边靠拢，这里计算出左边比例*放大刻度 rp 右边比例*放大刻度 lp
        //采用比例计算，根据鼠标点击位置占控件宽的比例，限制min刻度数，
        //缩小即向两边靠拢，这里计算出左边比例leftP 右边比例rightP
        var upP = yPoint / (float)_yHeight;
        //更新轴参数
        _yAxisStart -= upP * _yIntervalValue;
        // The range shrinks by one spacing split at the cursor: upP of it comes off the top and
        // the rest off the bottom. With yPoint 0, the top stays and only the bottom rises.
        _yAxisEnd += (1 - upP) * _yIntervalValue;
    }

    /// <summary>
    ///     y轴方法  实际数据增加 缩小坐标
    /// </summary>
    /// <param name="yPoint">鼠标上下坐标</param>
    public void YAxisShrink(int yPoint)
    {
        // Mirror of YAxisZoom: at or above the maximum tick count the spacing grows one step, and
        // then the range widens by one spacing split at the cursor.
        if (Math.Abs(_yAxisEnd - _yAxisStart) / _yIntervalValue >= YAxisScaleNum_Max)
        {
            if (_yIntervalIndex < YScaleUnit.Length - 1)
                _yIntervalIndex++;
            else
                return;
        }

        //采用比例计算，根据鼠标点击位置占控件宽的比例，限制min刻度数，
        //缩小即向两边靠拢，这里计算出左边比例*放大刻度 rp 右边比例*放大刻度 lp
        //采用比例计算，根据鼠标点击位置占控件宽的比例，限制min刻度数，
        //缩小即向两边靠拢，这里计算出左边比例leftP 右边比例rightP
        var upP = yPoint / (float)_yHeight;
        //更新轴参数
        _yAxisStart += upP * _yIntervalValue;
        _yAxisEnd -= (1 - upP) * _yIntervalValue;
    }

    /// <summary>
    ///     校准x轴
    /// </summary>
    /// <param name="xPoint">鼠标当前位置</param>
    /// <param name="befX">鼠标前坐标值</param>
    private void CalibrationXAxix(int xPoint, float befX)
    {
        //首先更新，防止某些属性为0
        CalculationScaleBasic();
        //鼠标现坐标
        var befX2 = xPoint / XPxValue + XAxisStart;
        //校准，跟随鼠标相应的值
        var temp = befX2 - befX;
        // Moves both ends by how far the value under xPoint shifted relative to befX, which keeps
        // the window's width.
        XAxisStart += temp;
        XAxisEnd += temp;
    }
    #endregion

    /// <summary>
    /// Layout preset that sets the minimum y spacing and narrower side margins. The presets below
    /// set the same fields with their own values, and some also set the label format and the
    /// statistics flag.
    /// </summary>
    public void InitHp15()
    {
        this.minScaleValue = 1;
        this._emptyLeft = 20;
        this._emptyRight = 25;
    }


    /// <summary>
    ///     初始数据
    /// </summary>
    public void InitDM40()
    {
        // 0.0001 equals the first YScaleUnit entry, so under the strict test the smallest usable
        // spacing is 0.0002.
        this.minScaleValue = 0.0001f;
        this._emptyLeft = 70;
        this._emptyRight = 20;
        this._emptyUp = 20;
        this._emptyBottom = 35;
    }

    public void InitND1()
    {
        this.minScaleValue = 0.01f;
        this._emptyLeft = 170;
        this._emptyRight = 15;
        this._emptyUp = 40;
        this._emptyBottom = 60;
        this.strFormat = "0.00";
    }

    public void InitEL15()
    {
        this.minScaleValue = 0.0001f;
        this._emptyLeft = 70;
        this._emptyRight = 20;
        this._emptyUp = 20;
        this._emptyBottom = 35;
        this.isShowStatisticsInfo = false;
        this.StrFormat = "0.00000";
    }

    public void InitHP20()
    {
        this.minScaleValue = 0.01f;
        this._emptyLeft = 70;
        this._emptyRight = 20;
        this._emptyUp = 20;
        this._emptyBottom = 35;
        this.isShowStatisticsInfo = false;
        this.StrFormat = "0.0";
    }
    /// <summary>
    /// Sets the minimum y spacing and both side margins in one call.
    /// </summary>
    public void SetLayout(float value, int emptyl, int emptyr)
    {
        this.minScaleValue = value;
        this._emptyLeft = emptyl;
        this._emptyRight = emptyr;
    }
    public void SetLayout(float value, string format)
    {
        this.minScaleValue = value;
        this.strFormat = format;
        // The format reaches only the first line, and only when one exists.
        if (this.lineModels != null && this.lineModels.Count > 0) {
            this.lineModels[0].StrFormat = this.strFormat;
        }
    }


    public string DevName
    {
        get { return devName; }
        set { devName = value; }
    }

    public string SaveFilePath
    {
        get { return savefilepath; }
        set { savefilepath = value; }
    }

    public bool IsAutoSave
    {
        get { return isAutoSave; }
        set { isAutoSave = value; }
    }

    /// <summary>
    /// Snapshot array of the buffered rows, taken under the lock; it holds the same list objects as
    /// the buffer.
    /// </summary>
    public List<float>[] GetBufferData()
    {
        lock (lockObj)
        {
            return saveData.ToArray();
        }
    }

    /// <summary>
    /// Removes the oldest rows by count, so rows added after a snapshot survive. It throws if
    /// lenght exceeds the number of buffered rows.
    /// </summary>
    public void ClearBuffer(int lenght)
    {
        lock (lockObj)
        {
            saveData.RemoveRange(0, lenght);
        }
    }

    public void AddData(List<float> data)
    {
        lock (lockObj)
        {
            saveData.Add(data);
        }
    }
    /// <summary>
    /// Buffers a copy of the row. Unless another call is mid-write, it then appends every buffered
    /// row to savefilepath as comma-separated invariant-culture numbers ending in CRLF. It returns
    /// true only when a write completes.
    /// </summary>
    public async Task<bool> AutoSaveData(List<float> values)
    {
        if (!IsAutoSave)
        {
            return false;
        }
        AddData(new List<float>(values));
        // A write is already running, so the row stays buffered and goes out with the next call
        // that gets through.
        if (saveFlag) return false;
        saveFlag = true;
        try
        {
            // If the file does not exist, nothing is written and the buffered rows are dropped;
            // this method never creates the file.
            if (!File.Exists(savefilepath))
            {
                this.ClearBuffer(this.GetBufferData().Length);
                return false;
            }
            List<float>[] buffer = this.GetBufferData();
            if (buffer.Length == 0) return false;
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < buffer.Length; i++)
            {
                for (int j = 0; j < buffer[i].Count; j++)
                {
                    stringBuilder.Append(buffer[i][j].ToString(CultureInfo.InvariantCulture));
                    if (j != buffer[i].Count - 1)
                    {
                        stringBuilder.Append(",");
                    }
                    else
                    {
                        stringBuilder.Append("\r\n");
                    }
                }
            }
            await File.AppendAllTextAsync(savefilepath, stringBuilder.ToString());
            // Removing exactly the snapshot's count keeps rows that were buffered during the await
            // for the next write.
            this.ClearBuffer(buffer.Length);
            Array.Clear(buffer);
            return true;
        }
        catch (Exception)
        {
            // On failure, the snapshot stays buffered and is written with a later row.
            return false;
        }
        finally
        {
            // Released on every exit so later calls can write again.
            saveFlag = false;
        }

    }

    /// <summary>
    /// Empties each line and drops the list. Afterwards, members that read lineModels, including
    /// LineModeCount, meet a null list.
    /// </summary>
    public void Dispose()
    {
        if (lineModels != null)
        {
            for (int i = 0; i < lineModels.Count; i++)
            {
                lineModels[i].Clear();
            }
        }
        lineModels = null;
    }
}
