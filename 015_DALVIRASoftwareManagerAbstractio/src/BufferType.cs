/*
 * Declares the contracts for typed data buffers and pools of them, the DataUnlock callback that
 * pool events use, and the DataType kinds of drawn data such as points, lines, markers and span
 * power.
 */
using System;

namespace DALVIRA.SoftwareManager.Abstractions
{
    public delegate bool DataUnlock(IBuffer _Sender);
    public enum DataType
    {
        Points,
        Lines,
        PolyLine,
        Marker,
        Carret,
        Disabled,
        VerticalLine,
        HorisontalLine,
        SpanPower,
    }
    public interface IBuffer
    {
        object RelevantParams { get; }
        int Index { get; set; }
    }//interface IBuffer

    //буффера данных
    public interface IBuffer<out Type> : IBuffer
    {
        bool IsLocked { get; }
        Type[] Data { get; }
    }
    public interface IBufferPool
    {
        event DataUnlock OnDataWritten;
        event DataUnlock OnDataProcessed;
        int Length { get; }
        bool ExposeProcessingBuffer();
        void FreeProcessingBuffer();
    }
    //конкретный класс должен определить уникальность и ведущую часть параметров
    public interface IBufferPool<out Type> : IBufferPool
    {
        /// <summary>
        /// The out parameter makes the pool covariant, so a pool of a derived element type can be
        /// passed where a pool of its base type is expected.
        /// </summary>
        Type this[int _Index] { get; }
    }
}
