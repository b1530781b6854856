/*
 * Abstract base for values held as a double, with a settable unit and dimension. Subclasses supply
 * the value itself, the change event and every setting, unit and arithmetic operation. The base
 * stores the unit passed to the constructor, bridges the untyped Value to the double one, and
 * keeps two precision format strings.
 */
using System;
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    /// <summary>
    ///     Представляет абстрактную физическую величину
    /// </summary>
    public abstract class PhysicalValue : IVirtualValue<Double>
    {


        #region Fields
        /// <summary>
        /// Display and menu precision both start as the custom numeric format "0.###", which gives
        /// up to three decimals and drops trailing zeros: 2.5 shows as "2.5" and 1.23456 as
        /// "1.235".
        /// </summary>
        private string m_precision = "0.###";
        private string m_precisionMenu = "0.###";
        #endregion
        #region Properties

        /// <inheritdoc />
        public IUnit Unit { get; set; }

        /// <inheritdoc />
        public IDimension Dimension { get; set; }

        /// <inheritdoc />
        public abstract bool IsNeutralizable { get; }

        /// <inheritdoc />
        public abstract Double Value { get; set; }

        object IVirtualValue.Value
        {
            get
            {
                // Reads go through the abstract Value, so a subclass's getter logic also applies
                // to untyped callers.
                return this.Value;
            }
            set
            {
                // Unboxing needs exactly a boxed double: a boxed int or float throws
                // InvalidCastException, so integer input has to be converted before it reaches
                // this setter.
                this.Value = (double)value;
            }
        }

        #region Precision
        /// <inheritdoc />
        public string DisplayPrecision
        {
            get
            {
                return this.m_precision;
            }
            set
            {
                // Only the setter takes the lock, on the instance itself; reads are unlocked and
                // return whichever string was last stored.
                lock (this)
                {
                    this.m_precision = value;
                }
            }
        }
        /// <inheritdoc />
        public string MenuPrecision
        {
            get
            {
                return this.m_precisionMenu;
            }
            set
            {
                lock (this)
                {
                    this.m_precisionMenu = value;
                }
            }
        }
        #endregion
        #endregion
        #region Events
        /// <inheritdoc />
        public abstract event EventHandler OnValueChanged;
        #endregion
        #region Methods
        /// <summary>
        ///     Basic physicalvalue constructor
        /// </summary>
        /// <param name="_Unit">Unit of Physical Value</param>
        public PhysicalValue(IUnit _Unit)
        {
            // Dimension is not set here and stays null until a subclass or caller assigns it.
            this.Unit = _Unit;
        }




        /// <inheritdoc />
        public abstract bool SetValue(object _Sender, String _Value);

        /// <inheritdoc />
        public abstract bool SetValue(object _Sender, String _Value, IValueOptions _ValueOptions);

        /// <inheritdoc />
        public abstract bool SetValue(object _Sender, Double _Value);

        /// <inheritdoc />
        public abstract bool SetValue(object _Sender, Double _Value, string _Dimension);

        /// <inheritdoc />
        public abstract bool SetDimension(object _Sender, String _Dimension);

        /// <inheritdoc />
        public abstract bool SetDimension(object _Sender, int _Dimension);

        /// <inheritdoc />
        public abstract bool SetValue(object _Sender, object _Value);

        /// <inheritdoc />
        public abstract bool SetUnit(object _Sender, IUnit _Unit, string _Dimension);

        /// <inheritdoc />
        public abstract bool SetUnit(object _Sender, IUnit _Unit, int _Dimension = 0);

        /// <inheritdoc />
        public abstract int CompareTo(object obj);

        /// <inheritdoc />
        public abstract IVirtualValue<double> Add(IVirtualValue<double> value);

        /// <inheritdoc />
        public abstract IVirtualValue<double> Subtract(IVirtualValue<double> value);

        /// <inheritdoc />
        public abstract IVirtualValue<double> Multiply(double value);

        /// <inheritdoc />
        public abstract IVirtualValue<double> Devide(double value);
        #endregion
    }
}
