/*
 * Problem category values backed by long; they start at 1, so the default 0 matches no member.
 */
namespace Jalvorix.IxroNor.Agent.Model;

public enum ProblemCategoryType : long
{
    Regular = 1,
    EVCharger = 2
}
