/*
 * Declares an attribute that accepts one string and keeps nothing from it.
 */
using System;

// ReSharper disable once CheckNamespace
namespace A
{
    internal class AssemblyInfoAttribute : Attribute
    {
        #region Ctor/Dtor Methods

        public AssemblyInfoAttribute(string str)
        {
        }

        #endregion Ctor/Dtor Methods
    }
}
