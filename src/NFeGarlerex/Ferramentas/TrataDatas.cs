/*
 * Reparses a culture-formatted date string and returns it as year-month-day text.
 */
using System;

namespace NFeGarlerex.Ferramentas
{
    internal class TrataDatas
    {
        internal static string DataYyyMmDd(string dataOrigem)
        {
            DateTime dt = Convert.ToDateTime(dataOrigem);

            return string.Format("{0:yyy-MM-dd}", dt);

        }
    }
}
