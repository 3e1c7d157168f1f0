/*
 * Exposes NF-e operations to COM clients through one class with no fields, so no state carries
 * from one call to the next. Almost every public method creates a fresh service object for its
 * operation, passes the arguments and out or ref results straight through, and returns what that
 * service returns. NFeEnviar is the one method with its own logic. It checks the paths and
 * web-service code, picks a certificate when none is named, reads CNPJ or CPF and tpAmb from the
 * XML, and checks the licence. It then sends synchronously, or asynchronously on request or after
 * status 776, and writes the returned XML back to the input and authorized files. Its private
 * helpers wrap the two Util send calls and the argument checks.
 */
using NFe_Util_2G;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace NFe_DLL.Dll
{
    /// <summary>
    /// ClassInterfaceType.None means COM clients get no generated class interface and reach the
    /// object only through the interfaces it implements, here INFeDLL. The fixed Guid keeps the
    /// CLSID the same across builds, so registered clients keep finding the class.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("900AE419-7503-46EA-BAE2-8E9AFCA8D755")]
    public class NFeDLL : INFeDLL
    {
        /// <summary>
        /// Returns "Erro" when an argument, certificate, environment or licence check fails, and ""
        /// when writing a file fails. Otherwise it returns the XML string from the last send
        /// performed, which can itself be "". An empty result therefore does not on its own mean a
        /// write failed, so callers should read cStat and msgResultado. The XML is read from
        /// arquivoXML, and after a send that file may be overwritten with returned XML.
        /// </summary>
        public string NFeEnviar(string siglaWS, string arquivoXML, string versao, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, out string nroRecibo, out string dhRecbto, out string tMed, string proxy, string usuarioProxy, string senha, string licenca, string arquivoAutorizado, string nomeCertificado, bool assincrono = false)
        {
            // This Util instance is used only for certificate selection; each send helper creates
            // its own Util.
            NFe_Util_2G.Util util = new NFe_Util_2G.Util();
            // Every out parameter gets a value up front because several early returns leave before
            // any service call would assign them.
            cStat = 0;
            dhRecbto = "";
            msgDados = "";
            msgRetWS = "";
            nroRecibo = "";
            tMed = "";
            // Stays "" unless a send runs, so every early return before sending leaves it empty.
            string nfAssinada = "";

            // nfeValidaEnviar returns true on failure, so true here means stop. Its message,
            // already prefixed with "NFeEnviar:", is handed back unchanged.
            if (nfeValidaEnviar("NFeEnviar:", arquivoXML, arquivoAutorizado, out msgResultado, siglaWS, versao))
            {
                return "Erro";
            }

            string cnpjCPF;
            int tipoAmbiente;
            string xmlAssinado;
            string msgCertificado = null;
            string msgR;
            // Only an empty name triggers selection. A non-empty name is passed to the send
            // helpers as given, without being checked here.
            if (nomeCertificado.Equals(""))
            {
                // nomeCertificado is passed by ref, so the name Util chooses replaces the empty
                // one and is the name later handed to the send helpers.
                int iRetorno = util.PegaNomeCertificado(ref nomeCertificado, ref msgCertificado);
                // Only return codes 5401 and 5402 let the call continue. Any other code ends with
                // the fixed message, and the text Util put in msgCertificado is not passed on to
                // the caller.
                if (iRetorno != 5401 && iRetorno != 5402)
                {
                    msgResultado = "Certificado não informado.";
                    return "Erro";
                }
            }

            // Reads the whole file into memory. This text, and not the path, is what both send
            // helpers receive. There is no catch here, so an I/O exception from the read reaches
            // the caller.
            xmlAssinado = File.ReadAllText(arquivoXML);
            // Asks ManipulaXML for the CNPJ content, with emit as the second tag argument. The
            // result identifies the issuer for the licence check.
            cnpjCPF = NFeGarlerex.Ferramentas.ManipulaXML.BuscaConteudoTag(xmlAssinado, "CNPJ", "emit");
            // A null or empty CNPJ result falls back to CPF. If both are empty, cnpjCPF stays
            // empty and is passed to the licence check as is.
            if (string.IsNullOrEmpty(cnpjCPF))
            {
                cnpjCPF = NFeGarlerex.Ferramentas.ManipulaXML.BuscaConteudoTag(xmlAssinado, "CPF", "emit");
            }
            // tpAmb must parse as an Int32: "2" gives 2, while an empty, missing or non-numeric
            // value such as "x" takes the error branch. Int32.TryParse also accepts surrounding
            // whitespace, so " 1 " passes as 1.
            if (!Int32.TryParse(NFeGarlerex.Ferramentas.ManipulaXML.BuscaConteudoTag(xmlAssinado, "tpAmb", "ide"), out tipoAmbiente))
            {
                msgResultado = "NFeEnviar: Erro, não foi possível obter o ambiente do webService. Verifique o XML.";
                return "Erro";
            }
            // The licence check writes msgResultado and cStat through its own outs. On success
            // both send branches later overwrite them, so only a failed check leaves its text
            // visible to the caller.
            if (!NFeGarlerex.Ferramentas.ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, NFeGarlerex.Ferramentas.ValidaLicenca.Produto.NFeLibrary, out msgResultado, out cStat, true, cnpjCPF))
            {
                // The licence message arrives without the function prefix, so it is added here to
                // match the other NFeEnviar messages.
                msgResultado = "NFeEnviar: " + msgResultado;
                return "Erro";
            }
            // The synchronous path runs only when assincrono is false. Its outcome can still hand
            // off to the asynchronous branch below.
            if (!assincrono)
            {
                // The helper's last out, NFAssinada, lands in tMed, and its dhProtocolo lands in
                // dhRecbto. From here on, tMed holds that returned XML rather than a timing value.
                nfAssinada = EnviaNFSincrono(siglaWS, xmlAssinado, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado, out nroRecibo, out dhRecbto, out tMed, proxy, usuarioProxy, senha, licenca);

                // When the send returns XML, that return value goes to arquivoAutorizado and the
                // NFAssinada output in tMed overwrites the input arquivoXML. If the first write
                // fails, the second is skipped.
                if (!nfAssinada.Equals(""))
                {
                    // GravarArquivo reports failure through its bool and puts its reason in msgR.
                    // That reason replaces msgResultado, and the method returns "" rather than
                    // "Erro".
                    if (!NFeGarlerex.Ferramentas.ManipulaArquivos.GravarArquivo(out msgR, nfAssinada, arquivoAutorizado))
                    {
                        msgResultado = msgR;
                        return "";
                    }
                    // This overwrites the caller's input file. A later NFeEnviar on the same path
                    // reads this new content.
                    if (!NFeGarlerex.Ferramentas.ManipulaArquivos.GravarArquivo(out msgR, tMed, arquivoXML))
                    {
                        msgResultado = msgR;
                        return "";
                    }
                }
                // This block runs even when the send returned "", so a non-empty tMed alone can
                // still produce both writes below.
                if (!tMed.Equals(""))
                {
                    // Only cStat 100, 150, 110, 301 or 302 write tMed to both files. Trace: return
                    // "A", tMed "B", cStat 100 leaves "B" in both files, because this replaces the
                    // "A" written above. With cStat 200, the authorized file keeps "A".
                    if (cStat == 100 || cStat == 150 || cStat == 110 || cStat == 301 || cStat == 302)
                    {
                        // Writes tMed to the authorized file; a failure returns "" with the write
                        // message, before the input file is touched.
                        if (!NFeGarlerex.Ferramentas.ManipulaArquivos.GravarArquivo(out msgR, tMed, arquivoAutorizado))
                        {
                            msgResultado = msgR;
                            return "";
                        }
                        // Writes the same tMed to the input file, so in these statuses both files
                        // end with identical content.
                        if (!NFeGarlerex.Ferramentas.ManipulaArquivos.GravarArquivo(out msgR, tMed, arquivoXML))
                        {
                            msgResultado = msgR;
                            return "";
                        }
                    }
                }
            }
            // Checked after the synchronous branch, so a synchronous result with cStat 776 falls
            // through to an asynchronous resend. When assincrono is true, the synchronous branch
            // never ran and this path is taken directly.
            if (assincrono || cStat == 776)
            {
                // Resends xmlAssinado, the text read before any write, not the file that may have
                // just been rewritten. Every out, including tMed and nroRecibo, is replaced by the
                // asynchronous result, and nfAssinada changes with it.
                nfAssinada = EnviaNFAssincrono(siglaWS, xmlAssinado, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado, out nroRecibo, out dhRecbto, out tMed, proxy, usuarioProxy, senha, licenca);

                // Writes only when XML came back and cStat equals 103, and only to arquivoXML.
                // This branch never touches arquivoAutorizado. Any other status leaves both files
                // as they were.
                if (!nfAssinada.Equals("") && cStat.Equals(103))
                {
                    // A failed write returns "" with GravarArquivo's message, just as in the
                    // synchronous branch.
                    if (!NFeGarlerex.Ferramentas.ManipulaArquivos.GravarArquivo(out msgR, nfAssinada, arquivoXML))
                    {
                        msgResultado = msgR;
                        return "";
                    }
                }
            }

            // This is the synchronous return value, or the asynchronous one if that branch ran. It
            // may be "" without any error having set msgResultado.
            return nfAssinada;
        }

        /// <summary>
        /// Creates a Util per call and maps each out straight onto Util.EnviaNFSincrono. No outs
        /// are set here, because Util's own out parameters must assign them. arquivoXML carries XML
        /// text, not a path, when called from NFeEnviar.
        /// </summary>
        private string EnviaNFSincrono(string siglaWS, string arquivoXML, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, out string nroRecibo, out string dhProtocolo, out string NFAssinada, string proxy, string usuarioProxy, string senha, string licenca)
        {
            NFe_Util_2G.Util util = new NFe_Util_2G.Util();
            return util.EnviaNFSincrono(siglaWS, arquivoXML, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado, out nroRecibo, out dhProtocolo, out NFAssinada, proxy, usuarioProxy, senha, licenca);
        }

        /// <summary>
        /// Wraps Util.EnviaNFe2G, which takes its results by ref rather than out. The outs
        /// therefore have to be given values before the call.
        /// </summary>
        private string EnviaNFAssincrono(string siglaWS, string arquivoXML, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, out string nroRecibo, out string dhRecbto, out string NFAssinada, string proxy, string usuario, string senha, string licenca)
        {
            NFe_Util_2G.Util util = new NFe_Util_2G.Util();
            // Definite assignment requires every out to be set before it can be passed by ref. Any
            // field EnviaNFe2G leaves untouched reaches NFeEnviar as "" or 0.
            msgDados = "";
            msgRetWS = "";
            cStat = 0;
            msgResultado = "";
            nroRecibo = "";
            dhRecbto = "";
            NFAssinada = "";
            // arquivoXML is passed by ref but is this method's own parameter. Whatever EnviaNFe2G
            // assigns to it stays here and does not change NFeEnviar's xmlAssinado.
            return util.EnviaNFe2G(siglaWS, ref arquivoXML, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nroRecibo, ref dhRecbto, ref NFAssinada, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Returns true when a check fails and false when all pass, which is the reverse of a usual
        /// validator. The first failing check wins, so the message names only one problem. Each
        /// message begins with NOME_FUNCAO: with "NFeEnviar:" and a missing file x.xml, it reads
        /// "NFeEnviar: arquivo 'x.xml' não localizado!".
        /// </summary>
        private bool nfeValidaEnviar(string NOME_FUNCAO, string sPathArquivoEnviado, string arquivoAutorizado, out string msgResultado, string siglaWS, string versao)
        {
            // Cleared first so a passing call hands back an empty message.
            msgResultado = "";

            // The static object.Equals compares two strings by value, ordinal and case-sensitive,
            // and treats two nulls as equal. Different spellings of one file, such as relative and
            // absolute paths or paths differing only in case, pass this check.
            if (Equals(sPathArquivoEnviado, arquivoAutorizado))
            {
                msgResultado = NOME_FUNCAO + " o arquivo informado no parâmetro 'sArquivoXML' não pode ser o mesmo arquivo informado.";
                return true;
            }

            // File.Exists also returns false for null, empty or directory paths, so all of those
            // stop here with the not-found message.
            if (!File.Exists(sPathArquivoEnviado))
            {
                msgResultado = NOME_FUNCAO + " arquivo '" + sPathArquivoEnviado + "' não localizado!";
                return true;
            }

            // Only the authorized file's folder must exist; the file itself may be absent. A bare
            // file name has an empty directory part, so it fails this check, as an empty path does.
            if (string.IsNullOrEmpty(arquivoAutorizado) || !Directory.Exists(Path.GetDirectoryName(arquivoAutorizado)))
            {
                msgResultado = NOME_FUNCAO + " o caminho informado no parâmetro 'sArquivoAutorizado' não é válido! (" + arquivoAutorizado + ")";
                return true;
            }

            // Checked last, so an empty siglaWS is reported only after all path checks have
            // passed.
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + " a sigla do WS é obrigatório.";
                return true;
            }
            // Reaching this line means every check passed, which the caller reads as go ahead.
            return false;
        }

        /// <summary>
        /// All arguments travel in one string, XmlvParams. Because it is passed by ref, any value
        /// the service assigns to it reaches the COM caller. The same single-string pattern appears
        /// in EnviarCancPedProrrog, EnviarPedProrrog, InutilizarNroNF and EnviarIENFe.
        /// </summary>
        public bool NFeEnviarAtorInter(ref string XmlvParams)
        {
            NFeGarlerex.Servicos.NFeEnviaAtorInter pAtorInter = new NFeGarlerex.Servicos.NFeEnviaAtorInter();
            return pAtorInter.NFeEnviarAtorInter(ref XmlvParams);
        }

        /// <summary>
        /// Uses the same single ref string for arguments as NFeEnviarAtorInter, but returns the
        /// service's string instead of a bool.
        /// </summary>
        public string NFeEnviarCENFE(ref string XmlvParams)
        {
            NFeGarlerex.Servicos.NFeEnviaCENFe pEnvCENFe = new NFeGarlerex.Servicos.NFeEnviaCENFe();
            return pEnvCENFe.NFeEnviarCENFE(ref XmlvParams);
        }

        /// <summary>
        /// Takes tipoAmbiente directly and no web-service code. Every output comes from EnviaGNRE's
        /// outs, unchanged.
        /// </summary>
        public bool EnviarGNRE(int tipoAmbiente, string nomeCertificado, string pathNomeArquivoXML, string versao, string licenca, out string msgDados, out string msgRetWS, out string msgResultado, out int cStat, out string nroRecibo, out string dhRecibo, out string tEstProc, string proxy, string usuario, string senha)
        {
            NFeGarlerex.Servicos.EnviaGNRE pEnviaGNRE = new NFeGarlerex.Servicos.EnviaGNRE();
            return pEnviaGNRE.EnviarGNRE(tipoAmbiente, nomeCertificado, pathNomeArquivoXML, versao, licenca, out msgDados, out msgRetWS, out msgResultado, out cStat, out nroRecibo, out dhRecibo, out tEstProc, proxy, usuario, senha);
        }

        /// <summary>
        /// When a COM caller omits nomeCompletoArqRetornoXML, the default "" is forwarded
        /// explicitly, so the service always receives a value. nroRecibo is an input here.
        /// </summary>
        public bool BuscarGNRE(int tipoAmbiente, string nomeCertificado, string versao, string licenca, out string msgDados, out string msgRetWS, out string msgRetWSTxt, string nroRecibo, out int cStat, out string msgResultado, string proxy, string usuario, string senha, string cnpjLicenciado, string nomeCompletoArqRetornoXML = "")
        {
            NFeGarlerex.Servicos.BuscaGNRE pBuscarGNRE = new NFeGarlerex.Servicos.BuscaGNRE();
            return pBuscarGNRE.BuscarGNRE(tipoAmbiente, nomeCertificado, versao, licenca, out msgDados, out msgRetWS, out msgRetWSTxt, nroRecibo, out cStat, out msgResultado, proxy, usuario, senha, cnpjLicenciado, nomeCompletoArqRetornoXML);
        }

        /// <summary>
        /// Follows the same pattern as BuscarGNRE, with UF and codReceita as the query inputs and
        /// the same optional return-file path defaulting to "".
        /// </summary>
        public bool ConsultarConfigGNRE(int tipoAmbiente, string nomeCertificado, string versao, string licenca, out string msgDados, out string msgRetWS, string UF, string codReceita, out int cStat, out string msgResultado, string proxy, string usuario, string senha, string nomeCompletoArqRetornoXML = "")
        {
            NFeGarlerex.Servicos.ConsultaConfigGNRE pConsultaConfigGNRE = new NFeGarlerex.Servicos.ConsultaConfigGNRE();
            return pConsultaConfigGNRE.ConsultarConfigGNRE(tipoAmbiente, nomeCertificado, versao, licenca, out msgDados, out msgRetWS, UF, codReceita, out cStat, out msgResultado, proxy, usuario, senha, nomeCompletoArqRetornoXML);
        }

        /// <summary>
        /// Passes every argument, including consultarNSU and the NSU input, unchanged to a new
        /// NFeDistribuicaoDFe. All NSU counters, qtdeDocto and the XML outputs come from the
        /// service.
        /// </summary>
        public string NFeDistribuirDFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, string CNPJ, string cUF, string NSU, out string verAplic, out string dhResp, out string ultNSU, out string maxNSU, out string NSUXML, out string schemaXML, out int qtdeDocto, bool consultarNSU, string proxy, string usuario, string senha, string licenca)
        {
            NFeGarlerex.Servicos.NFeDistribuicaoDFe pNFeDist = new NFeGarlerex.Servicos.NFeDistribuicaoDFe();
            return pNFeDist.DistribuirDFe(siglaWS, tipoAmbiente, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado, CNPJ, cUF, NSU, out verAplic, out dhResp, out ultNSU, out maxNSU, out NSUXML, out schemaXML, out qtdeDocto, consultarNSU, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Queries by chaveNFe through a new NFeConsultaChNFe. Nothing is checked here before the
        /// call.
        /// </summary>
        public string NFeConsultarChNFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, string CNPJ, string chaveNFe, out string verAplic, out string NSUXML, out string schemaXML, string proxy, string usuario, string senha, string licenca)
        {
            NFeGarlerex.Servicos.NFeConsultaChNFe pChNfe = new NFeGarlerex.Servicos.NFeConsultaChNFe();
            return pChNfe.ConsultarChNFe(siglaWS, tipoAmbiente, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado, CNPJ, chaveNFe, out verAplic, out NSUXML, out schemaXML, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Calls NFeEnviarCancCENFE on the service, whose name differs in case from this public
        /// method. Renaming either side changes a signature that other code binds to.
        /// </summary>
        public string NFeEnviarCancCENFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, string chaveNFe, string dhEvento, int nroCENFe, string verAplic, string nProtEvento, out string nroProtocolo, out string dhProtocolo, string proxy, string usuario, string senha, string licenca, string pathArqXMLRetorno)
        {
            NFeGarlerex.Servicos.NFeEnviaCancCENFe pEnvCancCenfe = new NFeGarlerex.Servicos.NFeEnviaCancCENFe();
            return pEnvCancCenfe.NFeEnviarCancCENFE(siglaWS, tipoAmbiente, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado, chaveNFe, dhEvento, nroCENFe, verAplic, nProtEvento, out nroProtocolo, out dhProtocolo, proxy, usuario, senha, licenca, pathArqXMLRetorno);
        }

        /// <summary>
        /// Unlike most web-service wrappers here, this one has no licence parameter. sArquivoXML is
        /// the last argument passed to BuscarLoteV3.
        /// </summary>
        public string NFeBuscarLoteV3(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out int cStat, out string msgResultado, string nroRecibo, out string cMsg, out string xMsg, string proxy, string usuario, string senha, string sArquivoXML)
        {
            NFeGarlerex.Servicos.BuscaLoteV3 pBuscaLoteV3 = new NFeGarlerex.Servicos.BuscaLoteV3();
            return pBuscaLoteV3.BuscarLoteV3(siglaWS, tipoAmbiente, nomeCertificado, versao, out msgDados, out cStat, out msgResultado, nroRecibo, out cMsg, out xMsg, proxy, usuario, senha, sArquivoXML);
        }

        /// <summary>
        /// Takes no web-service code or licence. The QR-code inputs and indSinc go to
        /// AssinaNFCE400, which also produces lote and urlNFCe.
        /// </summary>
        public bool AssinarNFCE400(string arquivoXMLPathOrigem, string NomeCertificado, string idToken, string CSC, string versaoQRCode, string URLConsulta, string urlChave, string indSinc, out string xmlAssinado, out int cStat, out string msgResultado, out string lote, out string urlNFCe)
        {
            NFeGarlerex.Servicos.AssinaNFCE400 pAssinarNFCE = new NFeGarlerex.Servicos.AssinaNFCE400();
            return pAssinarNFCE.AssinarNFCE400(arquivoXMLPathOrigem, NomeCertificado, idToken, CSC, versaoQRCode, URLConsulta, urlChave, indSinc, out xmlAssinado, out cStat, out msgResultado, out lote, out urlNFCe);
        }

        /// <summary>
        /// msgDados is passed by ref, so the caller's value goes in and the service's value comes
        /// back. The three optional strings default to "" and are forwarded explicitly.
        /// </summary>
        public bool CancelarNFeEv(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, out string msgRetWS, out int cStat, out string msgResultado, string chaveNFe, string nProtocolo, string justificativa, string dhEvento, out string nProtocoloCanc, out string dProtocoloCanc, string proxy, string usuario, string senha, string licenca, out string XMLRet, string pathXMLAutorizado = "", string pathXMLPedido = "", string DataHoraAutorizacao = "")
        {
            NFeGarlerex.Servicos.CancelaNFeEv pCancelaNFeEv = new NFeGarlerex.Servicos.CancelaNFeEv();
            return pCancelaNFeEv.CancelarNFeEv(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, out msgRetWS, out cStat, out msgResultado, chaveNFe, nProtocolo, justificativa, dhEvento, out nProtocoloCanc, out dProtocoloCanc, proxy, usuario, senha, licenca, out XMLRet, pathXMLAutorizado, pathXMLPedido, DataHoraAutorizacao);
        }

        /// <summary>
        /// tipoDocumento and documento are forwarded as given; any meaning of tipoDocumento is
        /// decided inside ConsultaCadastro.
        /// </summary>
        public bool ConsultarCadastro(string siglaWS, int tipoAmbiente, int tipoDocumento, string documento, string nomeCertificado, string versao, out int cStat, out string msgDados, out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha)
        {
            NFeGarlerex.Servicos.ConsultaCadastro pConsultaCadastro = new NFeGarlerex.Servicos.ConsultaCadastro();
            return pConsultaCadastro.ConsultarCadastro(siglaWS, tipoAmbiente, tipoDocumento, documento, nomeCertificado, versao, out cStat, out msgDados, out msgRetWS, out msgResultado, proxy, usuario, senha);
        }

        /// <summary>
        /// Queries a single NF-e by chaveNFe through a new ConsultaNFe, with all results coming
        /// from its outs.
        /// </summary>
        public bool ConsultarNFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out int cStat, out string msgDados, out string msgRetWS, out string msgResultado, string chaveNFe, string proxy, string usuario, string senha)
        {
            NFeGarlerex.Servicos.ConsultaNFe pConsultaNFe = new NFeGarlerex.Servicos.ConsultaNFe();
            return pConsultaNFe.ConsultarNFe(siglaWS, tipoAmbiente, nomeCertificado, versao, out cStat, out msgDados, out msgRetWS, out msgResultado, chaveNFe, proxy, usuario, senha);
        }

        /// <summary>
        /// Takes both siglaWS and siglaUF, passed in that order as separate arguments to
        /// ConsultarStatus.
        /// </summary>
        public bool ConsultarStatus(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao, out int cStat, out string msgDados, out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha)
        {
            NFeGarlerex.Servicos.ConsultaStatus pNFeConsSt = new NFeGarlerex.Servicos.ConsultaStatus();
            return pNFeConsSt.ConsultarStatus(siglaWS, siglaUF, tipoAmbiente, nomeCertificado, versao, out cStat, out msgDados, out msgRetWS, out msgResultado, proxy, usuario, senha);
        }

        /// <summary>
        /// textoAcentuado is an int, not a bool, and goes through unchanged. The write result comes
        /// back through msgRetGravacao and statusGravacao.
        /// </summary>
        public bool EnviarCCe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, string chaveNFe, string textoCorrecao, int nSeqEvento, string dataCorrecao, out string nroProtocolo, out string dhProtocolo, out string xmlRetornoAutorizado, out string msgRetGravacao, out int statusGravacao, string pathCompletoXMLAutorizado, string proxy, string usuario, string senha, string licenca, int textoAcentuado)
        {
            NFeGarlerex.Servicos.EnviaCCe pEnviaCCe = new NFeGarlerex.Servicos.EnviaCCe();
            return pEnviaCCe.EnviarCCe(siglaWS, tipoAmbiente, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado, chaveNFe, textoCorrecao, nSeqEvento, dataCorrecao, out nroProtocolo, out dhProtocolo, out xmlRetornoAutorizado, out msgRetGravacao, out statusGravacao, pathCompletoXMLAutorizado, proxy, usuario, senha, licenca, textoAcentuado);
        }

        /// <summary>
        /// Cancels an extension request through the same single ref string pattern as
        /// EnviarPedProrrog.
        /// </summary>
        public bool EnviarCancPedProrrog(ref string XmlvParams)
        {
            NFeGarlerex.Servicos.EnviaCancPedProrrog pCanPedPro = new NFeGarlerex.Servicos.EnviaCancPedProrrog();
            return pCanPedPro.EnviarCancPedProrrog(ref XmlvParams);
        }

        /// <summary>
        /// Every setting is passed as a string, including the port, SSL, HTML, confirmation and
        /// timeout flags, so any conversion happens in EnviaEmail. EnviarEmailV2 takes most of
        /// these as ints instead.
        /// </summary>
        public bool EnviarEmail(string emailRemetente, string nomeRemetente, string emailsDestinatarios, string emailBCCs, string assunto, string mensagem, string anexos, string SMTP, string portaSMTP, string SSL, string SMTPUsuario, string SMTPSenha, string HTML, string confirmacao, string timeOut, out int cStat, out string msgResultado)
        {
            NFeGarlerex.Servicos.EnviaEmail pEmail = new NFeGarlerex.Servicos.EnviaEmail();
            return pEmail.EnviarEmail(emailRemetente, nomeRemetente, emailsDestinatarios, emailBCCs, assunto, mensagem, anexos, SMTP, portaSMTP, SSL, SMTPUsuario, SMTPSenha, HTML, confirmacao, timeOut, out cStat, out msgResultado);
        }

        /// <summary>
        /// Passes both an origin and a destination XML path to EnviaEPEC. listaChaveNFePendentes
        /// and the write status come back through outs.
        /// </summary>
        public bool EnviarEPEC(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, string pathCompletoXMLOrigem, string pathCompletoXMLDestino, string dhEvento, out string msgDados, out string msgRetWS, out string XMLEPEC, out int cStat, out string msgResultado, out string nProtocoloEPEC, out string dhProtocoloEPEC, out string listaChaveNFePendentes, out string msgRetGravacao, out int statusGravacao, string proxy, string usuario, string senha, string licenca)
        {
            NFeGarlerex.Servicos.EnviaEPEC pEnvEPEC = new NFeGarlerex.Servicos.EnviaEPEC();
            return pEnvEPEC.EnviarEPEC(siglaWS, tipoAmbiente, nomeCertificado, versao, pathCompletoXMLOrigem, pathCompletoXMLDestino, dhEvento, out msgDados, out msgRetWS, out XMLEPEC, out cStat, out msgResultado, out nProtocoloEPEC, out dhProtocoloEPEC, out listaChaveNFePendentes, out msgRetGravacao, out statusGravacao, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Arguments are positional, so the order here, with versao after the out values and
        /// seqEvent last, must match EnviaManDest exactly. The abbreviated names are only local.
        /// </summary>
        public bool EnviarManDest(string siglaWS, int tpAmb, string nmCertif, out string msgDados, out string msgRetWS, out string msgResul, string chNFe, string CNPJAutor, string dhEvent, string tpEvent, string justific, out string numProtDhProt, out string XMLRet, out string msgRetGrav, out int statusGrav, out int cStat, string versao, string proxy, string usu, string pw, string lic, string arqXMLRet, string arqXMLPed, int seqEvent)
        {
            NFeGarlerex.Servicos.EnviaManDest pEnvMD = new NFeGarlerex.Servicos.EnviaManDest();
            return pEnvMD.EnviarManDest(siglaWS, tpAmb, nmCertif, out msgDados, out msgRetWS, out msgResul, chNFe, CNPJAutor, dhEvent, tpEvent, justific, out numProtDhProt, out XMLRet, out msgRetGrav, out statusGrav, out cStat, versao, proxy, usu, pw, lic, arqXMLRet, arqXMLPed, seqEvent);
        }

        /// <summary>
        /// Sends the extension request through the shared single ref string pattern.
        /// </summary>
        public bool EnviarPedProrrog(ref string XmlvParams)
        {
            NFeGarlerex.Servicos.EnviaPedProrrog pEnvPedPro = new NFeGarlerex.Servicos.EnviaPedProrrog();
            return pEnvPedPro.EnviarPedProrrog(ref XmlvParams);
        }

        /// <summary>
        /// Uses a separate EnviaPedProrrog instance from EnviarPedProrrog, so nothing this call
        /// produces is stored for a later EnviarPedProrrog. The caller receives only the returned
        /// string from itemPedido.
        /// </summary>
        public string itemPedProrrog(string numItem, string qtdeItens)
        {
            NFeGarlerex.Servicos.EnviaPedProrrog pEnvPedPro = new NFeGarlerex.Servicos.EnviaPedProrrog();
            return pEnvPedPro.itemPedido(numItem, qtdeItens);
        }

        /// <summary>
        /// Invalidates numbers through the shared single ref string pattern.
        /// </summary>
        public bool InutilizarNroNF(ref string XmlvParams)
        {
            NFeGarlerex.Servicos.InutilizaNroNF pInutilizaNroNF = new NFeGarlerex.Servicos.InutilizaNroNF();
            return pInutilizaNroNF.InutilizarNroNF(ref XmlvParams);
        }

        /// <summary>
        /// Unlike the bool wrappers, this one returns the service's int code. nomeCertificado is
        /// passed by ref, so a name the service chooses comes back to the caller.
        /// </summary>
        public int PegarNomeCertificado(ref string nomeCertificado, out string msgResultado)
        {
            NFeGarlerex.Servicos.PegaNomeCertificado pNomeCert = new NFeGarlerex.Servicos.PegaNomeCertificado();
            return pNomeCert.PegarNomeCertificado(ref nomeCertificado, out msgResultado);
        }

        /// <summary>
        /// nomeCertificado is passed by ref, as in PegarNomeCertificado. The certificate fields
        /// arrive as separate string outs.
        /// </summary>
        public int PegarDadosCertificado(ref string nomeCertificado, out string msgResultado, out string Titular, out string CNPJ, out string numSerie, out string nomeEmissor, out string iniValidade, out string fimValidade)
        {
            NFeGarlerex.Servicos.PegaDadosCertificado pDadosCert = new NFeGarlerex.Servicos.PegaDadosCertificado();
            return pDadosCert.PegarDadosCertificado(ref nomeCertificado, out msgResultado, out Titular, out CNPJ, out numSerie, out nomeEmissor, out iniValidade, out fimValidade);
        }

        /// <summary>
        /// Passes tagAssinar and the file path to Assina. The signed XML and the write result come
        /// back through outs.
        /// </summary>
        public bool Assinar(string tagAssinar, string nomeCertificado, out int cStat, out string msgResultado, out string xmlRetornoAssinado, out string msgRetGravacao, out int statusGravacao, string pathCompletoXMLAssinar)
        {
            NFeGarlerex.Servicos.Assina pAssinar = new NFeGarlerex.Servicos.Assina();
            return pAssinar.Assinar(tagAssinar, nomeCertificado, out cStat, out msgResultado, out xmlRetornoAssinado, out msgRetGravacao, out statusGravacao, pathCompletoXMLAssinar);
        }

        /// <summary>
        /// Passes every layout option as a string to GeraPdfDANFE. Only cStat and msgResultado come
        /// back.
        /// </summary>
        public bool GerarPdfDANFE(string arquivoXMLPathOrigem, string dadosEmissor, string quadroRecibo, string quadroFatura, string quadroISSQN, string DPEC, string separadorItem, string opcoesSaida, out int cStat, out string msgResultado)
        {
            NFeGarlerex.Servicos.GeraPdfDANFE pGerarPDF = new NFeGarlerex.Servicos.GeraPdfDANFE();
            return pGerarPDF.GerarPdfDANFE(arquivoXMLPathOrigem, dadosEmissor, quadroRecibo, quadroFatura, quadroISSQN, DPEC, separadorItem, opcoesSaida, out cStat, out msgResultado);
        }

        /// <summary>
        /// Takes no certificate, proxy or licence parameters. chaveNFes goes in as one string, and
        /// the XML group comes back through XMLGrupoInformacao.
        /// </summary>
        public bool GerarHashCSRT(string CNPJ, string xContato, string email, string fone, string IdCSRT, string CSRT, string chaveNFes, out string msgResultado, out string XMLGrupoInformacao)
        {
            // This service lives in the Garlerex.Servicos.NFe namespace, unlike most calls here,
            // which use NFeGarlerex.Servicos.
            Garlerex.Servicos.NFe.GeraHashCSRT pGeraHashCSRT = new Garlerex.Servicos.NFe.GeraHashCSRT();
            return pGeraHashCSRT.GerarHashCSRT(CNPJ, xContato, email, fone, IdCSRT, CSRT, chaveNFes, out msgResultado, out XMLGrupoInformacao);
        }

        /// <summary>
        /// Returns the certificate fields as separate outs alongside cStat. Nothing about the XML
        /// argument is checked here.
        /// </summary>
        public bool ValidarAssinatura(string XML, out string msgResultado, out string titular, out string CNPJ, out string nroSerie, out string emissor, out string inicioValidade, out string fimValidade, out int cStat)
        {
            NFeGarlerex.Servicos.ValidaAssinatura pValidaAssinatura = new NFeGarlerex.Servicos.ValidaAssinatura();
            return pValidaAssinatura.ValidarAssinatura(XML, out msgResultado, out titular, out CNPJ, out nroSerie, out emissor, out inicioValidade, out fimValidade, out cStat);
        }

        /// <summary>
        /// Takes the port, encryption type, HTML, confirmation and timeout as ints, and adds
        /// cnpjcpf and licenca, which EnviarEmail lacks.
        /// </summary>
        public bool EnviarEmailV2(string emailRemetente, string nomeRemetente, string emailsDestinatario, string emailsBCC, string assunto, string mensagem, string anexo, string smtpCliente, int smtpPorta, string smtpUsuario, string smtpSenha, int tipoCriptografia, int HTML, int confirmacao, int timeOut, out int cStat, out string msgResultado, string cnpjcpf, string licenca)
        {
            NFeGarlerex.Servicos.EnviaEmailV2 pMail = new NFeGarlerex.Servicos.EnviaEmailV2();
            return pMail.EnviarEmailV2(emailRemetente, nomeRemetente, emailsDestinatario, emailsBCC, assunto, mensagem, anexo, smtpCliente, smtpPorta, smtpUsuario, smtpSenha, tipoCriptografia, HTML, confirmacao, timeOut, out cStat, out msgResultado, cnpjcpf, licenca);
        }

        /// <summary>
        /// Takes both the signed NF-e path and the output proc path. The protocol, any cancellation
        /// return and the write status come back through outs.
        /// </summary>
        public bool CriarProcNFe(string pathXMLNFeAssinado, out string protocolo, out string retCancNFe, out int cStat, string nomeCertificado, out string msgResultado, out string msgRetGravacao, out int statusGravacao, string proxy, string usuario, string senha, string pathXMLNFeProcNFe, string siglaWS, out string retXml)
        {
            NFeGarlerex.Servicos.CriaProcNFe pCriaProcNFe = new NFeGarlerex.Servicos.CriaProcNFe();
            return pCriaProcNFe.CriarProcNFe(pathXMLNFeAssinado, out protocolo, out retCancNFe, out cStat, nomeCertificado, out msgResultado, out msgRetGravacao, out statusGravacao, proxy, usuario, senha, pathXMLNFeProcNFe, siglaWS, out retXml);
        }

        /// <summary>
        /// Returns the error text and qtdeErros from ValidaXML. tipoXML is forwarded without being
        /// checked here.
        /// </summary>
        public bool ValidarXML(int tipoXML, string arquivoPath, out string msgResultado, out int cStat, out string errosXML, out int qtdeErros)
        {
            NFeGarlerex.Servicos.ValidaXML pValidaXML = new NFeGarlerex.Servicos.ValidaXML();
            return pValidaXML.ValidarXML(tipoXML, arquivoPath, out msgResultado, out cStat, out errosXML, out qtdeErros);
        }

        /// <summary>
        /// Takes no web-service code. All product data, including three CEST outs, comes from
        /// ConsultaGTIN.
        /// </summary>
        public bool ConsultarGTIN(string nomeCertificado, string versao, string GTIN, out string msgDados, out string msgRetDadosWs, out int cStat, out string msgRetLiteral, out string dhResp, out string xProduto, out string NCM, out string CEST, out string CEST2, out string CEST3, string proxy, string usuarioProxy, string pwProxy, string cdLicenca)
        {
            NFeGarlerex.Servicos.ConsultaGTIN pConsultaGTIN = new NFeGarlerex.Servicos.ConsultaGTIN();
            return pConsultaGTIN.ConsultarGTIN(nomeCertificado, versao, GTIN, out msgDados, out msgRetDadosWs, out cStat, out msgRetLiteral, out dhResp, out xProduto, out NCM, out CEST, out CEST2, out CEST3, proxy, usuarioProxy, pwProxy, cdLicenca);
        }

        /// <summary>
        /// Uses a helper from the Ferramentas namespace rather than Servicos. nomeArq is passed by
        /// ref, so the service can hand back a different name.
        /// </summary>
        public bool PegarInfoArquivo(ref string nomeArq, out string versaoArq, out string dataArquivo, out string dtUltAlteracao, out string msgResultado)
        {
            NFeGarlerex.Ferramentas.PegaInfoArquivo pPegaInfArq = new NFeGarlerex.Ferramentas.PegaInfoArquivo();
            return pPegaInfArq.PegarInfoArquivo(ref nomeArq, out versaoArq, out dataArquivo, out dtUltAlteracao, out msgResultado);
        }

        /// <summary>
        /// Uses the Servicos.NFe namespace, as GerarHashCSRT does, with the single ref string
        /// pattern.
        /// </summary>
        public bool EnviarIENFe(ref string XmlvParams)
        {
            Garlerex.Servicos.NFe.EnviaIENFe pEnviarIENFe = new Garlerex.Servicos.NFe.EnviaIENFe();
            return pEnviarIENFe.EnviarIENFe(ref XmlvParams);
        }

        /// <summary>
        /// The cancellation protocol XML and write status come back through outs. nSeqCancIENFe and
        /// nrProtEventoIE go in unchanged.
        /// </summary>
        public bool CancelarEnvioIENFe(string siglaWS, int tpAmb, string nmCertificado, string versao, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado, string CNPJCPFAutor, string chNFe, string dhEvento, int nSeqCancIENFe, string verAplic, string nrProtEventoIE, out string retNroProtocolo, out string dProtocolo, string pathArqXMLRetorno, out int retStatusGravacao, out string retMsgRetGravacao, out string retXMLProtocoloCancelamento, string proxy, string usuario, string senha, string licenca)
        {
            NFeGarlerex.Servicos.CancelaEnvioIENFe pCancelaEnvioIENFe = new NFeGarlerex.Servicos.CancelaEnvioIENFe();
            return pCancelaEnvioIENFe.CancelarEnvioIENFe(siglaWS, tpAmb, nmCertificado, versao, out retMsgDados, out retMsgRetWS, out cStat, out retMsgResultado, CNPJCPFAutor, chNFe, dhEvento, nSeqCancIENFe, verAplic, nrProtEventoIE, out retNroProtocolo, out dProtocolo, pathArqXMLRetorno, out retStatusGravacao, out retMsgRetGravacao, out retXMLProtocoloCancelamento, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Calls EnviarECONFNFe on the service, so the public and service names differ. detPag goes
        /// through as one string.
        /// </summary>
        public bool EnviarECONF(string siglaWS, int tpAmb, string nmCertificado, string versao, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado, string chNFe, string detPag, string dhEvento, int nSeqECONF, string verAplic, out string nProtocolo, out string dProtocolo, string pathArqXMLRetorno, out int cStatGravacao, out string retMsgRetGravacao, out string retXML, string proxy, string usuario, string senha, string licenca)
        {
            NFeGarlerex.Servicos.EnviaECONFNFe pEnviarECONF = new NFeGarlerex.Servicos.EnviaECONFNFe();
            return pEnviarECONF.EnviarECONFNFe(siglaWS, tpAmb, nmCertificado, versao, out retMsgDados, out retMsgRetWS, out cStat, out retMsgResultado, chNFe, detPag, dhEvento, nSeqECONF, verAplic, out nProtocolo, out dProtocolo, pathArqXMLRetorno, out cStatGravacao, out retMsgRetGravacao, out retXML, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Mirrors EnviarECONF. nProtECONF identifies the event to cancel, and nSeqCancelaECONF is
        /// passed as given.
        /// </summary>
        public bool CancelarECONFNFe(string siglaWS, int tpAmb, string nmCertificado, string versao, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado, string chNFe, string nProtECONF, string dhEvento, int nSeqCancelaECONF, string verAplic, out string nProtocolo, out string dProtocolo, string pathArqXMLRetorno, out int cStatGravacao, out string retMsgRetGravacao, out string retXML, string proxy, string usuario, string senha, string licenca)
        {
            NFeGarlerex.Servicos.CancelaECONFNFe pCancelaECONF = new NFeGarlerex.Servicos.CancelaECONFNFe();
            return pCancelaECONF.CancelarECONFNFe(siglaWS, tpAmb, nmCertificado, versao, out retMsgDados, out retMsgRetWS, out cStat, out retMsgResultado, chNFe, nProtECONF, dhEvento, nSeqCancelaECONF, verAplic, out nProtocolo, out dProtocolo, pathArqXMLRetorno, out cStatGravacao, out retMsgRetGravacao, out retXML, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Always constructs the service with the constant 1, which callers cannot change. It then
        /// calls ConsultaCargaTributaria, a name that differs from this method's, and passes
        /// nTentativa last.
        /// </summary>
        public bool BuscarCargaTributariaIBPTProduto(string token, string CNPJ, string Ncm, string uf, string codExcecaoNCM, string descricao, string unidade, string valor, string gtin, string licenca, out string retXml, out int cStat, out string msgResultado, int nTentativa)
        {
            NFeGarlerex.Servicos.BuscarCargaTributariaIBPTProduto pBuscarCargaTributaria = new NFeGarlerex.Servicos.BuscarCargaTributariaIBPTProduto(1);
            return pBuscarCargaTributaria.ConsultaCargaTributaria(token, CNPJ, Ncm, uf, codExcecaoNCM, descricao, unidade, valor, gtin, licenca, out retXml, out cStat, out msgResultado, nTentativa);
        }

        /// <summary>
        /// Adds ValidaLicenca.Produto.NFeLibrary as the last argument, a product value the caller
        /// never supplies. The same value is used in NFeEnviar's licence check.
        /// </summary>
        public bool NFeConsultarDadosCNPJ(string CNPJ, out string dadosEmpresa, out string msgErro, out int codRetorno, string token, string CNPJLicenciado, string chLicenca)
        {
            NFeGarlerex.Servicos.ConsultaDadosCNPJ pConsultaDadosCNPJ = new NFeGarlerex.Servicos.ConsultaDadosCNPJ();
            return pConsultaDadosCNPJ.ConsultarDadosCNPJ(CNPJ, out dadosEmpresa, out msgErro, out codRetorno, token, CNPJLicenciado, chLicenca, NFeGarlerex.Ferramentas.ValidaLicenca.Produto.NFeLibrary);
        }

        /// <summary>
        /// Takes tpAmb by value and returns cStat and cStatGravacao as separate outs, unlike the
        /// later event wrappers that share a single ref int.
        /// </summary>
        public string NFeInformarPagtoEv(
                string siglaWS,
                int tpAmb,
                string nomeCertificado,
                string versao,
                int tpAutor,
                string CNPJCPFAutor,
                string cOrgaoAutor,
                string chaveNFe,
                string dhEvento,
                int nSeqEvento,
                string verAplic,
                string pathXMLRetEvento,
                out string msgResulGravacao,
                out int cStatGravacao,
                out string nProt,
                out string dProt,
                out string msgDados,
                out string msgRetWS,
                out int cStat,
                out string msgResult,
                string proxy,
                string usuario,
                string senha,
				string licenca)
        {
            // Each call creates its own event service, so nothing carries over from a previous
            // event call.
            NFeGarlerex.Servicos.NFeInformaPagtoEv pEvent = new NFeGarlerex.Servicos.NFeInformaPagtoEv();
            return pEvent.NFeInformarPagtoEv(siglaWS, tpAmb, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, pathXMLRetEvento, out msgResulGravacao, out cStatGravacao, out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// tpAmbcStatGravacao is passed by ref, so the service receives the caller's value and any
        /// value it assigns comes back. This wrapper neither reads nor sets it. gCredPres goes
        /// through as one string.
        /// </summary>
        public string NFeSolicitarApropCredPresumidoEv(
                string siglaWS,
                ref int tpAmbcStatGravacao,
                string nomeCertificado,
                string versao,
                int tpAutor,
                string CNPJCPFAutor,
                string cOrgaoAutor,
                string chaveNFe,
                string dhEvento,
                int nSeqEvento,
                string verAplic,
                string gCredPres,
                string pathXMLRetEvento,
                out string msgResulGravacao,
                out string nProt,
                out string dProt,
                out string msgDados,
                out string msgRetWS,
                out int cStat,
                out string msgResult,
                string proxy,
                string usuario,
                string senha,
				string licenca)
        {
            NFeGarlerex.Servicos.NFeSolicitaApropCredPresumidoEv pEvent = new NFeGarlerex.Servicos.NFeSolicitaApropCredPresumidoEv();
            return pEvent.NFeSolicitarApropCredPresumidoEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gCredPres, pathXMLRetEvento, out msgResulGravacao, out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Uses the same service class as NFeSolicitarApropCredPresumidoEv, but in a new instance,
        /// so no state links the two calls. The eight values are passed in the same order.
        /// </summary>
        public string NFeGerargCredPres(int nItem,
                                         double vBC,
                                         string cCredPresgIBS,
                                         double pCredPresIBS,
                                         double vCredPresIBS,
                                         string cCredPresgCBS,
                                         double pCredPresCBS,
                                         double vCredPresCBS)
        {
            NFeGarlerex.Servicos.NFeSolicitaApropCredPresumidoEv pEventGCredPres = new NFeGarlerex.Servicos.NFeSolicitaApropCredPresumidoEv();
            return pEventGCredPres.NFeGerargCredPres(nItem, vBC, cCredPresgIBS, pCredPresIBS, vCredPresIBS, cCredPresgCBS, pCredPresCBS, vCredPresCBS);
        }

        /// <summary>
        /// Uses the same single ref int pattern as the other event wrappers, with gConsumo as the
        /// event's group string.
        /// </summary>
        public string NFeDestinarConsumoPessoalEv(
                string siglaWS,
                ref int tpAmbcStatGravacao,
                string nomeCertificado,
                string versao,
                int tpAutor,
                string CNPJCPFAutor,
                string cOrgaoAutor,
                string chaveNFe,
                string dhEvento,
                int nSeqEvento,
                string verAplic,
                string gConsumo,
                string pathXMLRetEvento,
                out string msgResulGravacao,
                out string nProt,
                out string dProt,
                out string msgDados,
                out string msgRetWS,
                out int cStat,
                out string msgResult,
                string proxy,
                string usuario,
                string senha,
				string licenca)
        {
            NFeGarlerex.Servicos.NFeDestinaConsumoPessoalEv pEvent = new NFeGarlerex.Servicos.NFeDestinaConsumoPessoalEv();
            return pEvent.NFeDestinarConsumoPessoalEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gConsumo, pathXMLRetEvento, out msgResulGravacao, out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Uses a separate NFeDestinaConsumoPessoalEv instance, so nothing produced here is kept
        /// for a later NFeDestinarConsumoPessoalEv call.
        /// </summary>
        public string NFeGerargConsumo(int nItem,
                                         double vIBS,
                                         double vCBS,
                                         double qConsumo,
                                         string uConsumo,
                                         string refNF,
                                         int nItemRefNFe)
        {
            NFeGarlerex.Servicos.NFeDestinaConsumoPessoalEv pEventGConsumo = new NFeGarlerex.Servicos.NFeDestinaConsumoPessoalEv();
            return pEventGConsumo.NFeGerargConsumo(nItem, vIBS, vCBS, qConsumo, uConsumo, refNF, nItemRefNFe);
        }

        /// <summary>
        /// Same ref int pattern, with gPerecimento as the group string for the FOB event class.
        /// </summary>
        public string NFeInfPerecimentoPerdaRouboFurtoFOBEv(
                string siglaWS,
                ref int tpAmbcStatGravacao,
                string nomeCertificado,
                string versao,
                int tpAutor,
                string CNPJCPFAutor,
                string cOrgaoAutor,
                string chaveNFe,
                string dhEvento,
                int nSeqEvento,
                string verAplic,
                string gPerecimento,
                string pathXMLRetEvento,
                out string msgResulGravacao,
                out string nProt,
                out string dProt,
                out string msgDados,
                out string msgRetWS,
                out int cStat,
                out string msgResult,
                string proxy,
                string usuario,
                string senha,
				string licenca)
        {
            NFeGarlerex.Servicos.NFeInfPerecimentoPerdaRouboFurtoFOB_Ev pEvent = new NFeGarlerex.Servicos.NFeInfPerecimentoPerdaRouboFurtoFOB_Ev();
            return pEvent.NFeInfPerecimentoPerdaRouboFurtoFOBEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gPerecimento, pathXMLRetEvento, out msgResulGravacao, out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Forwards five values to the FOB class in a fresh instance.
        /// </summary>
        public string NFeGerargPerecimentoFOB(int nItem,
                                         double vIBS,
                                         double vCBS,
                                         double qPerecimento,
                                         string uPerecimento)
        {
            NFeGarlerex.Servicos.NFeInfPerecimentoPerdaRouboFurtoFOB_Ev pEventGPer = new NFeGarlerex.Servicos.NFeInfPerecimentoPerdaRouboFurtoFOB_Ev();
            return pEventGPer.NFeGerargPerecimentoFOB(nItem, vIBS, vCBS, qPerecimento, uPerecimento);
        }

        /// <summary>
        /// Same shape as the FOB event wrapper but calls the CIF class, so the two must not be
        /// swapped.
        /// </summary>
        public string NFeInfPerecimentoPerdaRouboFurtoCIFEv(
                string siglaWS,
                ref int tpAmbcStatGravacao,
                string nomeCertificado,
                string versao,
                int tpAutor,
                string CNPJCPFAutor,
                string cOrgaoAutor,
                string chaveNFe,
                string dhEvento,
                int nSeqEvento,
                string verAplic,
                string gPerecimento,
                string pathXMLRetEvento,
                out string msgResulGravacao,
                out string nProt,
                out string dProt,
                out string msgDados,
                out string msgRetWS,
                out int cStat,
                out string msgResult,
                string proxy,
                string usuario,
                string senha,
				string licenca)
        {
            NFeGarlerex.Servicos.NFeInfPerecimentoPerdaRouboFurtoCIF_Ev pEvent = new NFeGarlerex.Servicos.NFeInfPerecimentoPerdaRouboFurtoCIF_Ev();
            return pEvent.NFeInfPerecimentoPerdaRouboFurtoCIFEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gPerecimento, pathXMLRetEvento, out msgResulGravacao, out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Takes both vIBSgPerecimento and vIBS, and both CBS pairs. All seven values go to the CIF
        /// class in the order given.
        /// </summary>
        public string NFeGerargPerecimentoCIF(int nItem,
                                         double vIBSgPerecimento,
                                         double vCBSgPerecimento,
                                         double qPerecimento,
                                         string uPerecimento,
                                         double vIBS,
                                         double vCBS)
        {
            NFeGarlerex.Servicos.NFeInfPerecimentoPerdaRouboFurtoCIF_Ev pEventGPer = new NFeGarlerex.Servicos.NFeInfPerecimentoPerdaRouboFurtoCIF_Ev();
            return pEventGPer.NFeGerargPerecimentoCIF(nItem, vIBSgPerecimento, vCBSgPerecimento, qPerecimento, uPerecimento, vIBS, vCBS);
        }

        /// <summary>
        /// indAceitacao is a string passed through unchanged. The ref int is shared with the
        /// caller.
        /// </summary>
        public string NFeAceitarDebitoEv(
                string siglaWS,
                ref int tpAmbcStatGravacao,
                string nomeCertificado,
                string versao,
                int tpAutor,
                string CNPJCPFAutor,
                string cOrgaoAutor,
                string chaveNFe,
                string dhEvento,
                int nSeqEvento,
                string verAplic,
                string indAceitacao,
                string pathXMLRetEvento,
                out string msgResulGravacao,
                out string nProt,
                out string dProt,
                out string msgDados,
                out string msgRetWS,
                out int cStat,
                out string msgResult,
                string proxy,
                string usuario,
                string senha,
				string licenca)
        {
            NFeGarlerex.Servicos.NFeAceitaDebitoEv pEvent = new NFeGarlerex.Servicos.NFeAceitaDebitoEv();
            return pEvent.NFeAceitarDebitoEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, indAceitacao, pathXMLRetEvento, out msgResulGravacao, out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Uses the Servicos.NFe namespace for NFeImobilizaItemEv. gImobilizacao goes through as
        /// one string.
        /// </summary>
        public string NFeImobilizarItemEv(
                string siglaWS,
                ref int tpAmbcStatGravacao,
                string nomeCertificado,
                string versao,
                int tpAutor,
                string CNPJCPFAutor,
                string cOrgaoAutor,
                string chaveNFe,
                string dhEvento,
                int nSeqEvento,
                string verAplic,
                string gImobilizacao,
                string pathXMLRetEvento,
                out string msgResulGravacao,
                out string nProt,
                out string dProt,
                out string msgDados,
                out string msgRetWS,
                out int cStat,
                out string msgResult,
                string proxy,
                string usuario,
                string senha,
				string licenca)
        {
            Garlerex.Servicos.NFe.NFeImobilizaItemEv pEvent = new Garlerex.Servicos.NFe.NFeImobilizaItemEv();
            return pEvent.NFeImobilizarItemEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gImobilizacao, pathXMLRetEvento, out msgResulGravacao, out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Uses a fresh NFeImobilizaItemEv, separate from any instance used by NFeImobilizarItemEv.
        /// </summary>
        public string NFeGerargImobilizacao(int nItem,                                 
                                 double vIBS,
                                 double vCBS,
                                 double qImobilizado,
                                 string uImobilizado)
        {
            Garlerex.Servicos.NFe.NFeImobilizaItemEv pEventGImob = new Garlerex.Servicos.NFe.NFeImobilizaItemEv();
            return pEventGImob.NFeGerargImobilizacao(nItem, vIBS, vCBS, qImobilizado, uImobilizado);
        }

        /// <summary>
        /// The public name differs from the service method NFeSolicitarApropCredCombustivelEv it
        /// calls. Renaming either side changes a signature that other code binds to.
        /// </summary>
        public string NFeSolicitarApropCredCombivelEv(
                string siglaWS,
                ref int tpAmbcStatGravacao,
                string nomeCertificado,
                string versao,
                int tpAutor,
                string CNPJCPFAutor,
                string cOrgaoAutor,
                string chaveNFe,
                string dhEvento,
                int nSeqEvento,
                string verAplic,
                string gConsumoComb,
                string pathXMLRetEvento,
                out string msgResulGravacao,
                out string nProt,
                out string dProt,
                out string msgDados,
                out string msgRetWS,
                out int cStat,
                out string msgResult,
                string proxy,
                string usuario,
                string senha,
				string licenca)
        {
            NFeGarlerex.Servicos.NFeSolicitaApropCredCombustivelEv pEvent = new NFeGarlerex.Servicos.NFeSolicitaApropCredCombustivelEv();
            return pEvent.NFeSolicitarApropCredCombustivelEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gConsumoComb, pathXMLRetEvento, out msgResulGravacao, out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Uses a fresh NFeSolicitaApropCredCombustivelEv, separate from the event call's instance.
        /// </summary>
        public string NFeGerargConsumoComb(int nItem,
                                         double vIBS,
                                         double vCBS,
                                         double qComb,
                                         string uComb)
        {
            NFeGarlerex.Servicos.NFeSolicitaApropCredCombustivelEv pEventGConsumoComb = new NFeGarlerex.Servicos.NFeSolicitaApropCredCombustivelEv();
            return pEventGConsumoComb.NFeGerargConsumoComb(nItem, vIBS, vCBS, qComb, uComb);
        }

        /// <summary>
        /// Uses the Servicos.NFe namespace. gCredito goes through as one string with the shared ref
        /// int.
        /// </summary>
        public string NFeSolicitarApropCredBensServAdquirenteEv(
                string siglaWS,
                ref int tpAmbcStatGravacao,
                string nomeCertificado,
                string versao,
                int tpAutor,
                string CNPJCPFAutor,
                string cOrgaoAutor,
                string chaveNFe,
                string dhEvento,
                int nSeqEvento,
                string verAplic,
                string gCredito,
                string pathXMLRetEvento,
                out string msgResulGravacao,
                out string nProt,
                out string dProt,
                out string msgDados,
                out string msgRetWS,
                out int cStat,
                out string msgResult,
                string proxy,
                string usuario,
                string senha,
				string licenca)
        {
            Garlerex.Servicos.NFe.NFeSolicitaApropCredBensServAdquirenteEv pEvent = new Garlerex.Servicos.NFe.NFeSolicitaApropCredBensServAdquirenteEv();
            return pEvent.NFeSolicitarApropCredBensServAdquirenteEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gCredito, pathXMLRetEvento, out msgResulGravacao, out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Passes only the item number and the two credit values to a new instance of the
        /// acquirer-credit class.
        /// </summary>
        public string NFeGerargCredito(int nItem,
                                       double vCredIBS,
                                       double vCredCBS)
        {
            Garlerex.Servicos.NFe.NFeSolicitaApropCredBensServAdquirenteEv pEventGCredito = new Garlerex.Servicos.NFe.NFeSolicitaApropCredBensServAdquirenteEv();
            return pEventGCredito.NFeGerargCredito(nItem, vCredIBS, vCredCBS);
        }

        /// <summary>
        /// Names its write message msgResultGravacao, where most event wrappers use
        /// msgResulGravacao. The parameter names differ, but the order of arguments is the same.
        /// </summary>
        public string NFeManifestarPedTransCredIBSEv(
                string siglaWS,
                ref int tpAmbcStatGravacao,
                string nomeCertificado,
                string versao,
                int tpAutor,
                string CNPJCPFAutor,
                string cOrgaoAutor,
                string chaveNFe,
                string dhEvento,
                int nSeqEvento,
                string verAplic,
                string indAceitacao,
                string pathXMLRetEvento,
                out string msgResultGravacao,
                out string nProt,
                out string dProt,
                out string msgDados,
                out string msgRetWS,
                out int cStat,
                out string msgResult,
                string proxy,
                string usuario,
                string senha,
                string licenca)
        {
            NFeGarlerex.Servicos.NFeManifestaPedTransCredIBSEv pEvent = new NFeGarlerex.Servicos.NFeManifestaPedTransCredIBSEv();
            return pEvent.NFeManifestarPedTransCredIBSEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, indAceitacao, pathXMLRetEvento, out msgResultGravacao, out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Same shape as the IBS wrapper, but calls the CBS service class.
        /// </summary>
        public string NFeManifestarPedTransCredCBSEv(
                string siglaWS,
                ref int tpAmbcStatGravacao,
                string nomeCertificado,
                string versao,
                int tpAutor,
                string CNPJCPFAutor,
                string cOrgaoAutor,
                string chaveNFe,
                string dhEvento,
                int nSeqEvento,
                string verAplic,
                string indAceitacao,
                string pathXMLRetEvento,
                out string msgResultGravacao,
                out string nProt,
                out string dProt,
                out string msgDados,
                out string msgRetWS,
                out int cStat,
                out string msgResult,
                string proxy,
                string usuario,
                string senha,
                string licenca)
        {
            NFeGarlerex.Servicos.NFeManifestaPedTransCredCBSEv pEvent = new NFeGarlerex.Servicos.NFeManifestaPedTransCredCBSEv();
            return pEvent.NFeManifestarPedTransCredCBSEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, indAceitacao, pathXMLRetEvento, out msgResultGravacao, out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// gItemNaoFornecido goes through as one string, with the shared ref int pattern.
        /// </summary>
        public string NFeInformarNaoOcorrFornecPgtoAntecipadoEv(
                string siglaWS,
                ref int tpAmbcStatGravacao,
                string nomeCertificado,
                string versao,
                int tpAutor,
                string CNPJCPFAutor,
                string cOrgaoAutor,
                string chaveNFe,
                string dhEvento,
                int nSeqEvento,
                string verAplic,
                string gItemNaoFornecido,
                string pathXMLRetEvento,
                out string msgResulGravacao,
                out string nProt,
                out string dProt,
                out string msgDados,
                out string msgRetWS,
                out int cStat,
                out string msgResult,
                string proxy,
                string usuario,
                string senha,
				string licenca)
        {
            NFeGarlerex.Servicos.NFeInformaNaoOcorrFornecPgtoAntecipadoEv pEvent = new NFeGarlerex.Servicos.NFeInformaNaoOcorrFornecPgtoAntecipadoEv();
            return pEvent.NFeInformarNaoOcorrFornecPgtoAntecipadoEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gItemNaoFornecido, pathXMLRetEvento, out msgResulGravacao, out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Builds the item values through a fresh NFeInformaNaoOcorrFornecPgtoAntecipadoEv
        /// instance.
        /// </summary>
        public string NFeGerargItemNaoFornecido(int nItem,
                                                 double vIBS,
                                                 double vCBS,
                                                 double qNaoFornecida,
                                                 string uNaoFornecida)
        {
            NFeGarlerex.Servicos.NFeInformaNaoOcorrFornecPgtoAntecipadoEv pEvGItem = new NFeGarlerex.Servicos.NFeInformaNaoOcorrFornecPgtoAntecipadoEv();
            return pEvGItem.NFeGerargItemNaoFornecido(nItem, vIBS, vCBS, qNaoFornecida, uNaoFornecida);
        }

        /// <summary>
        /// gConsumoZFM goes through as one string, with the shared ref int pattern.
        /// </summary>
        public string NFeImportarALC_ZFMNaoConvertidaIsencaoEv(
                string siglaWS,
                ref int tpAmbcStatGravacao,
                string nomeCertificado,
                string versao,
                int tpAutor,
                string CNPJCPFAutor,
                string cOrgaoAutor,
                string chaveNFe,
                string dhEvento,
                int nSeqEvento,
                string verAplic,
                string gConsumoZFM,
                string pathXMLRetEvento,
                out string msgResulGravacao,
                out string nProt,
                out string dProt,
                out string msgDados,
                out string msgRetWS,
                out int cStat,
                out string msgResult,
                string proxy,
                string usuario,
                string senha,
                string licenca)
        {
            NFeGarlerex.Servicos.NFeImportaALC_ZFMNaoConvertidaIsencaoEv pEvent = new NFeGarlerex.Servicos.NFeImportaALC_ZFMNaoConvertidaIsencaoEv();
            return pEvent.NFeImportarALC_ZFMNaoConvertidaIsencaoEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gConsumoZFM, pathXMLRetEvento, out msgResulGravacao, out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Passes qtde and unidade after the tax values, in that order, to a fresh instance.
        /// </summary>
        public string NFeGerargConsumoZFM(int nItem,
                                     double vIBS,
                                     double vCBS,
                                     double qtde,
                                     string unidade)
        {
            NFeGarlerex.Servicos.NFeImportaALC_ZFMNaoConvertidaIsencaoEv pEventGConsZFM = new NFeGarlerex.Servicos.NFeImportaALC_ZFMNaoConvertidaIsencaoEv();
            return pEventGConsZFM.NFeGerargConsumoZFM(nItem, vIBS, vCBS, qtde, unidade);
        }

        /// <summary>
        /// Has two ref ints, tpAmbcStatGravacao and tpAutorcStat, and no out cStat. Any status the
        /// service assigns comes back only through those ref values. tpEventoAut and
        /// nProtEventoCancelar identify the event being cancelled.
        /// </summary>
        public string NFeCancelarEventoEv(
                string siglaWS,
                ref int tpAmbcStatGravacao,
                string nomeCertificado,
                string versao,
                ref int tpAutorcStat,
                string CNPJCPFAutor,
                string cOrgaoAutor,
                string chaveNFe,
                string dhEvento,
                int nSeqEvento,
                string verAplic,
                string tpEventoAut,
                string nProtEventoCancelar,
                string pathXMLRetEvento,
                out string msgResultGravacao,
                out string nProt,
                out string dProt,
                out string msgDados,
                out string msgRetWS,
                out string msgResult,
                string proxy,
                string usuario,
                string senha,
                string licenca)
        {
            NFeGarlerex.Servicos.NFeCancelaEventoEv pEvent = new NFeGarlerex.Servicos.NFeCancelaEventoEv();
            return pEvent.NFeCancelarEventoEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, ref tpAutorcStat, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, tpEventoAut, nProtEventoCancelar, pathXMLRetEvento, out msgResultGravacao, out nProt, out dProt, out msgDados, out msgRetWS, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Takes tpAmb by value and returns cStat and cStatGravacao separately, like
        /// NFeInformarPagtoEv. Unlike most event wrappers, it has no write-message out.
        /// </summary>
        public string NFeAtualizarDtPrevEntregaEV(
                string siglaWS,
                int tpAmb,
                string nomeCertificado,
                string versao,
                int tpAutor,
                string CNPJAutor,
                string cOrgaoAutor,
                string chaveNFe,
                string dhEvento,
                int nSeqEvento,
                string verAplic,
                string dPrevEntrega,
                string pathXMLRetEvento,
                out string nProt,
                out string dProt,
                out string msgDados,
                out string msgRetWS,
                out int cStat,
                out int cStatGravacao,
                out string msgResult,
                string proxy,
                string usuario,
                string senha,
				string licenca)
        {
            Garlerex.Servicos.NFe.NFeAtualizaDtPrevEntregaEV pEvent = new Garlerex.Servicos.NFe.NFeAtualizaDtPrevEntregaEV();
            return pEvent.NFeAtualizarDtPrevEntregaEV(siglaWS, tpAmb, nomeCertificado, versao, tpAutor, CNPJAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, dPrevEntrega, pathXMLRetEvento, out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out cStatGravacao, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Calls a static TrataDados method directly, so no object is created, and returns its bool
        /// unchanged.
        /// </summary>
        public bool ValidarCNPJ(string CNPJ)
        {
            return NFeGarlerex.Ferramentas.TrataDados.ValidarCNPJ(CNPJ);
        }
    }
}
