/*
 * Fetches public company data for a CNPJ from the ReceitaWS REST service and returns it as XML.
 * The method normalises both CNPJs, runs a local validator (true means rejected) and checks the
 * licence against the licensee CNPJ. It then makes a blocking GET, blanks JSON nulls, standardises
 * field names, converts the result to XML and strips punctuation from the sCnpj value. codRetorno
 * is 0 on success, the HTTP status on a non-success reply, -1 on a validation or transport
 * failure, and -2 on any other exception.
 */
using NFeGarlerex.Ferramentas;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using static NFeGarlerex.Ferramentas.ValidaLicenca;

namespace NFeGarlerex.Servicos
{
    class ConsultaDadosCNPJ
    {
        /// <summary>
        /// One HttpClient is created per instance and reused by every call made on that instance.
        /// </summary>
        private readonly HttpClient _client;
        public ConsultaDadosCNPJ()
        {
            _client = new HttpClient();
        }
        internal bool ConsultarDadosCNPJ(string CNPJ, out string dadosEmpresa, out string msgRetorno, out int codRetorno, string token, string CNPJLicenciado, string chLicenca, Produto library)
        {
            msgRetorno = string.Empty;
            dadosEmpresa = string.Empty;
            codRetorno = 0;

            CNPJ = TrataDados.TratarCNPJCPF(CNPJ);
            CNPJLicenciado = TrataDados.TratarCNPJCPF(CNPJLicenciado);
            chLicenca = chLicenca.Trim();

            // The CNPJs checked here are the normalised ones, so an input that TratarCNPJCPF turns
            // into an empty string is rejected.
            if (validarConsultaDadosCNPJ(CNPJ, CNPJLicenciado, chLicenca, out msgRetorno, out codRetorno))
            {
                return false;
            }

            //Valida licença com base no cnpj licenciado/chave de licença
            if (!ValidaLicenca.ValidarLicenca(chLicenca, 1, library, out msgRetorno, out codRetorno, true, CNPJLicenciado))
            {
                return false;
            }

            string url = "https://receitaws.com.br/v1/cnpj/" + CNPJ;
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Add("Accept", "application/json");

                // This sets TLS 1.2 for the whole process, not just this request, so other
                // connections in the process use it too.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                // .Result blocks until the reply arrives, and a failed send surfaces as an
                // AggregateException, which is handled below as -1.
                using (var response = _client.SendAsync(request).Result)
                {

                    if (response.IsSuccessStatusCode)
                    {
                        // IsSuccessStatusCode covers exactly 200 to 299, so in this branch
                        // codRetorno always ends up as 0.
                        codRetorno = (int)response.StatusCode;
                        if (codRetorno >= 200 && codRetorno <= 299)
                        {
                            codRetorno = 0;
                        }

                        var result = response.Content.ReadAsStringAsync().Result;

                        // Each null value in the JSON becomes an empty string before it is
                        // deserialized; text that contains the word null is kept.
                        result = Regex.Replace(result, @"(?<=[:\[,]\s*)null(?=\s*[,\]}])", "\"\"");

                        var jss = new JavaScriptSerializer();
                        // The top-level JSON must be an object. An array or invalid text throws
                        // here and lands in the general catch with -2.
                        var dict = jss.Deserialize<Dictionary<string, object>>(result);

                        PadronizaJSon padroniza = new PadronizaJSon();
                        dict = padroniza.PadronizaNomeNoJson(dict);

                        // The dictionary is serialised again so that the XML converter works from
                        // the renamed fields rather than the raw reply.
                        result = jss.Serialize(dict);

                        dadosEmpresa = ConverteJsonParaXml.ConverterJsonParaXml(result);

                        int indexIni = dadosEmpresa.IndexOf("<sCnpj>");
                        int indexEnd = dadosEmpresa.IndexOf("</sCnpj>");
                        // This reads the first sCnpj element. If the element is missing, IndexOf
                        // gives -1, Substring throws, and the call ends with -2.
                        string cnpjFormatado = dadosEmpresa.Substring(indexIni + 7, indexEnd - indexIni - 7);
                        //Apagar caracteres especiais
                        string cnpjApenasNumeros = TrataDados.RetornaApenasNumeros(cnpjFormatado);
                        // String.Replace changes every occurrence in the XML, so
                        // "12.345.678/0001-90" becomes "12345678000190" wherever it appears, not
                        // only inside sCnpj.
                        dadosEmpresa = dadosEmpresa.Replace(cnpjFormatado, cnpjApenasNumeros);

                        msgRetorno = "Consultar realizada com sucesso.";

                        return true;
                    }
                    else
                    {
                        codRetorno = (int)response.StatusCode;
                        msgRetorno = string.Format("Erro: {0}", response.StatusCode);

                        // Only 429 and 504 get their own messages; other codes keep the status
                        // name, such as "Erro: NotFound".
                        if (codRetorno == 429)
                        {
                            msgRetorno = "Quantidade de consultas permitidas foi excedida!";

                        }
                        else if (codRetorno == 504)
                        {
                            msgRetorno = "Tempo de consulta excedido!";
                        }

                        return false;
                    }
                }
            }
            catch (AggregateException)
            {
                // Send failures wrapped by the blocking .Result calls are reported as -1 with a
                // connectivity message.
                msgRetorno = "Ocorreu um erro ao tentar enviar a solicitação. Verifique sua conexão de internet.";
                codRetorno = -1;
                return false;
            }
            catch (Exception ex)
            {
                // Anything else, including JSON or XML conversion failures, is reported as -2 with
                // the exception text.
                msgRetorno = string.Format("Erro inesperado ao tentar consultar o web service. {0}", ex.Message);
                codRetorno = -2;
                return false;
            }
        }
        /// <summary>
        /// Returns true when a check fails, setting codRetorno to -1 and msgErro. The licence key
        /// must be exactly 128 characters after trimming.
        /// </summary>
        private bool validarConsultaDadosCNPJ(string CNPJ, string CNPJLicenciado, string chLicenca, out string msgErro, out int codRetorno)
        {
            msgErro = string.Empty;
            codRetorno = 0;

            if (CNPJ.Trim() == string.Empty)
            {
                codRetorno = -1;
                msgErro = "CNPJ não foi informado ou não é válido.";
                return true;
            }

            if (CNPJLicenciado.Trim() == string.Empty)
            {
                codRetorno = -1;
                msgErro = "CNPJ do licenciado não foi informado ou não é válido.";
                return true;
            }

            if (chLicenca.Length != 128)
            {
                codRetorno = -1;
                msgErro = "Chave da licença informada não é válida.";
                return true;
            }

            return false;
        }
    }
}
