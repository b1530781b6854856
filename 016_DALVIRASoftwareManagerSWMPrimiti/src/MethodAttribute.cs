/*
 * Declares an empty attribute type that adds no members of its own.
 */
using System;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    public class MethodAttribute : Attribute
    {
    }
}
