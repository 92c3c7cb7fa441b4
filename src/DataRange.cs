/*
 * Generic holder for a minimum and maximum value of one type.
 */
namespace BELDARIO.Exam.BLL
{
    public class DataRange<T>
    {
        public T Min { get; set; }

        public T Max { get; set; }
    }
}
