/*
 * Translates a Telerik grid FilterOperator into a short lowercase string token, for example
 * IsLessThanOrEqualTo becomes "lte" and DoesNotContain becomes "doesnotcontain".
 */
using System;
using Telerik.Windows.Data;

namespace Jalvorix.IxroNor.Agent.Helpers;

internal static class RadGridViewExtensions
{
    public static string ToApiFilterOperator(this FilterOperator op)
    {
        // Any operator without an arm here throws a plain Exception naming the operator, so
        // callers must pass only the listed operators or catch it.
        return op switch
        {
            FilterOperator.IsEqualTo => "eq",
            FilterOperator.IsNotEqualTo => "neq",

            FilterOperator.IsNull => "isnull",
            FilterOperator.IsNotNull => "isnotnull",

            FilterOperator.IsLessThan => "lt",
            FilterOperator.IsLessThanOrEqualTo => "lte",
            FilterOperator.IsGreaterThan => "gt",
            FilterOperator.IsGreaterThanOrEqualTo => "gte",

            FilterOperator.StartsWith => "startswith",
            FilterOperator.EndsWith => "endswith",
            FilterOperator.Contains => "contains",
            FilterOperator.DoesNotContain => "doesnotcontain",

            FilterOperator.IsEmpty => "isempty",
            FilterOperator.IsNotEmpty => "isnotempty",

            _ => throw new Exception($"Unsupported operator '{op}'.")
        };
    }
}
