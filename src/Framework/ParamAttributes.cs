/*
 * Declares attributes that carry no behavior of their own. DoubleArrayParam and ListParam add a
 * Mutable flag defaulting to false, and ListParam also holds a Type defaulting to bool.
 */
using System;

namespace FennoTor.Halcon.Framework
{
    public class IntParamAttribute : Attribute
    {
    }

    public class DoubleParamAttribute : Attribute
    {
    }

    public class DoubleArrayParamAttribute : Attribute
    {
        public bool Mutable = false;
    }

    public class StringParamAttribute : Attribute
    {
    }

    public class OperatorParamAttribute : Attribute
    {
    }

    public class ListParamAttribute : Attribute
    {
        public Type T = typeof(bool);
        public bool Mutable = false;
    }
}
