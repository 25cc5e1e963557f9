/*
 * Draws a waveform chart onto an Avalonia DrawingContext, using the pixel layout and value ranges
 * held in a WaveformUIModel. It draws Y-axis labels with an optional 10³/10⁶ multiplier,
 * minute:second X labels, dashed grid lines, the plot border, each visible series as a polyline, a
 * touch cursor with per-series value tags, and a min/max box for the first series. The methods map
 * values to pixels with x = (value − XAxisStart) × XPxValue + XPStart and y = (YAxisStart − value)
 * × YPxValue + YPStart, so larger values sit higher. Of the drawing methods, only DrawYAxis
 * assigns a model property: it writes ShowMultiplier back.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTAFEN.ObdeZo.Waveform;



public class DrawHelper
{
    /// <summary>
    /// Fallback typeface. The constructor always replaces it, with the "roboto" application
    /// resource when that exists and otherwise with the default font family.
    /// </summary>
    Typeface _typeface = new Typeface("roboto");

    SolidColorBrush _brushText = new SolidColorBrush(Colors.White);

    SolidColorBrush _lineBrush = new SolidColorBrush(Color.FromRgb(240, 240, 240));

    /// <summary>
    /// Supplies the layout and series to every drawing method. Only DrawStatistics checks it for
    /// null.
    /// </summary>
    WaveformUIModel? model;

    public DrawHelper(WaveformUIModel model)
    {
        this.model = model;

        // Application.Current is null when no Avalonia application is running, so it is checked
        // before the resource lookup.
        if ( Application.Current != null && Application.Current.Resources.ContainsKey("roboto"))
        {
            _typeface = new Typeface(Application.Current.FindResource("roboto") as FontFamily);
        }
        else
        {
            _typeface = new Typeface(FontFamily.Default);
        }
    }

    public void DrawYAxis(DrawingContext canvas)
    {
        int pos = 0;

        // The multiplier is chosen from the first scale value alone, so YScaleValueList must be
        // non-empty. For example, a first value of 2,500,000 selects Show_S and 2,500 selects
        // Show_T.
        if (model.YScaleValueList[0] > 1000000)
        {
            model.ShowMultiplier = ShowMultiplier.Show_S;
        }
        else if (model.YScaleValueList[0] > 1000)
        {
            model.ShowMultiplier = ShowMultiplier.Show_T;
        }
        else
        {
            model.ShowMultiplier = ShowMultiplier.None;
        }

        if (model.ShowMultiplier == ShowMultiplier.Show_T)
        {
            FormattedText txt = new FormattedText("10³", new System.Globalization.CultureInfo(1), FlowDirection.LeftToRight, _typeface, 12, _brushText);

            canvas.DrawText(txt, new Point(30, 40));
        }
        else if (model.ShowMultiplier == ShowMultiplier.Show_S)
        {
            FormattedText txt = new FormattedText("10⁶", new System.Globalization.CultureInfo(1), FlowDirection.LeftToRight, _typeface, 12, _brushText);

            canvas.DrawText(txt, new Point(30, 40));
        }

        for ( int i = 0; i< model.YScaleValueList.Count;i++)
        {
            // Maps the tick value to a pixel and shifts it 4 px down. For example, YAxisStart 100,
            // value 50, YPxValue 2 and YPStart 20 give 50 × 2 + 20 + 4 = 124.
            pos = Convert.ToInt32((model.YAxisStart - model.YScaleValueList[i]) * model.YPxValue + model.YPStart) + 4;

            string strFormat;
            // The decimal places follow the scaled step between ticks, not the tick value itself.
            // A step of 2,500 under Show_T becomes 2.5 and uses "0", while a step of 0.05 with no
            // multiplier uses "0.00".
            float interval = model.ShowMultiplier == ShowMultiplier.Show_S ? model._yIntervalValue / 1000000
                : model.ShowMultiplier == ShowMultiplier.Show_T ? model._yIntervalValue / 1000 : model._yIntervalValue;
            if (interval >= 1)
            {
                strFormat = "0";
            }
            else if (interval >= 0.1f)
            {
                strFormat = "0.0";
            }
            else if (interval >= 0.01f)
            {
                strFormat = "0.00";
            }
            else if (interval >= 0.001f)
            {
                strFormat = "0.000";
            }
            else
            {
                strFormat = "0.0000";
            }

            string str;
            float val;

            // Each tick value is divided by the same factor as the step, so the labels agree with
            // the multiplier text drawn at (30, 40).
            switch (model.ShowMultiplier)
            {
                case ShowMultiplier.Show_T:
                    val = model.YScaleValueList[i] / 1000;
                    str = val.ToString(strFormat);

                    break;
                case ShowMultiplier.Show_S:
                    val = model.YScaleValueList[i] / 1000000;
                    str = val.ToString(strFormat);
                    break;
                default:
                    val = model.YScaleValueList[i];
                    str = val.ToString(strFormat);

                    break;
            }

            FormattedText txt = new FormattedText(str, new System.Globalization.CultureInfo(1), FlowDirection.LeftToRight, _typeface, 12, _brushText);
            
            txt.TextAlignment = TextAlignment.Left;

            // Right-aligns the label 3 px left of the plot's left edge and centres it vertically
            // on pos.
            canvas.DrawText(txt, new Point(model.XPStart - txt.Width - 3, pos - txt.Height / 2));
        }
    }

    public void DrawXAxis(DrawingContext canvas)
    {

        int pos = model.YPEnd;
        int _pos = 0;

        // Paints the bottom margin strip (EmptyBottom high, full width) before the labels, so the
        // labels are drawn over it.
        canvas.FillRectangle(new SolidColorBrush(Color.FromRgb(37, 41, 51)), new Rect(0, model.MainHeight - model.EmptyBottom, model.MainWidth, model.EmptyBottom), 0);

        foreach(var val in model.XScaleValusList)
        {
            
            _pos = Convert.ToInt32((val - model.XAxisStart) * model.XPxValue + model.XPStart);

            // Treats each X value as milliseconds and prints whole minutes and seconds. For
            // example, 75,000 gives "01:15" and 3,599,999 gives "59:59".
            var str = "" + Math.Floor(val / 60000.0).ToString("00") + ":" + Math.Floor((val % 60000) / 1000.0).ToString("00");

            FormattedText txt = new FormattedText(str, new System.Globalization.CultureInfo(1), FlowDirection.LeftToRight, _typeface, 12, _brushText);

            // Centres each label on its tick, with its top at the plot's bottom edge YPEnd.
            canvas.DrawText(txt, new Point(_pos - txt.Width/2, pos));
        }
    }

    public void DrawAxisLines(DrawingContext context)
    {
        Pen pen = new Pen(new SolidColorBrush(Color.FromRgb(63, 65, 70)), 1);

        double[] dashPattern = { 3,3 };

        pen.DashStyle = new DashStyle(dashPattern, 0);

        int _xS = model.XPStart;
        int _xE = model.XPEnd;
        int _yS = model.YPStart;

        for (int i = 0; i < model.YScaleValueList.Count(); i++)
        {
            // Draws one horizontal grid line per Y tick, offset from EmptyUp and using the same
            // value-to-pixel scale as the labels.
            _yS = model.EmptyUp + Convert.ToInt32((model.YAxisStart - model.YScaleValueList[i]) * model.YPxValue);
            context.DrawLine(pen, new Point(_xS, _yS), new Point(_xE, _yS));
        }

        int _yE = model.YPStart;
        int _yS1 = model.YPEnd;
        int _xS1 = 0;

        for (int i = 0; i < model.XScaleValusList.Count; i++)
        {
            // Draws one vertical grid line per X tick, spanning the plot from YPStart to YPEnd.
            _xS1 = Convert.ToInt32((model.XScaleValusList[i] - model.XAxisStart) * model.XPxValue + model.XPStart);

            context.DrawLine(pen, new Point(_xS1, _yE), new Point(_xS1, _yS1));
        }
    }

    public void DrawAxisBord(DrawingContext context)
    {
        Pen pen = new Pen();
        pen.Brush = new SolidColorBrush(Color.FromRgb(63, 65, 70));
        pen.Thickness = 2;
        pen.LineCap = PenLineCap.Square;

        // Outlines the plot area. The 2 px stroke is centred on the rectangle's edge.
        Rect rect = new Rect(model.XPStart, model.YPStart, model.XWidth, model.YHeight);

        context.DrawRectangle(null, pen, rect);
    }

    public void DrawLines(DrawingContext context)
    {
        // One list is reused for every series and is cleared after each polyline is drawn.
        List<Point> points = new List<Point>();

        foreach ( var lineModel in model.LineModels)
        {
            // Skips hidden series and series with four or fewer points.
            if ( lineModel.IsShow && lineModel.PointCount > 4)
            {
                Pen pen = new Pen();

                // Converts the series' System.Drawing colour to an Avalonia colour through its
                // packed ARGB value.
                pen.Brush = new SolidColorBrush(Color.FromUInt32((uint)(lineModel.Color.ToArgb())));
                pen.Thickness = 2;
                pen.LineJoin = PenLineJoin.Round;
                pen.LineCap = PenLineCap.Round;

                // CalculationPointAvalonia receives the shared list by reference, and whatever
                // points it leaves there become the polyline.
                model.CalculationPointAvalonia(lineModel, ref points);

                if (points.Count > 1)
                {
                    StreamGeometry streamGeometry = new StreamGeometry();
                    using (var sc = streamGeometry.Open())
                    {
                        // The figure is begun unfilled and never closed, so only an open stroke
                        // through the points is drawn.
                        sc.BeginFigure(points[0], false);
                        for (int i = 1; i < points.Count; i++)
                        {
                            sc.LineTo(points[i]);
                        }
                    }

                    context.DrawGeometry(null, pen, streamGeometry);

                    points.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Measures a string's laid-out width in the given font and size. The transparent brush is
    /// needed only to build the FormattedText and paints nothing.
    /// </summary>
    public double GetTextWidth( string text , Typeface typeface , double fontSize)
    {
        double width = new FormattedText(
            text,
            System.Globalization.CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight,
            typeface,
            fontSize,
            Brushes.Transparent  
        ).Width;

        return width;
    }

    public void DrawTouchLine(DrawingContext canvas)
    {
        // Draws the cursor only while TouchX lies inside the plot's horizontal range, both ends
        // included.
        if (model.TouchX >= model.XPStart && model.TouchX <= model.XPEnd)
        {
            //该线为垂直线
            Pen pen = new Pen(new SolidColorBrush(Color.FromRgb(255, 141, 26)), 1);
            double[] dashPattern = { 4, 4 };
            pen.DashStyle = new DashStyle(dashPattern, 0);
            canvas.DrawLine(pen, new Point(model.TouchX, model.YPStart), new Point(model.TouchX, model.YPEnd) );
            // Inverts the X mapping. For example, XAxisStart 10,000, XPStart 50, XPxValue 0.1 and
            // TouchX 150 give 10,000 + 100 / 0.1 = 11,000.
            float mouseTimeVal = model.XAxisStart + (float)((model.TouchX - model.XPStart) / model.XPxValue);

            var padding = 5;
            var padding_inline = 6;

            foreach (var line in model.LineModels)
            {
                // Skips empty series, which also keeps FindNearestYValue from indexing an empty
                // point list.
                if (line.IsShow && line.PointCount != 0)
                {
                    // currentY is already in display units, and it goes through the Y formula
                    // without the label's 4 px shift so the dot sits on the line.
                    float currentY = FindNearestYValue(line, mouseTimeVal);
                    double yPos = ((model.YAxisStart - currentY) * model.YPxValue + model.YPStart);

                    SolidColorBrush lrush = new SolidColorBrush(new Color(line.Color.A, line.Color.R, line.Color.G, line.Color.B), 1);
                    canvas.DrawEllipse(lrush, null, new Point(model.TouchX, yPos), 3,3);

                    FormattedText txt = new FormattedText(
                        currentY.ToString(model.StrFormat) + " " + line.Unit,
                        System.Globalization.CultureInfo.CurrentUICulture,
                        FlowDirection.LeftToRight,
                        _typeface,
                        12,
                        Brushes.White);


                    // The tag is the text width plus 6 px on each side and a fixed 20 px high. It
                    // starts 5 px right of the cursor and is centred vertically on the dot.
                    double width = txt.Width + padding_inline * 2;
                    double height = 20; 

                    double xPos = model.TouchX + padding;
                    double yAxis = yPos - height / 2;

                    var lw = new SolidColorBrush(new Color(line.Color.A, line.Color.R, line.Color.G, line.Color.B), 1);

                    canvas.DrawRectangle(lw, null, new Rect(xPos , yAxis , width , height), 4, 0);

                    canvas.DrawText(txt, new Point(xPos  + padding_inline, yAxis + (height - txt.Height) / 2));
                }
            }
        }
    }

    public void DrawStatistics(DrawingContext canvas)
    {
        // Draws nothing when the model is missing, statistics are switched off, or there are no
        // series.
        if (model == null || !model.IsShowStatisticsInfo)
        {
            return;
        }
        if (model.LineModels == null || model.LineModels.Count == 0)
        {
            return;
        }
        //use the first series as benchmark
        var line = model.LineModels[0];

        // The first series is reported whether or not its IsShow is set. Its MaxStr and MinStr are
        // preformatted and already end with the unit.
        double rectWidth = 160;
        double rectHeight = 43 ;

        // Places a 160 × 43 box 6 px in from the top-right corner of the plot, with a background
        // alpha of 160.
        double pos_x = model.XPEnd - rectWidth - 6;
        double pos_y = model.YPStart + 6;

        SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(160, 55, 58, 61), 1);

        canvas.DrawRectangle(brush, new Pen(new SolidColorBrush(Color.FromRgb(55, 58, 61), 1)), new Rect(pos_x, pos_y, rectWidth, rectHeight), 4, 0);

        var strmax = "MAX:" + line.MaxStr;
        var strmin =  " MIN:" + line.MinStr;

        FormattedText txt = new FormattedText(strmax, new System.Globalization.CultureInfo(1), FlowDirection.LeftToRight, _typeface, 16, _brushText);

        canvas.DrawText(txt, new Point(pos_x + 5, pos_y));

        txt = new FormattedText(strmin, new System.Globalization.CultureInfo(1), FlowDirection.LeftToRight, _typeface, 16, _brushText);

        canvas.DrawText(txt, new Point(pos_x + 5, pos_y + 20));

    }

    /// <summary>
    /// Does the same lookup as LineModel.FindNearestYValue but multiplies by RMultiplier, so the
    /// result is in display units. For example, stored points (1000, 2) and (2000, 4) with x 1500
    /// give t 0.5 and y 3, which is then scaled.
    /// </summary>
    float FindNearestYValue(LineModel line, float xValue)
    {
        // 根据 x 值查找当前 Y 值的函数

        if ( xValue >= line.GetMaxX)
        {
            // At or past the newest X, returns the last stored Y instead of extrapolating.
            return line.LastY * line.RMultiplier;
        }
        
        // GetStartIndex returns the point at or just left of xValue, so index and index + 1
        // bracket it.
        int index = line.GetStartIndex(line, xValue);

        if (index >= line.PointCount - 1)
        {
            return line.LinePoints[line.PointCount - 1].Y * line.RMultiplier;
        }

        if (index < 0)
        {
            return line.LinePoints[0].Y * line.RMultiplier; // 或其他适当的值
        }

        // 进行线性插值计算
        float x1 = line.LinePoints[index].X;
        float x2 = line.LinePoints[index + 1].X;
        float y1 = line.LinePoints[index].Y * line.RMultiplier;
        float y2 = line.LinePoints[index + 1].Y * line.RMultiplier;

        float t = (xValue - x1) / (x2 - x1);
        float yValue = y1 + t * (y2 - y1);

        return yValue;
    }
}
