/*
 * A named dimension for list units, with an SCPI pseudonym fixed at construction. It has no
 * conversion to a neutral value, so reading ToNeutral or FromNeutral throws NotSupportedException.
 * The == and != operators compare by name and pseudonym, while Equals and GetHashCode stay with
 * the reference identity inherited from object.
 */
using System;
namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    internal class ListDimension : ISCPISupportDimension
    {
        public string Name { get; }

        public string SCPIpseudonym { get; }

        string ISCPISupportDimension.SCPIpseudonym
        {
            get
            {
                return this.SCPIpseudonym;
            }

            set
            {
                value.ToString();
            }
        }

        public Func<double, double> ToNeutral
        {
            get
            {
                throw new NotSupportedException("Перечисляемые величины не могут иметь нейтрализаторов");
            }
        }

        public Func<double, double> FromNeutral
        {
            get
            {
                throw new NotSupportedException("Перечисляемые величины не могут иметь нейтрализаторов");
            }
        }

        public ListDimension(string name, string pseudonym)
        {
            this.Name = name;
            this.SCPIpseudonym = pseudonym;
        }

        public static bool operator ==(ListDimension a, ListDimension b)
        {
            // A null operand is equal only to another null.
            if ((object)a == null || (object)b == null)
                return ReferenceEquals(a, b);
            // Two separate instances built with the same name and pseudonym compare equal:
            // ("A","") equals ("A","") but not ("A","x").
            return a.Name == b.Name && a.SCPIpseudonym == b.SCPIpseudonym;
        }

        public static bool operator !=(ListDimension a, ListDimension b)
        {
            return !(a == b);
        }
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
