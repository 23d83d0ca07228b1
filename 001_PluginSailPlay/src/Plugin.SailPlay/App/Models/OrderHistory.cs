/*
 * One row of a guest's order history. The date, time, number and price are all preformatted
 * strings.
 */
namespace Plugin.SailPlay.App.Models
{
    /// <summary>
    /// Строка истории заказов гостя
    /// </summary>
    public class OrderHistory
    {
        public int Id { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string OrderNum { get; set; }
        public string OrderPrice { get; set; }
    }
}
