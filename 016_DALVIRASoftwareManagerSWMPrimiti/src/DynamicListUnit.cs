/*
 * Models a unit whose dimensions are a fixed list of names given as strings, each wrapped in a
 * ListDimension with an empty pseudonym. Each instance draws a new ID from a static counter shared
 * by all instances of this class. AreEquals compares two units by dimension name and position. The
 * == and != operators compare each position through the ListDimension operators, which also look
 * at the pseudonym.
 */
using System;
using System.Collections.Generic;
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    /// <inheritdoc cref="IUnit"/>
    public class DynamicListUnit : IListUnit
    {
        /// <inheritdoc />
        public uint ID { get; }

        /// <summary>
        ///     Variable with last id
        /// </summary>
        private static uint UnitID = 10;

        /// <inheritdoc />
        public IDimension[] Dimensions { get => this.dimensions; }

        /// <inheritdoc />
        public bool AreEquals(IUnit value)
        {
            // Order matters: units built from {"A","B"} and {"B","A"} have the same length but
            // differ at index 0, so the loop stops there and false is returned.
            bool isEquals = true;
            if (this.Dimensions.Length != value.Dimensions.Length)
                return false;

            for (int i = 0; i < this.Dimensions.Length; i++)
            {
                if (!(Dimensions[i].Name == value.Dimensions[i].Name))
                {
                    isEquals = false;
                    break;
                }
            }
            return isEquals;
        }

        /// <summary>
        /// Holds ListDimension objects through array covariance; the Dimensions getter hands out
        /// this same array rather than a copy.
        /// </summary>
        private ISCPISupportDimension[] dimensions;

        /// <summary>
        ///     Constructor List Unit
        /// </summary>
        public DynamicListUnit(string[] _dimensions)
        {
            // The counter starts at 10 and is raised before it is read, so the first unit created
            // gets ID 11, the next 12, and so on.
            UnitID++;
            this.ID = UnitID;
            this.dimensions = new ListDimension[_dimensions.Length];
            for (int i = 0; i < _dimensions.Length; i++)
            {
                // Every pseudonym is the empty string, so equality through ListDimension comes
                // down to comparing the names.
                this.dimensions[i] = new ListDimension(_dimensions[i], "");
            }
        }
        /// <inheritdoc />
        public ISCPISupportDimension GetUnit(string unit)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        ///     Is Equal operator
        /// </summary>
        /// <param name="a">This</param>
        /// <param name="b">Other</param>
        /// <returns>is equal</returns>
        public static bool operator ==(DynamicListUnit a, IUnit b)
        {
            if (a.Dimensions.Length != b.Dimensions.Length)
                return false;
            for (int i = 0; i < a.Dimensions.Length; i++)
            {
                // A dimension of b that is not a ListDimension becomes null here, and the
                // ListDimension operator then reports a mismatch unless a's entry is null too.
                if ((a.Dimensions[i] as ListDimension) != b.Dimensions[i] as ListDimension)
                    return false;
            }
            return true;
        }

        /// <summary>
        ///     Is not equal operator
        /// </summary>
        /// <param name="a">This</param>
        /// <param name="b">Other</param>
        /// <returns>is not equal</returns>
        public static bool operator !=(DynamicListUnit a, IUnit b)
        {
            if (a.Dimensions.Length != b.Dimensions.Length)
                return true;
            for (int i = 0; i < a.Dimensions.Length; i++)
            {
                if ((a.Dimensions[i] as ListDimension) != b.Dimensions[i] as ListDimension)
                    return true;
            }
            return false;
        }
        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Equals and GetHashCode keep the reference behaviour of object; only the operators
            // compare contents.
            return base.Equals(obj);
        }
        /// <inheritdoc />
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

}
