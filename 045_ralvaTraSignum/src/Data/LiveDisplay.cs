/*
 * Declares display contracts. IDisplayBase maps times to pixels and back, finds traces by time and
 * y position or index, and reports trace y positions and heights. It also reorders traces, handles
 * key and mouse-wheel input, and carries sensitivity, channel control and exam context.
 * ILiveDisplay adds read-only cursor time and pixel values.
 */
using ralvaTra.Signum.Data;

using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;

namespace ralvaTra.Signum.Data;

public interface IDisplayBase : IDisposable
{
    double GetTraceYPosition(Guid traceId, string active, string? reference, DateTime time, out double height);

    double GetTraceYPosition(Guid traceId, string active, string? reference, DateTime time, double displayHeight, out double labelHeight);

    double ToPixel(DateTime time);
        
    DisplayInfo DisplayInfo { get; }

    /// <summary>
    /// Reorders the traces on this display, movoing the traces [startIndex, startIndex+count-1] to [newIndex, newIndex+count-1].
    /// </summary>
    /// <param name="startIndex"></param>
    /// <param name="count"></param>
    /// <param name="newIndex"></param>
    void ReorderTraces(int startIndex, int count, int newIndex);

    /// <summary>
    /// This form moves the traces named in a list of ids by a signed offset, rather than a
    /// contiguous index range.
    /// </summary>
    void ReorderTraces(List<Guid> traceIds, int diff);

    /// <summary>
    /// keyDown defaults to true when omitted, so release handling needs an explicit false.
    /// </summary>
    bool OnKeyDown(Key key, Key modifier, bool keyDown = true);

    void OnMouseWheel(MouseWheelEventArgs e);
        
    double PaperSpeed { get; }

    double PixelWidthMM { get; }

    double PixelHeightMM { get; }

    MontageTrace GetTrace(DateTime time, double yPos);

    MontageTrace GetTrace(DateTime time, int index);

    Dictionary<int, int> GetAllYPositions(int[] traceIndices);

    /// <summary>
    /// The transform is an expression tree, so an implementation can inspect or compile it; a plain
    /// lambda converts to it at the call site.
    /// </summary>
    Dictionary<int, int> GetAllYPositions(int[] traceIndices, Expression<Func<int, int>> transform);

    /// <summary>
    /// Returns the y positions as an array and passes the matching heights back through the out
    /// array.
    /// </summary>
    int[] GetAllYPositions(DateTime time, int[] traceIndexes, out double[] heights);

    DateTime ToPageTime(double xPixel);

    TimeSpan ToRecordedSeconds(DateTime time);

    double GetSensitivity(DateTime time);

    IInfoManager InfoManager { get; }

    AllChannelControl GetAllChannelControl();

    void SetAllChannelControl(AllChannelControl allChannelControl);

    void SetExamContext(ExamContext context);

    ExamContext GetExamContext();
}

public interface ILiveDisplay : IDisplayBase, IDisposable 
{
    DateTime CursorTime { get; }

    DateTime CursorTimeForMarkers { get; }

    double CursorPixel { get; }
}
