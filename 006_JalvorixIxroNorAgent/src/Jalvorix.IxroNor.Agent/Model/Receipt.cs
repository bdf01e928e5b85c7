namespace Jalvorix.IxroNor.Agent.Model
{
    public class Receipt
    {
        public string? CustomerName { get; set; }

        public string? CustomerEmail { get; set; }

        public string? CashCreditAmount { get; set; }

        public string? ParkingLocation { get; set; }

        public string? DateOfTransaction { get; set; }

        public string? Address { get; set; }

        public string? City { get; set; }

        public string? StateProvince { get; set; }

        public string? ZipCode { get; set; }

        public string? Phone { get; set; }

        public string? LicensePlate { get; set; }
    }
}
