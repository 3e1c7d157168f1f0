/*
 * Validates a product licence key for a CPF/CNPJ, using a per-user registry cache before calling
 * the licence SOAP service. ValidarLicenca normalises its inputs, then blocks on
 * ConsultarValidadeLicenca. That method first reads a cached expiry date with LerRegistroWindows
 * and calls the remote service only when no cached date exists or the cached date has passed. A
 * valid date returned by the service is written back with AddLicencaNoRegWindows, capped at three
 * months ahead, so the cache shares one encoded key/value format between the reader and the
 * writer.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Win32;


namespace NFeGarlerex.Ferramentas
{
    class ValidaLicenca
    {
        /// <summary>
        /// The member names become registry subkey names under the vendor key, and the numeric
        /// values are sent to the service as iCodGrupoProd. Renaming a member changes where its
        /// cache lives, and renumbering changes what the server is asked.
        /// </summary>
        internal enum Produto
        {
            CTeLibrary = 1,
            NFSeLibrary = 4,
            NFeLibrary = 3,
            DarumaFramework = 5,
            AcronLibs = 6
        }

        /// <summary>
        /// Outcome of one check: cStat is -99 on every failure path and 0 on success.
        /// </summary>
        internal class ValidaLicencaResultado
        {
            public bool Sucesso { get; set; }
            public string msgRetLiteral { get; set; } = String.Empty;
            public int cStat { get; set; }
        }

        /// <summary>
        /// Appended to both the value name and the value data before Base64 encoding, and stripped
        /// again after decoding on read.
        /// </summary>
        private const string hashRegistroWindows = "*Aj#82";

        /// <summary>
        /// When tipoAmbiente is 2 or exibirErro is false, this returns true without consulting the
        /// cache or the server, and the out values stay "" and 0.
        /// </summary>
        internal static bool ValidarLicenca(string licenca, int tipoAmbiente, Produto libraryOrigem, out string msgRetLiteral, out int cStat, bool exibirErro, String cnpjCpf)
        {
            msgRetLiteral = "";
            cStat = 0;
            if (tipoAmbiente == 2)
                return true;

            // Spaces are removed from the key so that registry entries and server lookups match
            // regardless of how the key was typed.
            licenca = licenca.Replace(" ", "");

            if (cnpjCpf != "")
                cnpjCpf = TrataDados.TratarCNPJCPF(cnpjCpf);
            if (!exibirErro)
            {
                return true;
            }
            else
            {
                // Blocks the caller until the async check finishes, and GetResult rethrows any
                // exception unwrapped.
                var retorno = ConsultarValidadeLicenca(cnpjCpf, libraryOrigem, licenca).GetAwaiter().GetResult();
                msgRetLiteral = retorno.msgRetLiteral;
                cStat = retorno.cStat;
                return retorno.Sucesso;
            }

        }

        private static async Task<ValidaLicencaResultado> ConsultarValidadeLicenca(String cnpjCpf, Produto libraryOrigem, String codLicenca)
        {
            if (String.IsNullOrEmpty(codLicenca))
            {
                return new ValidaLicencaResultado
                {
                    Sucesso = false,
                    msgRetLiteral = "a chave da licença não foi informada.",
                    cStat = -99
                };
            }
            // A CPF has 11 digits and a CNPJ has 14. Any other length fails here before any
            // registry or network access.
            if (String.IsNullOrEmpty(cnpjCpf) || ((cnpjCpf.Length != 11) && (cnpjCpf.Length != 14)))
            {
                return new ValidaLicencaResultado
                {
                    Sucesso = false,
                    msgRetLiteral = "o CNPJ/CPF do licenciado não é válido ou não foi informado.",
                    cStat = -99
                };
            }

            DateTime validade = LerRegistroWindows(libraryOrigem, codLicenca, cnpjCpf);
            // DateTime.MinValue means no matching cache entry was found. A cached date earlier
            // than today also forces a server query, while today or later skips the network
            // entirely.
            if ((validade == DateTime.MinValue) || (validade < DateTime.Now.Date))
            {
                String vValidade = "";
                ControleLicencasWSSoapTypeClient control = new ControleLicencasWSSoapTypeClient();

                try
                {
                    // The product's enum number is passed as the group code.
                    vValidade = (await control.GetValidadeLicencaLibrariesAsync(codLicenca, cnpjCpf, (int)libraryOrigem)).ToString();
                }
                catch (Exception)
                {
                    return new ValidaLicencaResultado
                    {
                        Sucesso = false,
                        msgRetLiteral = "Erro ao consultar a licença.\nNão foi possível acessar o servidor. Possíveis causas são:\n-Problema na conexão com a internet.\n-Serviço indisponível no momento.\n-Configuração do proxy.\n-Antivírus.",
                        cStat = -99
                    };
                }

                // An empty reply means the server knows no valid licence for this pair. The
                // identifier is formatted only for the message text.
                if (String.IsNullOrEmpty(vValidade))
                {
                    if (cnpjCpf.Length == 14)
                    {
                        // The zero placeholders restore leading digits, so "01234567000189"
                        // becomes 1234567000189 and formats as "01.234.567/0001-89".
                        ulong cnpjCpfVal = Convert.ToUInt64(cnpjCpf);
                        cnpjCpf = cnpjCpfVal.ToString(@"00\.000\.000\/0000\-00");
                    }
                    else if (cnpjCpf.Length == 11)
                    {
                        ulong cnpjCpfVal = Convert.ToUInt64(cnpjCpf);
                        cnpjCpf = cnpjCpfVal.ToString(@"000\.000\.000\-00");
                    }
                    return new ValidaLicencaResultado
                    {
                        Sucesso = false,
                        msgRetLiteral = "falha na validação da chave.\nDetalhe: A chave informada (" + codLicenca + ") está expirada ou não é válida para o CNPJ/CPF informado (" + cnpjCpf + "). Contate o suporte@fornecedor.example informando esta mensagem de erro completa.",
                        cStat = -99
                    };
                }

                // A reply that is not a parseable date throws FormatException out of this method,
                // because it sits outside the try block.
                validade = DateTime.Parse(vValidade);
                if ((validade == DateTime.MinValue) || (validade < DateTime.Now.Date))
                {
                    if (cnpjCpf.Length == 14)
                    {
                        ulong cnpjCpfVal = Convert.ToUInt64(cnpjCpf);
                        cnpjCpf = cnpjCpfVal.ToString(@"00\.000\.000\/0000\-00");
                    }
                    else if (cnpjCpf.Length == 11)
                    {
                        ulong cnpjCpfVal = Convert.ToUInt64(cnpjCpf);
                        cnpjCpf = cnpjCpfVal.ToString(@"000\.000\.000\-00");
                    }
                    return new ValidaLicencaResultado
                    {
                        Sucesso = false,
                        msgRetLiteral = "falha na validação da chave.\nDetalhe: A chave informada (" + codLicenca + ") está expirada ou não é válida para o CNPJ/CPF informado (" + cnpjCpf + "). Contate o suporte@fornecedor.example informando esta mensagem de erro completa.",
                        cStat = -99
                    };
                }
                else if (validade > DateTime.Now.Date)
                {
                    // Example: a reply one year ahead is stored as now plus three months, so the
                    // licence is rechecked online at least that often.
                    if (DateTime.Now.AddMonths(3) < validade)
                        validade = DateTime.Now.AddMonths(3);
                    AddLicencaNoRegWindows(cnpjCpf, libraryOrigem, validade, codLicenca);
                }
            }

            return new ValidaLicencaResultado
            {
                Sucesso = true,
                msgRetLiteral = libraryOrigem.ToString() + ": Licença válida.",
                cStat = 0
            };
        }

        /// <summary>
        /// Scans every subkey under the product key and returns the first stored date whose decoded
        /// name matches both the identifier and the key. It returns DateTime.MinValue when the key
        /// path is missing or nothing matches.
        /// </summary>
        private static DateTime LerRegistroWindows(Produto libraryOrigem, String codLicenca, String cnpjCpf)
        {
            RegistryKey rk = Registry.CurrentUser;
            String cValidade = "";
            String[] cCodigos = { };
            try
            {
                rk = rk.OpenSubKey("Software");
                if (rk != null) rk = rk.OpenSubKey("Garlerex");
                if (rk != null) rk = rk.OpenSubKey(libraryOrigem.ToString());

            }
            catch (Exception) { }

            if (rk != null)
            {
                // Every value that fails decoding, splitting or parsing is skipped by the empty
                // catch, so one corrupt entry does not stop the search.
                foreach (String subkeyName in rk.GetSubKeyNames())
                {
                    using (RegistryKey subkey = rk.OpenSubKey(subkeyName))
                    {
                        foreach (String valueName in subkey.GetValueNames())
                        {
                            try
                            {
                                var concatString = Encoding.Default.GetString(Convert.FromBase64String(valueName));
                                var containsHash = concatString.Contains(hashRegistroWindows);
                                if (containsHash)
                                {
                                    concatString = concatString.Replace(hashRegistroWindows, "");
                                    // The decoded name has the form identifier|key, matching what
                                    // AddLicencaNoRegWindows writes.
                                    cCodigos = concatString.Split('|');
                                }
                                if ((cCodigos[0] == cnpjCpf) && (cCodigos[1] == codLicenca))
                                {
                                    cValidade = Encoding.Default.GetString(Convert.FromBase64String(subkey.GetValue(valueName).ToString()));
                                    if (containsHash)
                                        containsHash = cValidade.Contains(hashRegistroWindows);
                                    if (containsHash)
                                        cValidade = cValidade.Replace(hashRegistroWindows, "");
                                    // The date is parsed with the current culture, the same
                                    // culture that produced it through validade.ToString() when it
                                    // was written.
                                    return DateTime.Parse(cValidade);
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                }
                rk.Close();
                return DateTime.MinValue;
            }
            else
                return DateTime.MinValue;
        }

        /// <summary>
        /// Writes one value in Software\vendor\product\Licenca. The name encodes the identifier and
        /// key, and the data encodes the expiry date. SetValue with the same name overwrites the
        /// earlier date, and any registry error is swallowed.
        /// </summary>
        private static void AddLicencaNoRegWindows(String cnpjCpf, Produto libraryOrigem, DateTime validade, String codLicenca)
        {
            string base64EncodedNomeValor = System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(cnpjCpf + "|" + codLicenca + hashRegistroWindows));
            string base64EncodedValor = System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(validade.ToString() + hashRegistroWindows));

            RegistryKey rk = Registry.CurrentUser;
            try
            {
                rk = rk.OpenSubKey("Software", true);
                rk = rk.CreateSubKey("Garlerex");
                rk = rk.CreateSubKey(libraryOrigem.ToString());
                rk = rk.CreateSubKey("Licenca");
                rk.SetValue(base64EncodedNomeValor, base64EncodedValor);
            }
            catch (Exception) { }
            rk.Close();
        }
    }
}
