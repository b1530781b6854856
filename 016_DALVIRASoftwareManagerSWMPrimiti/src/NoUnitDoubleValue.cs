/*
 * Holds a plain double with no unit: Unit and Dimension are null, and the dimension-related
 * setters return false. The number changes through the numeric and text SetValue overloads, each
 * of which raises OnValueChanged with IsValueChanged set. DisplayPrecision and MenuPrecision read
 * and write one shared format string.
 */
using System;
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    public class NoUnitDoubleValue: IVirtualValue<double>
    {
        double m_Value;
        double m_Default;
        /// <summary>
        /// Standard numeric format for fixed-point with three decimals. Both precision properties
        /// share this field, so setting either one changes both.
        /// </summary>
        private string m_precision = "f3";
        public double Value
        {
            get { return m_Value; }
            set 
            {
            }
        }

        public IUnit Unit
        {
            get { return null; }
        }

        public IDimension Dimension
        {
            get { return null; }
        }

        object IVirtualValue.Value
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
            }
        }

        /// <summary>
        /// Точность до запятой после преобразования для отображения
        /// </summary>
        public string DisplayPrecision
        {
            get { return m_precision; }
            set { lock (this) m_precision = value; }
        }
        /// <summary>
        /// Точность до запятой после преобразования для Menu
        /// </summary>
        public string MenuPrecision
        {
            get { return m_precision; }
            set { lock (this) m_precision = value; }
        }
        /// <summary>
        /// The start value becomes the current value and is also kept in m_Default.
        /// </summary>
        public NoUnitDoubleValue(double _Init)
        {
            m_Default = _Init;
            m_Value = _Init;
        }
        #region Не реализовано

        public event EventHandler OnValueChanged;

        public bool SetValue(object _Sender, double _Value)
        {
            // Stored as given; the caller becomes the event sender.
            m_Value = _Value;
            OnValueChanged?.Invoke(_Sender, new VirtualValueEventArgs { IsValueChanged = true });
            return true;
        }

        public bool SetValue(object _Sender, string _Value)
        {
            // Parses with the current culture and default number styles. On failure the value
            // stays as it was and no event is raised.
            if (double.TryParse(_Value, out double val))
            {
                m_Value = val;
                OnValueChanged?.Invoke(_Sender, new VirtualValueEventArgs { IsValueChanged = true });
                return true;
            }
            return false;
        }

        public bool SetValue(object _Sender, string _Value, IValueOptions _ValueOptions)
        {
            // The options are not used; this behaves as the two-argument text overload.
            return SetValue(_Sender, _Value);
        }


        public bool SetValue(object _Sender, double _Value, string _Dimension)
        {
            // There are no dimensions, so a value carrying a dimension name is refused and nothing
            // changes.
            return false;
        }

        /// <summary>
        /// Both SetDimension overloads return false without effect.
        /// </summary>
        public bool SetDimension(object _Sender, string _Dimension)
        {
            return false;
        }

        public bool SetDimension(object _Sender, int _Dimension)
        {
            return false;
        }

        public bool SetValue(object _Sender, object _Value)
        {
            throw new NotImplementedException();
        }
        #endregion

        public IVirtualValue<double> Add(IVirtualValue<double> value)
        {
            throw new NotImplementedException();
        }

        public IVirtualValue<double> Subtract(IVirtualValue<double> value)
        {
            throw new NotImplementedException();
        }

        public IVirtualValue<double> Multiply(double value)
        {
            throw new NotImplementedException();
        }

        public IVirtualValue<double> Devide(double value)
        {
            throw new NotImplementedException();
        }

        public int CompareTo(object obj)
        {
            throw new NotImplementedException();
        }


        public bool SetUnit(object _Sender, IUnit _Unit, string _Dimension)
        {
            throw new NotImplementedException();
        }

        public bool SetUnit(object _Sender, IUnit _Unit, int _Dimension = 0)
        {
            throw new NotImplementedException();
        }
    }
}
