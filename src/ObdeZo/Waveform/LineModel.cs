/*
 * Holds one chart series: a list of (x, y) points, a running minimum, maximum and mean, and
 * preformatted min/max strings. AddPointF updates all of these and Clear resets them. UnitIndex
 * selects a pair of reciprocal factors: SMultiplier scales each y when it is stored, and
 * RMultiplier scales it back when it is read for display. AddPointF, Clear and the copy in
 * GetYList_XValue take the same lock. The index searches and interpolation read the list directly
 * and assume X values ascend.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace TELTAFEN.ObdeZo.Waveform;
public class LineModel
{
    string _name;
    bool _isShow;
    Color _color;
    float _width;
    List<PointF> _linePoints;
    private string unit;

    /// <summary>
    /// These sentinels mean "no point yet", and MinVal and MaxVal report 0 while they are
    /// unchanged.
    /// </summary>
    float minVal = float.MaxValue;
    float maxVal = float.MinValue;
    float avgVal = 0;
    decimal total = 0;
    string minstr = string.Empty;
    string maxstr = string.Empty;
    /// <summary>
    /// The value 1 makes both multipliers 1, so y values are stored and shown unchanged.
    /// </summary>
    private int unitIndex = 1; //默认不处理
    private object loc = new object();
    /// <summary>
    /// Sets the format used when a new extreme is recorded. Changing it does not reformat strings
    /// that are already built.
    /// </summary>
    public string StrFormat = "0.0000";
    public float MinVal { 
        get
        { 
            if (minVal == float.MaxValue)
            {
                return 0;
            }
            return minVal; 
        } 
        set { minVal = value; } }
    public float MaxVal { 
        get
        {
            if (maxVal == float.MinValue)
            {
                return 0;
            }
            return maxVal;
        } 
        set { maxVal = value; } }
    public float AvgVal { get { return avgVal; } set { avgVal = value; } }
    public string MinStr { get { return minstr; } set { minstr = value; } }
    public string MaxStr { get { return maxstr; } set { maxstr = value; } }
    public string Name { get => _name; set => _name = value; }
    public bool IsShow { get => _isShow; set => _isShow = value; }
    public Color Color { get => _color; set => _color = value; }
    public float Width { get => _width; set => _width = value; }
    /// <summary>
    /// Assigning a new list replaces the points without recomputing the min, max or mean.
    /// </summary>
    public List<PointF> LinePoints { get => _linePoints; set => _linePoints = value; }

    public string Unit { get => unit; set => unit = value; }
    public int UnitIndex { get => unitIndex; set => unitIndex = value; }
    /// <summary>
    /// New series start visible with an empty point list. This constructor leaves unit null, which
    /// string concatenation treats as empty.
    /// </summary>
    public LineModel(string name, Color color, float width = 1)
    {
        _name = name;
        _isShow = true;
        _color = color;
        _width = width;
        _linePoints = new List<PointF>();
    }

    public LineModel(string name, string unit, Color color, float width = 1)
    {
        _name = name;
        this.unit = unit;
        _isShow = true;
        _color = color;
        _width = width;
        _linePoints = new List<PointF>();
    }

    public int PointCount
    {
        get { return LinePoints.Count(); }
    }

    public void AddPointF(float x, float y)
    {
        lock (loc)
        {
        // Scales y on storage. With UnitIndex 0, a y of 2500 is stored as 2.5, and maxstr
        // multiplies it back by RMultiplier so the string shows 2500 followed by the unit.
        y *= SMultiplier;
        if ( y > maxVal ) { maxVal = y; maxstr = (maxVal * RMultiplier).ToString(StrFormat) + unit; }
        if ( y < minVal ) { minVal = y; minstr = (minVal * RMultiplier).ToString(StrFormat) + unit; }

        // Updates the running mean before the point is appended. With a mean of 2 over 3 points
        // and a new y of 6, total is 12 and the new mean is 12 / 4 = 3.
        total = Convert.ToDecimal(avgVal * (PointCount) + y);
        avgVal = Convert.ToSingle(total / (PointCount + 1));
        
            _linePoints.Add(new PointF(x, y));
        }
        return;

    }

    public List<float> GetYList_XValue(float _xstart)
    {
        List<float> value = new List<float>();

        List<PointF> temp;
        lock (loc)
        {
            // Copies the list under the lock, so the filtering below runs without holding it while
            // AddPointF may keep appending.
            temp = new List<PointF>(_linePoints);
        }
        foreach( var p in temp)
        {
            // Keeps only points strictly after _xstart, in stored order, converted to display
            // units.
            if (p.X > _xstart)
            {
                value.Add( p.Y * RMultiplier);
            }
        }

        return value;
    }

    public int GetStartIndex_left(LineModel line, float _xAxisStart)
    {
        int start = GetStartIndex( line, _xAxisStart);
        // Steps one point right unless the found index is within the last three points. With 10
        // points, 5 becomes 6 but 7 stays 7.
        if (start < line.PointCount - 3)
        {
            start += 1;
        }

        return start;
    }

    public int GetEndIndex_right(LineModel line, float _xAxisEnd)
    {
        int end = GetEndIndex(line, _xAxisEnd);

        return end;
    }

    /// <summary>
    /// Binary search over ascending X that returns the index i with X[i] ≤ target ≤ X[i+1], or an
    /// exact match. For example, X = 0, 100, 200 with target 150 returns 1. A target before the
    /// first point or beyond the last ends the loop and returns 0.
    /// </summary>
    public int GetStartIndex( LineModel line, float _xAxisStart)
    {
        int left = 0;
        int right = line.PointCount - 1;


        while (left <= right)
        {
            int middle = (right + left) / 2;

            if (line.LinePoints[middle].X <= _xAxisStart)
            {
                if (middle + 1 < line.PointCount)
                {
                    if (line.LinePoints[middle + 1].X >= _xAxisStart)  // 都小于_xAxisStart,找第一个大于_xAxisStart的
                    {
                        return middle;
                    }
                }

                if (line.LinePoints[middle].X < _xAxisStart)
                {
                    left = middle + 1;
                }

                else if (line.LinePoints[middle].X > _xAxisStart)
                {
                    right = middle - 1;
                }
            }
            else
            {
                if (line.LinePoints[middle].X < _xAxisStart)
                {
                    left = middle + 1;
                }
                else if (line.LinePoints[middle].X > _xAxisStart)
                {
                    right = middle - 1;
                }
                else if (line.LinePoints[middle].X == _xAxisStart)
                {
                    return middle;
                }
            }
        }

        return 0; // 如果没有找到也就是2个值中取一个
    }

    /// <summary>
    /// Binary search for the index i with X[i] ≤ target &lt; X[i+1]. With X = 0, 100, 200, a target
    /// of 150 or 100 gives 1, 200 gives 2 and 500 gives 2. When the loop ends without returning,
    /// including for a target before the first point, the last index is returned.
    /// </summary>
    public int GetEndIndex( LineModel line, float _xAxisEnd)
    {
        int left = 0;
        int right = line.PointCount - 1;
        int end = 0;

        if (line.LinePoints == null)
        {
            return 0;
        }

        try
        {
            while (left <= right)
            {
                int middle = (right + left) / 2;

                if (line.LinePoints[middle].X <= _xAxisEnd)
                {
                    if (middle + 1 < line.PointCount)
                    {
                        if (line.LinePoints[middle + 1].X > _xAxisEnd)   //都小于_xAxisEnd ， 找第一个小于_xAxisEnd的返回
                        {
                            return middle;
                        }
                    }

                    if (line.LinePoints[middle].X < _xAxisEnd)
                    {
                        left = middle + 1;
                    }
                    else if (line.LinePoints[middle].X > _xAxisEnd)
                    {
                        right = middle - 1;
                    }
                    else if (left == right)
                    {
                        return middle;
                    }
                    else if (line.LinePoints[middle].X == _xAxisEnd)
                    {
                        return middle;
                    }
                }
                else
                {
                    if (line.LinePoints[middle].X < _xAxisEnd)
                    {
                        left = middle + 1;
                    }
                    else if (line.LinePoints[middle].X > _xAxisEnd)
                    {
                        right = middle - 1;
                    }
                    else if (line.LinePoints[middle].X == _xAxisEnd)
                    {
                        return middle;
                    }
                    else if (left == right)
                    {
                        return middle;
                    }
                }
            }

            return line.PointCount - 1;
        }
        catch (Exception )
        {
            

            // Any exception during the search yields the last index, or 0 when there are fewer
            // than two points.
            if (line.PointCount > 1)
            {

                return line.PointCount - 1;
            }
            return 0;
        }

    }

    /// <summary>
    /// Returns the X of the newest point, or 60,000 when the series is empty.
    /// </summary>
    public float GetMaxX
    {
        get
        {
            if (PointCount >= 1)
            {
                return _linePoints[PointCount - 1].X;
            }
            else
            {
                return 60 * 1000;
            }
        }
    }

    /// <summary>
    /// Returns the stored y of the newest point, not scaled by RMultiplier, or 0 when the series is
    /// empty.
    /// </summary>
    public float LastY {
        get
        {
            if (PointCount >= 1)
            {
                return _linePoints[PointCount - 1].Y;
            }
            else
            {
                return 0;
            }
        }
    }


    /// <summary>
    /// Uses the same bracketing and interpolation as the chart helper's version but returns stored
    /// units without RMultiplier. An empty series returns 0 through LastY.
    /// </summary>
    public float FindNearestYValue(float xValue)
    {
        // 根据当前 X 值查找折线上最接近该 X 值的点的 Y 值

        var line = this;

        if (xValue >= line.GetMaxX || line.PointCount == 0)
        {
            return line.LastY;
        }

        int index = line.GetStartIndex(line, xValue);

        if (index >= line.PointCount - 1)
        {
            return line.LinePoints[line.PointCount - 1].Y;
        }

        if (index < 0)
        {
            return line.LinePoints[0].Y; // 或其他适当的值
        }

        // 进行线性插值计算
        float x1 = line.LinePoints[index].X;
        float x2 = line.LinePoints[index + 1].X;
        float y1 = line.LinePoints[index].Y;
        float y2 = line.LinePoints[index + 1].Y;

        float t = (xValue - x1) / (x2 - x1);
        float yValue = y1 + t * (y2 - y1);

        return yValue;
    }

    public string GetMax()
    {
        return maxstr;
    }

    public string GetMin()
    {
        return minstr;
    }

    /// <summary>
    /// Gives the read factor for each UnitIndex: 0 gives 1000, 2 gives 1/1000, and anything else
    /// gives 1. It is the reciprocal of SMultiplier, so a stored value times RMultiplier recovers
    /// the added y up to float rounding.
    /// </summary>
    public float RMultiplier {
        get 
        {
            switch ( unitIndex)
            {
                case 0: return 1000.0f;
                case 1: return 1;
                case 2: return 1 / 1000.0f;
                default: return 1;
            }
        }
    }
    public float SMultiplier
    {
        get
        {
            switch (unitIndex)
            {
                case 0: return 1 / 1000.0f;
                case 1: return 1;
                case 2: return 1000.0f;
                default: return 1;
            }
        }
    }

    /// <summary>
    /// Empties the points and restores the statistic sentinels under the lock. The name, colour,
    /// unit, UnitIndex and StrFormat are kept.
    /// </summary>
    public void Clear()
    {
        lock (loc)
        {
        LinePoints.Clear();
        minVal = float.MaxValue;
        maxVal = float.MinValue;
        avgVal = 0;
        total = 0;
        minstr = string.Empty;
        maxstr = string.Empty;
        }
    }
}
