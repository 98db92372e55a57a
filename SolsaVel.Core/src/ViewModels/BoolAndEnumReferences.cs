/*
 * Mutable objects holding a single bool or enum value; BoolReference also converts implicitly from
 * bool and defines true/false operators, so an instance can be tested directly in an if or while
 * condition.
 */
using System;
using System.Collections.Generic;

using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace SolsaVel.Core.ViewModels
{
    public class BoolReference
    {
        public bool Value { get; set; }

        public BoolReference()
        {
            Value = false;
        }

        public BoolReference(bool value)
        {
            Value = value;
        }

        public static implicit operator BoolReference(bool val)
        {
            return new BoolReference(val);
        }

        /// <summary>
        /// A null reference or an unset value counts as false here.
        /// </summary>
        public static bool operator true(BoolReference val)
          => (val?.Value).GetValueOrDefault();

        /// <summary>
        /// Mirrors operator true: null or Value false yields true, so null is treated as false.
        /// </summary>
        public static bool operator false(BoolReference val)
          => !(val?.Value == true);
    }

    public class EnumReference<T> where T : Enum
    {
        public T Value { get; set; }

        public EnumReference()
        {
            Value = default(T);
        }

        public EnumReference(T type)
        {
            Value = type;
        }
    }
}
