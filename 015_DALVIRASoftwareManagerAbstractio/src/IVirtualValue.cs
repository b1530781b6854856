/*
 * Defines a value set from text or objects that raises OnValueChanged. The generic form adds a
 * typed value with unit and dimension, precision strings for display and menu, and arithmetic
 * returning new virtual values.
 */
using System;

namespace DALVIRA.SoftwareManager.Abstractions
{
    //Виртуальное значение
    public interface IVirtualValue :IComparable
    {
        //Один метод должен устанавливать строковое значение, другой разобранное с размерностью
        //может работать как неформализованное свойство, для этого необходимо задать
        object Value { get; set; }
        /// <summary>
        /// A string argument binds to this overload rather than the object one, by ordinary
        /// overload resolution.
        /// </summary>
        bool SetValue(object _Sender, string _Value);
        bool SetValue(object _Sender, object _Value);
        event System.EventHandler OnValueChanged;
    }

    public interface IVirtualValue<VType>: IVirtualValue, IComparable
    {
        IUnit Unit { get; }
        /// <summary>
        /// Hides the non-generic object Value, so which one a caller reaches depends on the static
        /// type it holds.
        /// </summary>
        VType Value { get; set; }
        IDimension Dimension { get; }
        string DisplayPrecision { get; set; }
        string MenuPrecision { get; set; }

        bool SetValue(object _Sender, VType _Value);
        bool SetValue(object _Sender, VType _Value, string _Dimension);
        bool SetValue(object _Sender, string _Value, IValueOptions _ValueOptions);
        bool SetDimension(object _Sender, string _Dimension);
        bool SetDimension(object _Sender, int _Dimension);
        bool SetUnit(object _Sender, IUnit _Unit, string _Dimension);
        /// <summary>
        /// The dimension argument defaults to 0 when the caller passes none.
        /// </summary>
        bool SetUnit(object _Sender, IUnit _Unit, int _Dimension = 0);
        IVirtualValue<VType> Add(IVirtualValue<VType> value);
        IVirtualValue<VType> Subtract(IVirtualValue<VType> value);
        IVirtualValue<VType> Multiply(Double value);
        IVirtualValue<VType> Devide(Double value);
    }

}
