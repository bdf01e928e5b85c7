/*
 * Extends CallBase so that assigning a call type also seeds the number list with a parker or
 * emergency number entry.
 */
using Jalvorix.IxroNor.CC4All.Models.Enums;

namespace Jalvorix.IxroNor.Agent.Model;

public class Call : CallBase
{
    public override CallType? CallType
    {
        get => base.CallType;
        set
        {
            base.CallType = value;

            // Seeding happens only when Numbers is null or empty, or when an outbound call holds
            // exactly one entry. Because && binds tighter than ||, IsOutbound qualifies only the
            // count-of-one case, so an inbound call with one entry keeps it.
            if (value.HasValue && 
                ( Numbers is null
                  || Numbers.Count == 0 
                  || IsOutbound && Numbers.Count == 1))
            {
                var number = new Number
                {
                    Value = value is CallType.EmergencyInbound
                        ? EmergencyNumber
                        : ParkerNumber,
                    CustomerDataId = null,
                    Type = value is CallType.EmergencyInbound
                        ? CustomerDataType.Emergency
                        : CustomerDataType.Parker,
                    Valid = true,
                    ValidationMethod = ValidationMethod.ANI,
                    ValidationUri = null,
                    ValidationTime = 0
                };
                if (Numbers is null)
                {
                    Numbers = [number];
                }
                else
                {
                    // This replaces the last entry rather than appending, so re-assigning the type
                    // on an outbound call with one number still leaves exactly one entry.
                    if (Numbers.Count > 0)
                        Numbers.RemoveAt(Numbers.Count - 1);
                    Numbers.Add(number);
                }
            }
        }
    }
}
