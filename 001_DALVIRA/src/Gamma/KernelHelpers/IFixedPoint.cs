/*
 * Pairs one value held as both a raw integer and a double.
 */
namespace Gamma.KernelHelpers
{
    interface IFixedPoint<integerType> where integerType : struct
    {
        integerType intValue { get; set; }
        double doubleValue { get; set; }
    }
}
