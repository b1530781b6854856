/*
 * Holds a plain int with no unit: Unit and Dimension are null, and the dimension setters return
 * false. The number starts at zero, since the constructor sets nothing. It changes through the
 * numeric and text SetValue overloads, which raise OnValueChanged with IsValueChanged set.
 * DisplayPrecision and MenuPrecision share one format string.
 */
using System;
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    public class NoUnitIntegerValue : IVirtualValue<int>
    {
        int m_Value;
        /// <summary>
        /// Fixed-point with three decimals by default; this one field backs both precision
        /// properties.
        /// </summary>
        private string m_precision = "f3";
        public int Value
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
        public NoUnitIntegerValue()
        {
        }

        object IVirtualValue.Value
        {
            get
            {
                // The non-generic view returns the int boxed.
                return Value;
            }
            set
            {
            }
        }

        #region Не реализовано

        public event EventHandler OnValueChanged;

        public IVirtualValue<int> Add(IVirtualValue<int> value)
        {
            throw new NotImplementedException();
        }

        public int CompareTo(object obj)
        {
            throw new NotImplementedException();
        }

        public IVirtualValue<int> Devide(double value)
        {
            throw new NotImplementedException();
        }

        public IVirtualValue<int> Multiply(double value)
        {
            throw new NotImplementedException();
        }

        public bool SetDimension(object _Sender, string _Dimension)
        {
            return false;
        }

        public bool SetDimension(object _Sender, int _Dimension)
        {
            return false;
        }

        public bool SetValue(object _Sender, int _Value)
        {
            // Stored as given; the caller becomes the event sender.
            m_Value = _Value;
            OnValueChanged?.Invoke(_Sender, new VirtualValueEventArgs { IsValueChanged = true });
            return true;
        }

        public bool SetValue(object _Sender, string _Value)
        {
            // int.TryParse with the current culture accepts only whole numbers. Input such as
            // '2.5', or a number outside the int range, returns false, leaves the value unchanged
            // and raises no event.
            if (int.TryParse(_Value, out int val))
            {
                m_Value = val;
                OnValueChanged?.Invoke(_Sender, new VirtualValueEventArgs { IsValueChanged = true });
                return true;
            }
            return false;
        }

        public bool SetValue(object _Sender, string _Value, IValueOptions _ValueOptions)
        {
            // The options are not used.
            return SetValue(_Sender, _Value);
        }

        public bool SetValue(object _Sender, int _Value, string _Dimension)
        {
            // With no dimensions, a value carrying a dimension name is refused.
            return false;
        }

        public bool SetValue(object _Sender, object _Value)
        {
            throw new NotImplementedException();
        }

        public IVirtualValue<int> Subtract(IVirtualValue<int> value)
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
        #endregion
    }
}
