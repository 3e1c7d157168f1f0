/*
 * Queries the IBPT web API for the tax burden of a product or a service item and hands back the
 * XML it returns. The base class keeps the item type in tpPesquisa, and ConsultaCargaTributaria
 * uses it to pick the message prefix, the licensed product to check and the endpoint. It then
 * normalises the inputs, checks the licence, validates the fields and sends a GET with every field
 * as a query parameter, retrying on server errors. BuscarCargaTributariaIBPTProduto only sets
 * tpPesquisa through its constructor and exposes the protected method. Results come back in
 * retXml, cStat and msgResultado, and the bool says whether the final HTTP status was 2xx.
 */
using NFeGarlerex.Ferramentas;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Xml;

namespace NFeGarlerex.Servicos
{
    //chamada genérica do servidor do IBPT
    internal class BuscarCargaTributariaIBPT
    {
        //1-Produto 2-Serviço.
        public int tpPesquisa { get; set; }

        /// <summary>
        /// nTentativa is the maximum number of attempts while the server answers 5xx; with the
        /// default 0, or with 1, exactly one request is made.
        /// </summary>
        protected bool ConsultaCargaTributaria(string token, string CNPJ, string NcmNbsLc116, string uf,
            string codExcecaoNCM, string descricao, string unidade, string valor, string gtin, string licenca,
            out string retXml, out int cStat, out string msgResultado, int nTentativa = 0)
        {

            string nomeFuncao = string.Empty;

            //valida o pedido que está vindo
            if (tpPesquisa == 1)
            {
                nomeFuncao = "NFeBuscarCargaTributariaIBPTProduto: ";
            }
            else if (tpPesquisa == 2)
            {
                nomeFuncao = "NFeBuscarCargaTributariaIBPTServico: ";
            }
            else
            {
                // Any tpPesquisa other than 1 or 2 stops here with cStat 7121 before any input is
                // touched. The outputs are set first because out parameters must be assigned
                // before returning.
                msgResultado = "Erro interno na chamada da função ao consultar impostos. Contate o suporte (suporte@fornecedor.example).";
                retXml = "";
                cStat = 7121;
                return false;
            }

            retXml = string.Empty;
            cStat = 0;
            msgResultado = string.Empty;

            CNPJ = TrataDados.TratarCNPJCPF(CNPJ);
            descricao = descricao.Trim();
            NcmNbsLc116 = NcmNbsLc116.Trim();
            uf = uf.Trim();
            codExcecaoNCM = codExcecaoNCM.Trim();
            unidade = unidade.Trim();
            gtin = gtin.Trim();
            // Expects a comma as the decimal separator: thousands dots are dropped first and the
            // comma then becomes a dot, so "1.234,56" is sent as "1234.56".
            valor = valor.Replace(".", "").Replace(",", ".");



            // tpPesquisa 1 checks the licence against one product, and any other value (here only
            // 2) against another. The environment argument is fixed at 1, and the cleaned CNPJ is
            // passed along.
            ValidaLicenca.Produto produto = (tpPesquisa == 1)
                        ? ValidaLicenca.Produto.DarumaFramework
                        : ValidaLicenca.Produto.AcronLibs;

            // Valida a licença  
            if (!ValidaLicenca.ValidarLicenca(licenca, 1, produto, out msgResultado, out cStat, true, CNPJ))
            {
                // Prefixes the licence error with the function name so the caller knows which
                // query failed.
                msgResultado = nomeFuncao + msgResultado;
                retXml = "";
                return false;
            }

            // validarConsultaCargaTributaria returns true when it rejects a field, so true here
            // means stop. It runs after the licence check and sees the trimmed values.
            if (validarConsultaCargaTributaria(nomeFuncao, token, CNPJ, NcmNbsLc116, uf, codExcecaoNCM,
                    descricao, unidade, valor, gtin, out msgResultado, out cStat, tpPesquisa))
            {
                retXml = "";
                return false;
            }

            using (HttpClient httpClient = new HttpClient())
            {
                // FormUrlEncodedContent is used only to URL-encode the fields; its text is
                // appended to the URL of a GET, and no body is sent.
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("token", token),
                    new KeyValuePair<string, string>("cnpj", CNPJ),
                    new KeyValuePair<string, string>("codigo", NcmNbsLc116),
                    new KeyValuePair<string, string>("uf", uf),
                    new KeyValuePair<string, string>("ex", codExcecaoNCM),
                    new KeyValuePair<string, string>("descricao", descricao),
                    new KeyValuePair<string, string>("unidadeMedida", unidade),
                    new KeyValuePair<string, string>("valor", valor),
                    new KeyValuePair<string, string>("gtin", gtin)
                });

