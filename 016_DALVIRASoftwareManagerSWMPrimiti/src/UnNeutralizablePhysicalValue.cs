/*
 * Keeps a separate double for each dimension of the unit, in an array laid out like
 * Unit.Dimensions. The current dimension is a selector of one slot rather than a scale to convert
 * into. dimensionKeys maps each exact dimension name to its slot, and m_DefaultDimensionIndex with
 * Dimension marks the slot that Value, ToString and arithmetic read. Switching dimension never
 * converts; it shows the number already stored for that dimension. Arithmetic and comparisons
 * therefore work only between values with the same unit ID and dimension name, and throw
 * InvalidOperationException otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    /// <summary>
    /// Не нейтрализуемая физическая величина
    /// </summary>
    public class UnNeutralizablePhysicalValue : PhysicalValue
    {
        /// <summary>
        /// One number per dimension, indexed like Unit.Dimensions. Its length comes from the
        /// constructor's array, or from the unit once ApplyUnit reallocates it.
        /// </summary>
        internal double[] m_Value;
        /// <summary>
        /// Copy of the initial values, reallocated together with m_Value in ApplyUnit.
        /// </summary>
        internal double[] m_Default;
        /// <summary>
        /// Maps exact, case-sensitive names to slot indices. It is used by the name lookups in
        /// SetValue and SetDimension, whereas SetUnit(string) matches by prefix.
        /// </summary>
        Dictionary<string, int> dimensionKeys = new Dictionary<string, int>();
        /// <summary>
        /// Slot of the current dimension; it is always set together with Dimension.
        /// </summary>
        int m_DefaultDimensionIndex = 0;
        /*------------------------------------------------------------------------------------------------------------------------------------------------*/
        #region Common
        public override bool IsNeutralizable
        {
            get { return false; }
        }
        /// <summary>
        /// Сырое значение. Получать и устанавливать только в отображаемой единице системы!
        /// <para><![CDATA[value - задать значение в известной единице]]></para>
        /// </summary>
        public override double Value
        {
            get { return m_Value[m_DefaultDimensionIndex]; }
            set
            {
                // Writes only the current slot; the numbers for other dimensions stay as they
                // were.
                m_Value[m_DefaultDimensionIndex] = value;
                if (OnValueChanged != null)
                    OnValueChanged(this, new PhysicalValueEventArgs() { IsDimensionChanged = false, IsValueChanged = true });
            }
        }

        public override event EventHandler OnValueChanged;      /*< < Информаиция об изменении значения> */
        public override bool SetValue(object _Sender, /* < вызывающий> */double _Value)
        {
            // Stored as given in the current slot; this type does no neutral conversion.
            m_Value[m_DefaultDimensionIndex] = _Value;
            if (OnValueChanged != null)
                OnValueChanged(_Sender, new PhysicalValueEventArgs() { IsDimensionChanged = false, IsValueChanged = true });
            return true;
            
        }
        /// <summary>
        ///Установка величины с проверкой
        /// </summary>
        /// <param name="_Sender">вызывающий</param>
        /// <param name="_Value">величина</param>
        /// <param name="_Dimension">размерность</param>
        /// <returns>true - все ок</returns>
        public override bool SetValue(object _Sender, double _Value, string _Dimension)
        {
            // The name must match a key exactly, including case; on a miss nothing changes.
            if (!dimensionKeys.ContainsKey(_Dimension))
                return false;
            // The number goes into the named dimension's slot, and that dimension becomes current.
            m_Value[dimensionKeys[_Dimension]] = _Value;
            m_DefaultDimensionIndex = dimensionKeys[_Dimension];
            Dimension = Unit.Dimensions[m_DefaultDimensionIndex];
            if (OnValueChanged != null)
                OnValueChanged(_Sender, new PhysicalValueEventArgs() { IsDimensionChanged = true, IsValueChanged = true });
            return true;
        }
        #region Methods

        public override bool SetDimension(object _Sender, string _Dimension)
        {
            if (!dimensionKeys.ContainsKey(_Dimension))
                return false;
            // Only selects the slot, so Value now reads whatever was last stored for that
            // dimension. For example, with slots [5, 12] and current index 0, switching to the
            // second name makes Value read 12.
            m_DefaultDimensionIndex = dimensionKeys[_Dimension];
            Dimension = Unit.Dimensions[m_DefaultDimensionIndex];
            if (OnValueChanged != null)
                OnValueChanged(_Sender, new PhysicalValueEventArgs() { IsDimensionChanged = true, IsValueChanged = false });
            return true;
        }

        public override bool SetDimension(object _Sender, int _Dimension)
        {
            // An index at or past the end returns false with nothing changed; otherwise the slot
            // is selected without conversion.
            if (_Dimension >= Unit.Dimensions.Length)
                return false;
            m_DefaultDimensionIndex = _Dimension;
            Dimension = Unit.Dimensions[m_DefaultDimensionIndex];
            if (OnValueChanged != null)
                OnValueChanged(_Sender, new PhysicalValueEventArgs() { IsDimensionChanged = true, IsValueChanged = false });
            return true;
        }

        public override bool SetUnit(object _Sender, IUnit _Unit, string _Dimension)
        {
            // The index, the key map and the value array follow the new unit's layout.
            int l_Index = 0;
            if (_Dimension.Length > 0)
            {
                // Case-insensitive prefix match: the first matching dimension wins, and no match
                // returns false before anything changes.
                l_Index = Array.FindIndex(_Unit.Dimensions, dim => dim.Name.StartsWith(_Dimension, StringComparison.InvariantCultureIgnoreCase));
                if (l_Index < 0)
                    return false;
            }
            ApplyUnit(_Unit, l_Index);
            return true;
        }

        private void ApplyUnit(IUnit _Unit, int _Index)
        {
            // The index is read first, so an out-of-range index throws before any field is
            // touched.
            var l_Dim = _Unit.Dimensions[_Index];
            // Fresh zeroed arrays are allocated when there is no unit yet, when the unit ID
            // differs or when the slot count differs. Otherwise the stored numbers carry over to
            // the same-shaped unit.
            if (Unit == null || Unit.ID != _Unit.ID || m_Value.Length != _Unit.Dimensions.Length)
            {
                m_Value = new double[_Unit.Dimensions.Length];
                m_Default = new double[_Unit.Dimensions.Length];
            }
            Unit = _Unit;
            // The key map is rebuilt from the new unit's names; a repeated name makes Add throw
            // ArgumentException.
            dimensionKeys.Clear();
            for (int i = 0; i < _Unit.Dimensions.Length; i++)
                dimensionKeys.Add(_Unit.Dimensions[i].Name, i);
            // No OnValueChanged event is raised for a unit change.
            m_DefaultDimensionIndex = _Index;
            Dimension = l_Dim;
        }

        public override bool SetUnit(object _Sender, IUnit _Unit, int _Dimension = 0)
        {
            ApplyUnit(_Unit, _Dimension);
            return true;
        }

        public override bool SetValue(object _Sender, string _Value)
        {
            // Wraps the call with options whose IsResetDefault is false; the options only reach
            // listeners through the event arguments.
            ValueOptions _opt = new ValueOptions() { IsResetDefault = false };
            return SetValue(_Sender, _Value, _opt);
        }

        public override bool SetValue(object _Sender, string _Value, IValueOptions _ValueOptions)
        {
            // Splits on single spaces without trimming. The first token is the number and only the
            // second is read as a dimension name, so later tokens are ignored, and a double space
            // leaves an empty name that matches no key.
            string[] l_Tegs = _Value.Split(' ');
            bool l_IsNotchangeDim = false;
            string l_Dim;
            bool l_IsTransform = true;
            double l_tmp;
            // double.TryParse without a culture argument uses the current culture; a leading space
            // leaves an empty first token, which fails here.
            if (double.TryParse(l_Tegs[0], out l_tmp))
            {
                if (l_Tegs.Length > 1)
                {
                    l_Dim = Dimension.Name;
                    // Exact key lookup; for example, '3 kg' works only if some dimension is named
                    // exactly 'kg'.
                    if (!dimensionKeys.ContainsKey(l_Tegs[1]))
                        l_IsTransform = false;
                    else
                    {
                        m_DefaultDimensionIndex = dimensionKeys[l_Tegs[1]];
                        Dimension = Unit.Dimensions[m_DefaultDimensionIndex];
                        // True when the suffix switched to another dimension; it is passed on as
                        // IsDimensionChanged.
                        l_IsNotchangeDim = (l_Dim != Dimension.Name);
                        m_Value[m_DefaultDimensionIndex] = l_tmp;
                    }

                }
                else
                {
                    // Without a unit the number is stored as given, like the double overload.
                    m_Value[m_DefaultDimensionIndex] = l_tmp;
                }

                if (OnValueChanged != null)
                    OnValueChanged(_Sender, new PhysicalValueEventArgs() { IsDimensionChanged = l_IsNotchangeDim, IsValueChanged = true, PhysicalValueOptions = _ValueOptions });
            }
            else
                l_IsTransform = false;
            return l_IsTransform;
        }
        #endregion

        #endregion
        /*------------------------------------------------------------------------------------------------------------------------------------------------*/
        #region Construction
        /// <summary>
        /// Создание физической величины
        /// </summary>
        /// <param name="_Unit"> Единица измерения</param>
        /// <param name="_InitialValues"> Массив начальных значений для каждой размерности единицы</param>
        /// <param name="_DefaultDimension"> Размерность по умолчанию</param>
        public UnNeutralizablePhysicalValue(IUnit _Unit, double[] _InitialValues, string _DefaultDimension)
            : base(_Unit)
        {
            // Unit is assigned again after the base constructor. The initial values are then
            // copied into two separate arrays, so the caller's array is not shared.
            Unit = _Unit;
            m_Value = new double[_InitialValues.Length];
            m_Default = new double[_InitialValues.Length];
            _InitialValues.CopyTo(m_Value, 0);
            _InitialValues.CopyTo(m_Default, 0);
            // Every dimension name becomes a key; a repeated name throws ArgumentException.
            for (int i = 0; i < _Unit.Dimensions.Length; i++)
            {
                dimensionKeys.Add(_Unit.Dimensions[i].Name, i);
            }
            // _DefaultDimension must be an exact key; an unknown name throws KeyNotFoundException.
            m_DefaultDimensionIndex = dimensionKeys[_DefaultDimension];
            Dimension = _Unit.Dimensions[m_DefaultDimensionIndex];
        }

        /// <summary>
        /// Привести к строковому виду
        /// </summary>
        public override string ToString()
        {
            // Under a lock on this instance, formats the current slot with DisplayPrecision, then
            // adds a space and the dimension name. SetValue(string) parses this shape when that
            // name is a key.
            lock (this)
                return Value.ToString(DisplayPrecision) + " " + Dimension.Name;
        }
        #endregion

        /*------------------------------------------------------------------------------------------------------------------------------------------------*/

        #region Переопределенное
        public override bool SetValue(object _Sender, object _Value)
        {
            throw new NotImplementedException();
        }
        #endregion

        public override int CompareTo(object obj)
        {
            // Both null and any other type fail the is test and throw.
            if (!(obj is UnNeutralizablePhysicalValue))
                throw new InvalidOperationException("Comparing with wrong type");
            UnNeutralizablePhysicalValue l_Other = obj as UnNeutralizablePhysicalValue;
            // Both operators require the same unit ID and dimension name, so comparing values in
            // different dimensions throws rather than returning an order.
            if (this < l_Other)
                return -1;
            if (this > l_Other)
                return 1;
            return 0;
        }

        public override IVirtualValue<double> Add(IVirtualValue<double> value)
        {
            // Delegates to the operator, which also updates this instance's current slot in place.
            return this + (value as UnNeutralizablePhysicalValue);
        }

        public override IVirtualValue<double> Subtract(IVirtualValue<double> value)
        {
            return this - (value as UnNeutralizablePhysicalValue);
        }

        public override IVirtualValue<double> Multiply(double value)
        {
            // The constructor copies m_Value, so only the copy's current slot is scaled and this
            // instance is unchanged. For example, slots [2, 7] at index 0 times 3 give [6, 7].
            UnNeutralizablePhysicalValue phV = new UnNeutralizablePhysicalValue(Unit, m_Value,Dimension.Name);
            phV.m_Value[m_DefaultDimensionIndex] *= value;
            return phV;
        }

        public override IVirtualValue<double> Devide(double value)
        {
            UnNeutralizablePhysicalValue phV = new UnNeutralizablePhysicalValue(Unit, m_Value, Dimension.Name);
            // Division by zero follows double arithmetic, giving infinity or NaN in that slot.
            phV.m_Value[m_DefaultDimensionIndex] /= value;
            return phV;
        }

        #region Arifmetic and Comparisons
        /// <summary>
        /// Оператор сложения двух физических величин
        /// <para>В phV1 будет записан результат! </para>
        /// </summary>
        public static UnNeutralizablePhysicalValue operator +(UnNeutralizablePhysicalValue phV1, UnNeutralizablePhysicalValue phV2)
        {
            // Unit IDs must match, and dimension names must match ignoring case; there is no
            // conversion between slots.
            if (phV1.Unit.ID == phV2.Unit.ID)
            {
                if (string.Compare(phV1.Dimension.Name, phV2.Dimension.Name, true) == 0)
                {
                    // l_NewValues is phV1's own array, so phV1's current slot is updated in place
                    // before the constructor copies the array into the result. For example, phV1
                    // slots [4, 9] at index 0 plus a phV2 reading 1 leave both phV1 and the result
                    // at [5, 9].
                    double[] l_NewValues = phV1.m_Value;
                    l_NewValues[phV1.m_DefaultDimensionIndex] = l_NewValues[phV1.m_DefaultDimensionIndex] + phV2.Value;
                    return new UnNeutralizablePhysicalValue(phV1.Unit, l_NewValues, phV1.Dimension.Name);
                }
                else
                    throw new InvalidOperationException("Невозможно произвести сложение двух разных единиц измерения!");
            }
            else
                throw new InvalidOperationException("Невозможно произвести сложение двух разных физических величин!");
        }
        /// <summary>
        /// Оператор вычитания двух физических величин 
        /// <para>В phV1 будет записан результат! </para>
        /// </summary>
        public static UnNeutralizablePhysicalValue operator -(UnNeutralizablePhysicalValue phV1, UnNeutralizablePhysicalValue phV2)
        {
            if (phV1.Unit.ID == phV2.Unit.ID)
            {

                if (string.Compare(phV1.Dimension.Name, phV2.Dimension.Name, true) == 0)
                {
                    // As in addition, phV1's array is changed in place and then copied into the
                    // result.
                    double[] l_NewValues = phV1.m_Value;
                    l_NewValues[phV1.m_DefaultDimensionIndex] = l_NewValues[phV1.m_DefaultDimensionIndex] - phV2.Value;
                    return new UnNeutralizablePhysicalValue(phV1.Unit, l_NewValues, phV1.Dimension.Name);
                }
                else
                    throw new InvalidOperationException("Невозможно произвести вычитание двух разных единиц измерения!");
            }
            else
                throw new InvalidOperationException("Невозможно произвести вычитание двух разных физических величин!");
        }
        /// <summary>
        /// Оператор сравнения двух физических величин
        /// </summary>
        public static bool operator <(UnNeutralizablePhysicalValue phV1, UnNeutralizablePhysicalValue phV2)
        {
            // Compares the current slots directly; different dimensions or units throw.
            if (phV1.Unit.ID == phV2.Unit.ID)
            {
                if (string.Compare(phV1.Dimension.Name, phV2.Dimension.Name, true) == 0)
                    return phV1.Value < phV2.Value;
                else
                    throw new InvalidOperationException("Невозможно произвести сравнение двух разных единиц измерения!");
            }
            else
                throw new InvalidOperationException("Невозможно произвести сравнение двух разных физических величин!");
        }
        /// <summary>
        /// Оператор сравнения двух физических величин
        /// </summary>
        public static bool operator >(UnNeutralizablePhysicalValue phV1, UnNeutralizablePhysicalValue phV2)
        {
            // Mirrors the less-than operator, with the same checks and no conversion.
            if (phV1.Unit.ID == phV2.Unit.ID)
            {
                if (string.Compare(phV1.Dimension.Name, phV2.Dimension.Name, true) == 0)
                    return phV1.Value > phV2.Value;
                else
                    throw new InvalidOperationException("Невозможно произвести сравнение двух разных единиц измерения!");
            }
            else
                throw new InvalidOperationException("Невозможно произвести сравнение двух разных физических величин!");
        }
        #endregion
    }
}
