/*
 * A unit with no dimensions and a fixed ID of 119; AreEquals compares only IDs, so any unit
 * reporting that ID counts as equal, whatever its type.
 */
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    /// <inheritdoc cref="IUnit"/>
    public class EventUnit : IUnit
    {
        /// <inheritdoc />
        public uint ID
        {
            get => 119;
        }

        /// <inheritdoc />
        public IDimension[] Dimensions
        {
            get => this.emptyDim;
        }

        /// <inheritdoc />
        public bool AreEquals(IUnit value)
        {
            return this.ID == value.ID;
        }

        private IDimension[] emptyDim = new IDimension[] { };
    }
}
