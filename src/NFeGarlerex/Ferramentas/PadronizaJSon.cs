using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;


namespace NFeGarlerex.Ferramentas
{
    /// <summary>
    /// Renames dictionary keys recursively, for example "data_emissao" to "sDataEmissao".
    /// </summary>
    internal class PadronizaJSon
    {
        internal Dictionary<string, object> PadronizaNomeNoJson(Dictionary<string, object> DictOriginal)
        {
            Dictionary<string, object> DictResultado = new Dictionary<string, object>();

            foreach (var item in DictOriginal)
            {
                string nomeChave = TrocaNomeKey(item.Key);
                object valorChave = item.Value;

                if (valorChave is Dictionary<string, object>)
                {
                    DictResultado[nomeChave] = PadronizaNomeNoJson((Dictionary<string, object>)valorChave);
                }
                else if (valorChave is ArrayList)
                {
                    // Entries are replaced inside the original ArrayList, so the caller's input
                    // changes as well. An entry that is not a dictionary is kept as it is.
                    ArrayList listaChaves = (ArrayList)valorChave;

                    for (int x = 0; x < listaChaves.Count; x++)
                    {
                        if (!(listaChaves[x] is Dictionary<string, object>)) continue;
                        listaChaves[x] = PadronizaNomeNoJson((Dictionary<string, object>)listaChaves[x]);
                    }
                    DictResultado[nomeChave] = listaChaves;
                }
                else
                {
                    DictResultado[nomeChave] = valorChave;
                }
            }
            return DictResultado;
        }

        /// <summary>
        /// Splits the key on underscores, capitalises the first letter of each part and adds the
        /// prefix "s".
        /// </summary>
        private static string TrocaNomeKey(string keyAntiga)
        {
            StringBuilder keyNova = new StringBuilder();
            string[] partes = keyAntiga.Split(new char[] { '_' });
            keyNova.Append("s");
            foreach (string s in partes)
            {
                // An empty part, from a doubled or trailing underscore or an empty key, is skipped.
                if (s.Length == 0) continue;
                keyNova.Append(s.Substring(0, 1).ToUpper());
                keyNova.Append(s.Substring(1));
            }

            return keyNova.ToString();
        }
    }
}
