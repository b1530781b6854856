using System;
using System.Linq;
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    /// <summary>
    /// A default unit.
    /// </summary>
    public class Unit : IUnit
    {

        /// <summary>
        /// Unit ID (all general purpose units are under 1024)
        /// </summary>
        public uint ID { get; }

        /// <summary>
        /// A set of available dimensions.
        /// </summary>
        public IDimension[] Dimensions { get; }


        /// <summary>
        /// Compares dimension names in order, not IDs, so two units with different IDs can still
        /// match.
        /// </summary>
        public bool AreEquals(IUnit value)
        {

            bool areEqual = true;

            // Differing dimension counts can never match, and the check also keeps the loop below
            // inside both arrays.
            if (Dimensions.Length != value.Dimensions.Length)
            {
                return false;
            }


            for (int i = 0; i < Dimensions.Length; i++)
            {
                if (Dimensions[i].Name != value.Dimensions[i].Name)
                {
                    areEqual = false;
                    break;
                }
            }


            return areEqual;
        }

        /// <summary>
        /// The default constructor. It is assumed that you initialise the ID with something >1024
        /// </summary>
        /// <param name="_ID"></param>
        /// <param name="_Dimensions"></param>
        public Unit(uint _ID, IDimension[] _Dimensions)
        {
            ID = _ID;
            Dimensions = _Dimensions;
        }


        
        /// <summary>
        /// Equality goes by ID alone; two nulls are equal, and null never equals a unit.
        /// </summary>
        public static bool operator ==(Unit a, Unit b) => ReferenceEquals(a, b) || (!(a is null) && !(b is null) && a.ID == b.ID);
        public static bool operator !=(Unit a, Unit b) => !(a == b);
        /// <summary>
        /// Units are equal if their IDs are equal
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Keeps Equals in line with the operators: the same ID means equal whatever the
            // dimensions.
            if (ReferenceEquals(this, obj)) return true;
            if (obj is null) return false;

            return obj is Unit unit && ID == unit.ID;
        }

        /// <summary>
        /// A hash code based on the unit ID
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hashing on ID matches Equals, so equal units land in the same hash bucket.
            return ID.GetHashCode();
        }
    }


    /// <summary>
    /// Defines a dimension (from neutral and to neutral spaces + name).
    /// <para/>Note: there is always some kind of metric that represents both presets. 
    /// <para/>Example: if we want to build the dimension Ampltitude : dBm/dBμV/... We have to choose mW for example and then fit other dimensions by mW base:
    /// <para/> - ToNeutral (dBμV (for example)): Value,dBuV => 0.001*(m*m/50.0) Units, mW;
    /// <para/> - FromNeutral: let P = value in mW, P = 10^(value_in_dBm/10.)*0.001 => value_in_dBm = 10*log10(P/(1.0E-3)) value,dBm;
    /// </summary>
    public class Dimension : IDimension
    {
        /// <summary>
        /// The Dimension name (e.g. °K, Hz 
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// A delegate that transforms a value to neutral space (dimension addition)
        /// </summary>
        public Func<double, double> ToNeutral { get; }


        /// <summary>
        /// A delegate that transforms a value from neutral space (dimension subtraction)
        /// </summary>
        public Func<double, double> FromNeutral { get; }

        /// <summary>
        /// The default constructor for a dimension
        /// </summary>
        /// <param name="_Name"></param>
        /// <param name="_ToNeutral"></param>
        /// <param name="_FromNeutral"></param>
        public Dimension(string _Name, Func<double, double> _ToNeutral, Func<double, double> _FromNeutral)
        {
            this.Name = _Name;
            this.ToNeutral = _ToNeutral;
            this.FromNeutral = _FromNeutral;
        }

       
    }


    /// <summary>
    /// Global units and amplitude conversions (neutral amplitude is dBm)
    /// </summary>
    public static class GlobalUnits
    {
        /// <summary>
        /// Main frequency unit
        /// </summary>
        [DALVIRA.SoftwareManager.Abstractions.Description("frequency")]
        public static Unit Freq_Unit;

        /// <summary>
        /// Main time unit
        /// </summary>
        [DALVIRA.SoftwareManager.Abstractions.Description("time")]
        public static Unit Time_Unit;

        /// <summary>
        /// The main thermanl amplitude unit
        /// </summary>
        [DALVIRA.SoftwareManager.Abstractions.Description("amplitude")]
        public static Unit Amp_Unit;

        /// <summary>
        /// The minimal amplitude unit to be shown
        /// </summary>
        [DALVIRA.SoftwareManager.Abstractions.Description("minamplitude")]
        public static Unit MinAmp_Unit;

        /// <summary>
        /// The generic ratio unit (dB, %, etc.)
        /// </summary>
        [DALVIRA.SoftwareManager.Abstractions.Description("ratio")]
        public static Unit Ratio_Unit;

        /// <summary>
        /// A percentage unit
        /// </summary>
        [DALVIRA.SoftwareManager.Abstractions.Description("%")]
        public static Unit Percent_Unit;

        /// <summary>
        /// The system has to know the impedance to perform amlitude conversion.
        /// </summary>
        public static double Impedance { get; set; }

        /// <summary>
        /// Creates a custom unit with the defined dimension. The dimension is neutral for itself.
        /// </summary>
        /// <param name="dimension">The dimension name</param>
        /// <returns>A resultant unit</returns>
        public static Unit CreateCustomUnit(string dimension)
        {

            // Every custom unit gets the same ID, so by ID equality all custom units compare
            // equal.
            uint ID = 1792;

            // Identity conversions make the single dimension its own neutral space.
            IDimension[] dims = { new Dimension(dimension, _Value => _Value, _Value => _Value) };

            Unit customUnit = new Unit(ID, dims);


            return customUnit;
        }


        /// <summary>
        /// It used for changes in unit cases (see ConfigLibrary)
        /// </summary>
        /// <param name="_Unit"></param>
        /// <param name="_bToNeutral"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public static Func<double, double> GetAmplitudeCodec(string _Unit, bool _bToNeutral)
        {
            // All codecs treat dBm as neutral; units are matched case-insensitively with ToLower.
            if (_bToNeutral)
            {
                switch (_Unit.ToLower())
                {

                    case "dbm":
                        return _Value => _Value;
                    case "dbµv":
                        {
                            // dBµV to dBm: amplitude in volts is 10^(x/20)/1e6, power is
                            // V²/Impedance. With 50 Ω, 107 dBµV gives about 0 dBm.
                            var ee = new Func<double, double>(_Value => 10.0 * Math.Log10(Math.Pow(Math.Pow(10.0, _Value / 20.0) / 1E6, 2.0) / (Impedance)) + 30.0);
                            return ee;
                        }
                    case "dbµw":
                        // dBµW to dBm is a fixed 30 dB offset: 30 dBµW = 0 dBm.
                        return _Value => _Value - 30.0;
                    case "w":
                        // Watts to dBm: 1 W gives 30 dBm. Zero gives negative infinity, and a
                        // negative value gives NaN.
                        return _Value => (10.0 * Math.Log10(_Value) + 30.0);
                    case "mw":
                        return _Value => (10.0 * Math.Log10(_Value / (1E3)) + 30.0);
                    case "µw":
                        return _Value => (10.0 * Math.Log10(_Value / (1E6)) + 30.0);
                    case "nw":
                        return _Value => (10.0 * Math.Log10(_Value / (1E9)) + 30.0);
                    case "pw":
                        return _Value => (10.0 * Math.Log10(_Value / (1E12)) + 30.0);
                    case "v":
                        // Power is V²/Impedance. With 50 Ω, 1 V gives 20 mW, about 13 dBm. This
                        // depends on Impedance being set first.
                        return _Value => (10.0 * Math.Log10(_Value * _Value / (Impedance)) + 30.0);
                    case "mv":
                        return _Value => (10.0 * Math.Log10(_Value * _Value * (1E-6) / (Impedance)) + 30.0);
                    case "µv":
                        return _Value => (10.0 * Math.Log10(_Value * _Value * (1E-12) / (Impedance)) + 30.0);
                    case "a":
                        // Power for a current is I²·Impedance.
                        return _Value => (10.0 * Math.Log10(_Value * _Value * (Impedance)) + 30.0);
                    case "ma":
                        return _Value => (10.0 * Math.Log10(_Value * _Value * (1E-6) * (Impedance)) + 30.0);
                    case "µa":
                        return _Value => (10.0 * Math.Log10(_Value * _Value * (1E-12) * (Impedance)) + 30);
                    default:
                        {
                            // Any unit not in this list throws, so callers must pass one of the
                            // names above.
                            throw new InvalidOperationException("Неизвестная единица измерения амплитуды");
                        }
                }
            }
            else
            {
                switch (_Unit.ToLower())
                {
                    case "dbm":
                        return _Value => _Value;
                    case "dbµv":
                        {
                            // Inverse of the dBµV codec: volts = sqrt(P_W·Impedance), then dBµV =
                            // 20·log10(V) + 120.
                            return _Value => (20.0 * Math.Log10(Math.Sqrt(Math.Pow(10, ((_Value - 30) / 10.0)) * (Impedance))) + 120);
                        }
                    case "dbµw":
                        return _Value => _Value + 30.0;
                    case "w":
                        // 30 dBm gives 10^0 = 1 W, and the other power units scale from that by
                        // powers of ten.
                        return _Value => (Math.Pow(10.0, ((_Value - 30.0) / 10.0)));
                    case "mw":
                        return _Value => (Math.Pow(10.0, ((_Value - 30.0) / 10.0)) * 1E3);
                    case "µw":
                        return _Value => (Math.Pow(10.0, ((_Value - 30.0) / 10.0)) * 1E6);
                    case "nw":
                        return _Value => (Math.Pow(10.0, ((_Value - 30.0) / 10.0)) * 1E9);
                    case "pw":
                        return _Value => (Math.Pow(10.0, ((_Value - 30.0) / 10.0)) * 1E12);
                    case "v":
                        // Volts = sqrt(P·Impedance). With 50 Ω, 0 dBm gives sqrt(0.05) ≈ 0.224 V.
                        return _Value => (Math.Sqrt(Math.Pow(10.0, (_Value - 30.0) / 10.0) * (Impedance)));
                    case "mv":
                        return _Value => (Math.Sqrt(Math.Pow(10.0, (_Value - 30.0) / 10.0) * (Impedance)) * 1E3);
                    case "µv":
                        return _Value => (Math.Sqrt(Math.Pow(10.0, (_Value - 30.0) / 10.0) * (Impedance)) * 1E6);
                    case "a":
                        // Amperes = sqrt(P/Impedance), so an Impedance of zero gives infinity.
                        return _Value => (Math.Sqrt(Math.Pow(10.0, (_Value - 30.0) / 10.0) / (Impedance)));
                    case "ma":
                        return _Value => (Math.Sqrt(Math.Pow(10.0, (_Value - 30.0) / 10.0) / (Impedance)) * 1E3);
                    case "µa":
                        return _Value => (Math.Sqrt(Math.Pow(10.0, (_Value - 30.0) / 10.0) / (Impedance)) * 1E6);

                    default:
                        {
                            throw new InvalidOperationException("Неизвестная единица измерения амплитуды");
                        }
                }

            }
        }
    }
}
