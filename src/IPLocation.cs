/*
 * Holds country and area strings, both initially empty; getCopy builds a new instance carrying the
 * same two values.
 */
using System;

namespace BELDARIO.Exam.BLL
{
    public class IPLocation
    {
        public String country, area;

        public IPLocation()
        {
            country = area = "";
        }

        public IPLocation getCopy()
        {
            IPLocation ret = new IPLocation();
            ret.country = country;
            ret.area = area;
            return ret;
        }
    }
}
