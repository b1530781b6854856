using System;
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
	/// <summary>
	/// Размерность с псевдонимом для SCPI.
	/// </summary>
	public interface ISCPISupportDimension: IDimension
	{
		/// <summary>
		/// Псевдоним размерности для SCPI.
		/// </summary>
		string SCPIpseudonym { get; set; }
	}

	/// <summary>
	/// Единица измерения с размерностями, поддерживающими SCPI.
	/// </summary>
	public interface IListUnit: IUnit
	{
		/// <summary>
		/// Получение единицы измерения по комбинации размерностей. (при поиске учитывается псевдоним)
		/// </summary>
		/// <param name="unit">string combination of dimensions for example "dBm/Hz"</param>
		/// <returns></returns>
		ISCPISupportDimension GetUnit(string unit);
	}


	/// <summary>
	/// Легенда трейса.
	/// </summary>
	public struct TraceContainer
	{
		/// <summary>
		/// Цвет линии.
		/// </summary>
		public ColourStruct Colour;
		/// <summary>
		/// Детектор измерений.
		/// </summary>
		public DetectorType Detector;
		/// <summary>
		/// Трейс измерений.
		/// </summary>
		public ITrace Trace;
		/// <summary>
		/// Название трейса.
		/// </summary>
		public string TraceName;
		/// <summary>
		/// Тип трейса.
		/// </summary>
		public string TraceType;
		/// <summary>
		/// Дополнительный аргумент трейса.
		/// </summary>
		public object TraceArgument;
		/// <summary>
		/// Тип усреднения трейса.
		/// </summary>
		public AverageTypeEnum TraceAverageType;
	}

	/// <summary>
	/// Трейс измерений.
	/// </summary>
	public interface ITrace
	{
		/// <summary>
		/// Массив точек измерений.
		/// </summary>
		XYValue[] Output { get; set; }
	}

	/// <summary>
	/// Структура, описывающая ЛИД.
	/// </summary>
	public struct DisplayLinesContainer
	{
		/// <summary>
		/// Уровень ЛИД.
		/// </summary>
		public double LineLevel;
		/// <summary>
		/// Состояние ЛИД (ON/OFF).
		/// </summary>
		public OnOff LineState;
		/// <summary>
		/// Состояние ЛИД (Enabled/Disabled).
		/// </summary>
		public bool IsEnabled;
		/// <summary>
		/// Состояние ЛИД (Visible/Hidden).
		/// </summary>
		public bool IsVisible;
		/// <summary>
		/// Состояние ЛИД (Focused/Unfocused).
		/// </summary>
		public bool IsFocused;
	}

	/// <summary>
	/// Ограничения на величины.
	/// </summary>
	public struct Limits
	{
		/// <summary>
		/// Минимальное значение.
		/// </summary>
		public LimitValues Mimimums;
		/// <summary>
		/// Максимальное значение.
		/// </summary>
		public LimitValues Maximums;
	}

	/// <summary>
	/// Ограничения на параметры по частоте.
	/// </summary>
	public struct LimitValues
	{
		/// <summary>
		/// Центральная частота.
		/// </summary>
		public double CenterFrequency;
		/// <summary>
		/// Полоса.
		/// </summary>
		public double Span;
		/// <summary>
		/// Начало полосы.
		/// </summary>
		public double SpanStart;
		/// <summary>
		/// Конец полосы.
		/// </summary>
		public double SpanStop;
		/// <summary>
		/// Шаг центральной частоты.
		/// </summary>
		public double CFStep;
		/// <summary>
		/// Частотная отстройка.
		/// </summary>
		public double FrequencyOffset;
	}
}
