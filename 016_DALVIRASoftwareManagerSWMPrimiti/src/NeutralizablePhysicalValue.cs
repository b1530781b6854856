/*
 * Holds a double in the unit's current dimension and converts through that dimension's neutral
 * form (ToNeutral and FromNeutral) when the dimension changes or when values in different
 * dimensions are combined. m_Value is read in the current Dimension. SetDimension converts it so
 * the physical amount stays the same, while SetUnit and the Value setter reassign it without
 * conversion. SetValue(string) reads a number with an optional dimension-name suffix, matched by
 * prefix; ToString produces that same shape. On success, the Value setter, SetDimension and the
 * numeric and text SetValue overloads raise OnValueChanged, with flags for whether the value, the
 * dimension or both changed; SetUnit raises no event.
 */
using System;
using System.Globalization;
using System.Linq;
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    /// <summary>
    /// Нейтрализуемая физическая величина.
    /// <para>Может переводиться в нейтральную единицу системы и обратно</para>
    /// </summary>
    public class NeutralizablePhysicalValue : PhysicalValue
    {
        /// <summary>
        /// Number on the current Dimension's scale, not in neutral form.
        /// </summary>
        private double m_Value;
        /// <summary>
        /// Initial value recorded by the constructor.
        /// </summary>
        private double m_Default;
        /// <summary>
        /// Scratch field shared by SetDimension and SetValue(string). It holds the neutral form
        /// during a dimension switch, or the parsed number during text input, and carries no
        /// meaning between calls.
        /// </summary>
        private double l_Value;
        /*------------------------------------------------------------------------------------------------------------------------------------------------*/
        #region Common
        public override bool IsNeutralizable	/* < NeutralizablePhysicalValue - вернет true> */
        {
            get { return true; }
        }

        public override event EventHandler OnValueChanged;	/* < Информаиция об изменении значения> */
        /// <summary>
        /// Сырое значение. Получать и устанавливать только в отображаемой единице!
        /// <para><![CDATA[value - задать значение в известной единице]]></para>
        /// </summary>
        public override double Value
        {
            get { return m_Value; }
            set 
            {
                // Assigned as already in the current dimension, with no conversion; this instance
                // is reported as the sender.
                m_Value = value;
                if (OnValueChanged != null)
                    OnValueChanged(this, new PhysicalValueEventArgs() { IsDimensionChanged = false, IsValueChanged = true });
            }
        }
        /// <summary>
        ///Установить физическую величину
        /// <para>_Value - задать значение в известной единице</para>
        /// </summary>
        public override bool SetValue(object _Sender, /* < вызывающий> */double _Value)
        {
            // Unlike the Value setter, the argument is taken as neutral and converted into the
            // current dimension. For a dimension whose FromNeutral divides by 1000, passing 2500
            // stores 2.5.
            m_Value = Dimension.FromNeutral(_Value);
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
            // Prefix match: the first dimension whose name starts with the text wins, so an empty
            // string matches the first dimension. On a failed match nothing is changed.
            IDimension l_Dim = Unit.Dimensions.Where(dim => dim.Name.StartsWith(_Dimension, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            if (l_Dim == null)
                return false;
            // The number is stored as given in the matched dimension, not converted from the
            // previous dimension.
            m_Value = _Value;
            Dimension = l_Dim;
            if (OnValueChanged != null)
                OnValueChanged(_Sender, new PhysicalValueEventArgs() { IsDimensionChanged = true, IsValueChanged = true });
            return true;
        }

        #region Methods

        public override bool SetDimension(object _Sender, string _Dimension)
        {
            // The neutral form is captured before Dimension is replaced, so the same amount can be
            // re-expressed. For example, 2 in a dimension whose ToNeutral multiplies by 1000
            // becomes 2000, and FromNeutral of a factor-1 dimension keeps it as 2000.
            l_Value = Dimension.ToNeutral(m_Value);
            // On a failed match the current dimension is kept.
            IDimension l_Dim = Unit.Dimensions.Where(dim => dim.Name.StartsWith(_Dimension, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            // A failed match returns before m_Value is touched; only the scratch l_Value has been
            // overwritten.
            if (l_Dim == null)
                return false;
            Dimension = l_Dim;
            m_Value = Dimension.FromNeutral(l_Value);
            if (OnValueChanged != null)
                OnValueChanged(_Sender, new PhysicalValueEventArgs() { IsDimensionChanged = true, IsValueChanged = false });
            return true;
        }

        public override bool SetUnit(object _Sender, IUnit _Unit, string _Dimension)
        {
            // An empty name selects the first dimension; a non-empty name that matches nothing
            // leaves the unit and dimension as they were and returns false.
            IDimension l_Dim = _Unit.Dimensions[0];
            if (_Dimension.Length > 0)
                l_Dim = _Unit.Dimensions.Where(dim => dim.Name.StartsWith(_Dimension, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            if (l_Dim == null)
                return false;
            // Unit and dimension are replaced without converting m_Value and without an event, so
            // the stored number is then read in the new dimension as it stands.
            Unit = _Unit;
            Dimension = l_Dim;
            return true;
        }

        public override bool SetUnit(object _Sender, IUnit _Unit, int _Dimension = 0)
        {
            // Selects the dimension by index, with no value conversion and no event.
            Unit = _Unit;
            Dimension = Unit.Dimensions[_Dimension];
            return true;
        }

        public override bool SetValue(object _Sender, string _Value)
        {
            string[] l_Tegs;
            //Выберем включается ли единица в строку ...
            l_Tegs = _Value.Trim().Split(' ');
            // With several tokens, the last one is treated as a dimension name only if some
            // dimension name starts with it, ignoring case. Otherwise all tokens are glued back
            // without spaces, so '1 000' becomes '1000' when no dimension name starts with '000'.
            if (l_Tegs.Length > 1)
            {
                //Проверим включается ли единица измерения в строковое представление
                if (Unit.Dimensions.Where(dim => dim.Name.StartsWith(l_Tegs[l_Tegs.Length - 1], StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() == null)
                { // не включается - собьерем в обратно
                    _Value = string.Join("", l_Tegs);
                    l_Tegs = new string[] { _Value };
                }
                else
                {
                    // Everything before the last token is joined without spaces. For example, '1
                    // 234.5 km' gives the number '1234.5' and the suffix 'km', provided some
                    // dimension name starts with 'km'.
                    l_Tegs = new string[] { string.Join("", l_Tegs, 0, l_Tegs.Length - 1), l_Tegs[l_Tegs.Length - 1] };//всю строку до последнего знака без пробелов - значение
                    //последний знак - единица измерения
                }
            }
            // l_IsNotchangeDim ends up true only when a suffix selected a dimension whose name
            // differs from the current one; it is passed on as IsDimensionChanged.
            bool l_IsNotchangeDim = false;
            bool l_IsTransform = true;

            #region Преобразование ноля
            // A leading point gets a zero in front, so '.5' is parsed as '0.5'.
            if(l_Tegs[0].Length > 0 && l_Tegs[0][0]=='.')
            {
                l_Tegs[0] = l_Tegs[0].Insert(0, "0");
            }
            #endregion

            // The current culture is tried first and the invariant culture second, so '1.5' still
            // parses where the decimal separator is a comma. These styles do not allow thousands
            // separators. On failure false is returned with only l_Value changed.
            if (!(double.TryParse(l_Tegs[0], NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowExponent, CultureInfo.CurrentCulture, out l_Value) || double.TryParse(l_Tegs[0], NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out l_Value)))
                return false;

            if (l_Tegs.Length > 1)
            {
                // The previous name is kept to detect whether the suffix switched dimension.
                string l_Dim = Dimension.Name;
                Dimension = Unit.Dimensions.Where(dim => dim.Name.StartsWith(l_Tegs[1], StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                if (Dimension == null)
                {
                    l_IsTransform = false;
                }
                else
                {
                    // With a suffix, the number is stored as written in the selected dimension,
                    // with no neutral conversion.
                    m_Value = l_Value;
                    l_IsNotchangeDim = (l_Dim != Dimension.Name);
                }

            }
            else
            {
                // Without a suffix, the number is read as neutral and converted, as in
                // SetValue(object, double). So '2' and '2' followed by the current dimension name
                // store the same number only when that dimension's FromNeutral leaves 2 unchanged.
                m_Value = Dimension.FromNeutral(l_Value);
            }

            if (l_IsTransform)
            {
                if (OnValueChanged != null)
                    OnValueChanged(_Sender, new PhysicalValueEventArgs() { IsDimensionChanged = l_IsNotchangeDim, IsValueChanged = true });
            }
            return l_IsTransform;
        }

        public override bool SetValue(object _Sender, string _Value, IValueOptions _ValueOptions)
        {
            // The options are not used; parsing and the event are those of the two-argument text
            // overload.
            return SetValue(_Sender, _Value);
        }
        #endregion

        #endregion
        /*------------------------------------------------------------------------------------------------------------------------------------------------*/
        #region Construction
        /// <summary>
        /// Создает нейтрализируемую физическую величину
        /// </summary>
        /// <param name="_Unit"> Еденица измерения</param>
        /// <param name="_Dimension"> Размерность</param>
        /// <param name="_InitialValue"> Начальное значение(в выбранной еденице измерения)</param>
        public NeutralizablePhysicalValue(IUnit _Unit, string _Dimension, double _InitialValue)
            : base(_Unit)
        {
            // The initial value is taken as already in the chosen dimension.
            m_Value = _InitialValue;
            m_Default = m_Value;
            Unit = _Unit;
            // Picks the first dimension whose name starts with _Dimension, ignoring case; an empty
            // string picks the first dimension.
            Dimension = Unit.Dimensions.Where(dim => dim.Name.StartsWith(_Dimension, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();;
        }
        /// <summary>
        /// Привести к строковому виду
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Under a lock on this instance, formats the number with DisplayPrecision, then adds a
            // space and the dimension name. SetValue(string) reads this shape back as a number in
            // that dimension.
            lock (this)
            {
                return Value.ToString(DisplayPrecision) + " " + Dimension.Name;
            }
        }
        #endregion
        /*------------------------------------------------------------------------------------------------------------------------------------------------*/
        #region Переопределенное
        public override bool SetDimension(object _Sender, int _Dimension)
        {
            // The neutral form is taken before the bounds check. An index at or past the end
            // returns false with m_Value and Dimension unchanged.
            l_Value = Dimension.ToNeutral(m_Value);
            if (_Dimension >= Unit.Dimensions.Length)
                return false;
            Dimension = Unit.Dimensions[_Dimension];
            m_Value = Dimension.FromNeutral(l_Value);
            if (OnValueChanged != null)
                OnValueChanged(_Sender, new PhysicalValueEventArgs() { IsDimensionChanged = true, IsValueChanged = false });
            return true;
        }

        public override bool SetValue(object _Sender, object _Value)
        {
            throw new NotImplementedException();
        }

        #endregion

        public override int CompareTo(object obj)
        {
            // Both null and any other type fail the is test and throw.
            if (!(obj is NeutralizablePhysicalValue))
                throw new InvalidOperationException("Comparing with wrong type");
            // The subtraction converts obj into this value's dimension, and the sign of the
            // difference gives -1, 0 or 1; for example, 3 minus 5 gives -2 and returns -1. A NaN
            // difference makes Math.Sign throw ArithmeticException.
            return Math.Sign((this - (obj as NeutralizablePhysicalValue)).Value);
        }

        public override IVirtualValue<double> Add(IVirtualValue<double> value)
        {
            // Delegates to the operator, so the sum is in this value's unit and dimension.
            return  this + (value as NeutralizablePhysicalValue);
        }

        public override IVirtualValue<double> Subtract(IVirtualValue<double> value)
        {
            return this - (value as NeutralizablePhysicalValue);
        }

        public override IVirtualValue<double> Multiply(double value)
        {
            // Returns a new value in the same unit and dimension; this instance is not changed and
            // no event is raised.
            return new NeutralizablePhysicalValue(Unit, Dimension.Name, Value * value);
        }

        public override IVirtualValue<double> Devide(double value)
        {
            // Division by zero follows double arithmetic, giving infinity or NaN.
            return new NeutralizablePhysicalValue(Unit, Dimension.Name, Value / value);
        }

        #region Arifmetic and Comparisons

        /// <summary>
        /// Оператор сложения двух физических величин
        /// </summary>
        public static NeutralizablePhysicalValue operator +(NeutralizablePhysicalValue phV1, NeutralizablePhysicalValue phV2)
        {
            // Only values whose units share an ID can be combined; any other pair throws
            // InvalidOperationException.
            if (phV1.Unit.ID == phV2.Unit.ID)
            {
                // Names are compared ignoring case. When they differ, phV2 goes through neutral
                // into phV1's dimension, so the result is always in phV1's dimension. For example,
                // 1 in a factor-1 dimension plus 2 in a dimension whose ToNeutral multiplies by
                // 1000 gives 1 + 2000 = 2001.
                if (string.Compare(phV1.Dimension.Name, phV2.Dimension.Name, true) == 0)
                    return new NeutralizablePhysicalValue(phV1.Unit, phV1.Dimension.Name, phV1.Value + phV2.Value);
                else
                    return new NeutralizablePhysicalValue(phV1.Unit, phV1.Dimension.Name, phV1.Value + phV1.Dimension.FromNeutral(phV2.Dimension.ToNeutral(phV2.Value)));
            }
            else
                throw new InvalidOperationException("Невозможно произвести сложение двух разных физических величин!");
        }

        /// <summary>
        /// Оператор вычитания двух физических величин 
        /// </summary>
        public static NeutralizablePhysicalValue operator -(NeutralizablePhysicalValue phV1, NeutralizablePhysicalValue phV2)
        {
            if (phV1.Unit.ID == phV2.Unit.ID)
            {
                // Same rules as addition: phV2 is converted into phV1's dimension when the names
                // differ, and the result stays in phV1's dimension.
                if (string.Compare(phV1.Dimension.Name, phV2.Dimension.Name, true) == 0)
                    return new NeutralizablePhysicalValue(phV1.Unit, phV1.Dimension.Name, phV1.Value - phV2.Value);
                else
                    return new NeutralizablePhysicalValue(phV1.Unit, phV1.Dimension.Name, phV1.Value - phV1.Dimension.FromNeutral(phV2.Dimension.ToNeutral(phV2.Value)));
            }
            else
                throw new InvalidOperationException("Невозможно произвести вычитание двух разных физических величин!");
        }

        /// <summary>
        /// Оператор сравнения двух физических величин
        /// </summary>
        public static bool operator <(NeutralizablePhysicalValue phV1, NeutralizablePhysicalValue phV2)
        {
            if (phV1.Unit.ID == phV2.Unit.ID)
            {
                // Values in different dimensions are compared in neutral form, so both sides are
                // measured on one scale.
                if (string.Compare(phV1.Dimension.Name, phV2.Dimension.Name, true) == 0)
                    return phV1.Value < phV2.Value;
                else
                    return phV1.Dimension.ToNeutral(phV1.Value) < phV2.Dimension.ToNeutral(phV2.Value);
            }
            else
                throw new InvalidOperationException("Невозможно произвести сравнение двух разных физических величин!");
        }

        /// <summary>
        /// Оператор сравнения двух физических величин
        /// </summary>
        public static bool operator >(NeutralizablePhysicalValue phV1, NeutralizablePhysicalValue phV2)
        {
            if (phV1.Unit.ID == phV2.Unit.ID)
            {
                // Mirrors the less-than operator, with the same unit check and neutral comparison.
                if (string.Compare(phV1.Dimension.Name, phV2.Dimension.Name, true) == 0)
                    return phV1.Value > phV2.Value;
                else
                    return phV1.Dimension.ToNeutral(phV1.Value) > phV2.Dimension.ToNeutral(phV2.Value);
            }
            else
                throw new InvalidOperationException("Невозможно произвести сравнение двух разных физических величин!");
        }
        #endregion

    }
}
