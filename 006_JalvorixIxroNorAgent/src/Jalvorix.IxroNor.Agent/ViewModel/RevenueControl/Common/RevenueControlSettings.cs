namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common
{
    /// <summary>
    /// Параметры, которые по идее уже должны куда-то передаться.
    /// </summary>
    public class RevenueControlSettings
    {
        /// <summary>
        /// Площадка для оплаты
        /// </summary>
        public long LotId { get; set; }

        /// <summary>
        /// Проезд для оплаты
        /// </summary>
        public long LaneId { get; set; }

        /// <summary>
        /// Id текущего звонка
        /// </summary>
        public string? CallId { get; set; }
    }
}
