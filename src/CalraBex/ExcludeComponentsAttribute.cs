/*
 * Declares a class-level attribute that stores the component types passed to its constructor.
 */
using System;

namespace CalraBex
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ExcludeComponentsAttribute : Attribute
    {
        public Type[] Types;

        public ExcludeComponentsAttribute(params Type[] excludeTypes)
        {
            Types = excludeTypes;
        }
    }
}
