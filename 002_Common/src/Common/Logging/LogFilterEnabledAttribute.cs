/*
 * Opts a class into per-property level filtering in its logged structures.
 */
using System;

namespace Jalvorix.IxroNor.Common.Logging
{
    [AttributeUsage(AttributeTargets.Class)]
    public class LogFilterEnabledAttribute : Attribute
    { }
}
