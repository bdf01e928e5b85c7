/*
 * Normalizes search input. Plates are trimmed and upper-cased, so " ab-12 " becomes "AB-12". Phone
 * numbers keep only digits, so "(12) 34-5" becomes "12345". Null or blank input gives an empty
 * string.
 */
using System;
using System.Linq;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;

internal static class ParkingBaseSearchTextHelper
{
    public static string CleanLicensePlate(string licensePlate)
    {
        //Trim
        //Capitalize
        return string.IsNullOrWhiteSpace(licensePlate) ? string.Empty : licensePlate.Trim().ToUpperInvariant();
    }

    public static string CleanPhoneNumber(string phoneNumber)
    {
        //Remove non-digit characters
        return string.IsNullOrWhiteSpace(phoneNumber)
            ? string.Empty
            : new string(phoneNumber.Where(char.IsDigit).ToArray());
    }
}