                string queryString = content.ReadAsStringAsync().Result;

                //Poduto: https://apidoni.ibpt.org.br/api/v1/produtos
                //Serviço: https://apidoni.ibpt.org.br/api/v1/servicos
                string url = string.Empty;

                // tpPesquisa is known to be 1 or 2 here, so url is always set.
                if (tpPesquisa == 1)
                {
                    url = "https://apidoni.ibpt.org.br/api/v1/produtos?" + queryString;
                }
                else if (tpPesquisa == 2)
                {
                    url = "https://apidoni.ibpt.org.br/api/v1/servicos?" + queryString;
                }

                HttpResponseMessage response = null;
                HttpRequestMessage request = null;

                try
                {
                    int tentativa = 1;

                    // With nTentativa 3 and a server that keeps answering 503, attempts 1 and 2
                    // are disposed and repeated, and attempt 3 ends the loop with tentativa 4, so
                    // 3 requests are made in all.
                    do
                    {
                        if (tentativa > 1)
                        {
                            // Waits 5 seconds before every attempt after the first, blocking the
                            // calling thread.
                            Thread.Sleep(5000);
                        }

                        //Criar a requisição HTTP
                        request = new HttpRequestMessage(HttpMethod.Get, url);
                        request.Headers.Add("Accept", "application/xml");

                        // .Result blocks until the reply arrives, and network failures surface as
                        // an exception caught below.
                        response = httpClient.SendAsync(request).Result;

                        //Enviar a requisição assíncrona GET
                        cStat = (int)response.StatusCode;

                        // A 5xx reply is disposed only when another attempt will follow; the last
                        // one is kept so its body can be read after the loop.
                        if (cStat >= 500 && cStat <= 599 && tentativa < nTentativa)
                        {
                            response.Dispose();
                        }

                        request.Dispose();
                        tentativa++;

                    } while (cStat >= 500 && cStat <= 599 && tentativa <= nTentativa);

                    //tratando retorno do XML solicitado
                    retXml = response.Content.ReadAsStringAsync().Result;

                    // On a 2xx final status cStat is reset to 0, so cStat holds the HTTP status
                    // only when the call failed.
                    if (response.IsSuccessStatusCode)
                    {
                        cStat = 0;
                        msgResultado = "Consulta realizada com sucesso.";
                    }
                    else
                    {
                        msgResultado = "";

                        if ((int)response.StatusCode >= 200 && (int)response.StatusCode <= 299)
                        {
                            XmlDocument xml = new XmlDocument { PreserveWhitespace = true };
                            xml.LoadXml(retXml);

                            XmlNode node = xml.FirstChild;

                            msgResultado = node.InnerText + "!";
                        }

                        // On any non-success status retXml is cleared, so callers get a body only
                        // for 2xx.
                        retXml = "";

                        // The message is chosen by status class; for a 404, for example, it is the
                        // client-error text with the function prefix.
                        if (string.IsNullOrEmpty(msgResultado))
                        {
                            if (cStat >= 300 && cStat <= 399)
                                msgResultado = nomeFuncao +
                                               "erro de redirecionamento - webservice não disponível no endereço informado. Para mais informações consulte o erro em https://www.w3schools.com/tags/ref_httpmessages.asp.";

                            else if (cStat >= 400 && cStat <= 499)
                                msgResultado = nomeFuncao +
                                               "erro no cliente ao tentar realizar a consulta no webservice. Para mais informações consulte o erro em https://www.w3schools.com/tags/ref_httpmessages.asp.";

                            else if (cStat >= 500 && cStat <= 599)
                                msgResultado = nomeFuncao +
                                               "erro no webservice ao tentar realizar a consulta. Para mais informações consulte o erro em https://www.w3schools.com/tags/ref_httpmessages.asp";
                            else
                                msgResultado = nomeFuncao +
                                               "erro ao realizar a consulta.";
                        }
                    }

                    response.Dispose();
                    // True only for a 2xx final status.
                    return ((int)response.StatusCode >= 200 && (int)response.StatusCode <= 299);
                }
                catch (Exception e)
                {
                    cStat = 999;
                    // .Result wraps errors in AggregateException, so the inner exception's message
                    // is used when there is one; cStat 999 marks any exception.
                    msgResultado = (e.InnerException ?? e).Message;
                    return false;
                }
                finally
                {
                    // Disposes the last request and response on every exit path, including after
                    // an exception.
                    if (request != null)
                    {
                        request.Dispose();
                    }

                    if (response != null)
                    {
                        response.Dispose();
                    }
                }
            }
        }


        private bool validarConsultaCargaTributaria(string nomeFuncao, string token, string CNPJ, string NcmNbsLc116, string uf,
            string codExcecaoNCM, string descricao, string unidade, string valor, string gtin,
            out string msgResultado, out int cStat, int tpPesquisa)
        {

            // Checks run in a fixed order and stop at the first rejected field, each setting its
            // own cStat code.
            msgResultado = string.Empty;
            cStat = 0;

            // Valida o Provedor  
            if (string.IsNullOrEmpty(token))
            {
                msgResultado =  nomeFuncao + "o token não foi informado!";

                cStat = 7114;
                return true;
            }
            // Valida os Parâmetros obrigatórios  
            if (string.IsNullOrEmpty(CNPJ) || CNPJ.Length != 14)
            {
                // Only a value of exactly 14 characters, as returned by TratarCNPJCPF, passes.
                msgResultado = nomeFuncao + " CNPJ/CPF do licenciado não é válido ou não foi informado.";
                cStat = 7113;
                return true;
            }

            if (string.IsNullOrEmpty(NcmNbsLc116))
            {
                // For an empty code the message names NCM for products and NBS/LC116 for services,
                // but cStat is 7116 in both cases.
                if (tpPesquisa == 1)
                {
                    msgResultado = nomeFuncao + "o NCM não foi informado!";
                }
                else if (tpPesquisa == 2)
                {
                    msgResultado = nomeFuncao + "o NBS/LC116 não foi informado!";
                }

                cStat = 7116;
                return true;
            }

            if (string.IsNullOrEmpty(uf))
            {
                msgResultado = nomeFuncao + "a UF não foi informada!";
                cStat = 7117;
                return true;
            }

            // The NCM exception code and the GTIN are required only for products; for services
            // (tpPesquisa 2) they may be empty and are still sent.
            if (tpPesquisa != 2 && string.IsNullOrEmpty(codExcecaoNCM))
            {
                msgResultado = nomeFuncao + "o código de exceção do NCM não foi informado! Caso não tenha, informe 0 (zero).";
                cStat = 7118;
                return true;
            }

            if (string.IsNullOrEmpty(valor))
            {
                msgResultado = nomeFuncao + "o valor do produto não foi informado!";
                cStat = 7119;
                return true;
            }

            // The GTIN needs at least 8 characters, so "00000000" passes and "1234567" fails with
            // 7120.
            if (tpPesquisa != 2 && (string.IsNullOrEmpty(gtin) || gtin.Length < 8))
            {
                msgResultado = nomeFuncao + "o código GTIN não foi informado ou é inválido! O código GTIN deve ter ao menos 8 digitos. Caso não tenha, informe 00000000.";
                cStat = 7120;
                return true;
            }

            if (string.IsNullOrEmpty(descricao))
            {
                msgResultado = nomeFuncao + "a descrição não foi informada!";
                cStat = 7122;
                return true;
            }

            if (string.IsNullOrEmpty(unidade))
            {
                msgResultado = nomeFuncao + "a unidade não foi informada!";
                cStat = 7123;
                return true;
            }



            // False means every field passed.
            return false;

        }
    }

    internal class BuscarCargaTributariaIBPTProduto : BuscarCargaTributariaIBPT
    {

        /// <summary>
        /// The constructor stores whatever tpPesquisa it is given, so passing 2 makes this class
        /// run the service query.
        /// </summary>
        public BuscarCargaTributariaIBPTProduto(int tpPesquisa)
        {
            this.tpPesquisa = tpPesquisa;
        }

        internal bool ConsultaCargaTributaria(string token, string CNPJ,
            string Ncm, string uf, string codExcecaoNCM, string descricao, string unidade, string valor, string gtin, string licenca, out string retXml,
            out int cStat, out string msgResultado, int nTentativa)
        {
            // Forwards all arguments unchanged. nTentativa has no default here, so callers must
            // choose the attempt count.
            return base.ConsultaCargaTributaria(token, CNPJ, Ncm, uf, codExcecaoNCM,
                        descricao, unidade, valor, gtin, licenca, out retXml, out cStat, out msgResultado, nTentativa);

        }
    }
}
