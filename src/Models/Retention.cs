/*
 * Model for one retention row, a count kept under a day and number pair. Update(null) leaves the
 * count unchanged, and any value replaces it.
 */
namespace Sellerix.UserRetention.DAL.Models
{
    public class Retention
    {
        public Retention()
        {
        }

        public Retention(int date, int number)
        {
            Date = date;
            Number = number;
        }

        public Retention(int date, int number, int count) : this(date, number)
        {
            Count = count;
        }

        public int Date { get; set; }

        public int Number { get; set; }

        public int Count { get; set; }

        public void Update(int? count)
        {
            Count = count ?? Count;
        }
    }
}
