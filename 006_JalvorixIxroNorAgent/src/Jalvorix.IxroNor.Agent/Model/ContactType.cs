/*
 * Lists contact kinds; Primary is declared first and so is the default value, zero.
 */
namespace Jalvorix.IxroNor.Agent.Model;

public enum ContactType
{
    Primary,
    Mobile,
    Office,
    Home
}
