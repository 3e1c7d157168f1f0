// Stand-in for the tax authority's web services behind NFe_Util_2G: in-process, with in-memory
// state for the life of the process. Each service takes the request message of the public layout
// and answers with the layout's reply message.
using System;

namespace NFe_Util_2G
{
    internal static partial class Autorizador
    {
        private static readonly object trava = new object();

        /// <summary>A date and time as the public layouts write them (AAAA-MM-DDThh:mm:ssTZD).</summary>
        internal static string DataHora(DateTime momento)
        {
            return momento.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
        }
    }
}
