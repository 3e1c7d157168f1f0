/*
 * Builds the processed NF-e XML for a signed NF-e file by querying the web service, then saves the
 * result to a second path. CriarProcNFe validates both paths and, when no sigla is given, takes it
 * from the emitter's UF in the file. It reads the file and calls CriaProcNFe2G in a loop that
 * falls back through SVAN, SVRS and SCAN. Codes 6201, 6216 and 6217 end the loop with a result to
 * save, while any other code above 6000 aborts with false. When every route fails, the last error
 * becomes msgResultado and the method still returns true with cStat set.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using NFeGarlerex.Ferramentas;
namespace NFeGarlerex.Servicos
{
    class CriaProcNFe
    {
        internal bool CriarProcNFe(string pathXMLNFeAssinado, out string protocolo, out string retCancNFe, out int cStat, string nomeCertificado, out string msgResultado, out string msgRetGravacao, out int statusGravacao, string proxy, string usuario, string senha, string pathXMLNFeProcNFe, string siglaWS, out string retXml)
        {
            pathXMLNFeAssinado = pathXMLNFeAssinado.Trim();
            nomeCertificado = nomeCertificado.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            pathXMLNFeProcNFe = pathXMLNFeProcNFe.Trim();
            siglaWS = siglaWS.Trim();
            protocolo = "";
            msgResultado = "";
            retCancNFe = "";
            msgRetGravacao = "";
            retXml = "";
            cStat = 0;
            statusGravacao = 0;
            string msgSiglaWS = "";

            if (ValidarCriarProcNFe(ref msgResultado, pathXMLNFeAssinado, pathXMLNFeProcNFe))
                return false;

            // With no sigla given, the emitter UF read from the file becomes the first route, for
            // example "SP".
            if (string.IsNullOrEmpty(siglaWS))
            {
                siglaWS = this.PegaUfXMLEnvio(pathXMLNFeAssinado, out cStat);
                // A cStat of -1 from PegaUfXMLEnvio means the returned string is an error message,
                // not a UF.
                if (cStat == -1) { msgResultado = siglaWS; return false; }
            }

            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeCriaProcNFe: não foi possível localizar a UF do emitente no arquivo!";
                return false;
            }


            // The file is read whole, and conteudoArqXML is passed by ref to each attempt, so any
            // change a call makes to it carries into the next route.
            string conteudoArqXML = System.IO.File.ReadAllText(pathXMLNFeAssinado);

            NFe_Util_2G.Util util = new NFe_Util_2G.Util();

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // A code above 5402 ends the call; a lower code is overwritten by the first
                // CriaProcNFe2G call.
                cStat = util.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402)
                    return false;
            }

            // Trace: starting from "MG", four replies with cStat 5000 move the route to SVAN, then
            // SVRS, then SCAN, then "", so the loop ends after four calls. Starting from SVRS,
            // only SVRS and SCAN are tried.
            do   ////laço para ir passando pelas rotas alternativas
            {
                retXml = util.CriaProcNFe2G(siglaWS, ref conteudoArqXML, ref protocolo, ref retCancNFe, ref cStat, nomeCertificado, ref msgResultado, proxy, usuario, senha);
                // A code above 6000 that is not one of the three accepted ones stops at once
                // without trying the next route; codes at or below 6000 go to the retry branch.
                if (cStat != 6201 && cStat != 6216 && cStat != 6217 && cStat > 6000)
                {
                    msgResultado = "NFeCriaProcNFe: Não foi possível verificar a situação da NF-e. Erro:" + msgResultado + ".";
                    return false;
                }
                else
                {
                    // This branch also runs after an accepted code and moves siglaWS on, but the
                    // loop condition then stops on cStat, so the moved value is never used.
                    msgSiglaWS = "Erro: " + msgResultado + ".";
                    if (siglaWS != "SVAN" && siglaWS != "SVRS" && siglaWS != "SCAN")
                        siglaWS = "SVAN";
                    else if (siglaWS == "SVAN")
                        siglaWS = "SVRS";
                    else if (siglaWS == "SVRS")
                        siglaWS = "SCAN";
                    else
                        siglaWS = "";
                }
            } while (cStat != 6201 && cStat != 6216 && cStat != 6217 && siglaWS != "");

            // When no accepted code was reached, msgResultado ends as the last route's error,
            // wrapped as "Erro: ...".
            if (cStat == 6201 || cStat == 6216 || cStat == 6217)
            {
                // An accepted code with an empty reply saves nothing and leaves statusGravacao at
                // 0.
                if (retXml != "")
                {
                    if (!ManipulaArquivos.GravarArquivo(out msgRetGravacao, retXml, pathXMLNFeProcNFe))
                    {
                        statusGravacao = -1;
                        // The write routine's own message is replaced by this fixed text.
                        msgRetGravacao = "Erro ao gravar XML.";
                        return true;
                    }
                }

            }
            else
                msgResultado = msgSiglaWS;

            return true;
        }

        /// <summary>
        /// Returns true when a check fails. Only the directories and the .XML extension of the
        /// signed file are checked; the file itself is first opened by PegaUfXMLEnvio or
        /// ReadAllText, and both throw if it is missing.
        /// </summary>
        private bool ValidarCriarProcNFe(ref string msgResultado, string pathXMLNFeAssinado, string pathXMLNFeProcNFe)
        {
            //Verificar se o local informado é válido e ter extensão .XML
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathXMLNFeAssinado)) || !pathXMLNFeAssinado.ToUpper().EndsWith(".XML"))
            {
                msgResultado = "NFeCriaProcNFe: local informado no parâmetro sXMLNFeAssinado não é válido (" + pathXMLNFeAssinado + ").";
                return true;
            }

            //Verificar se o local informado é válido
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathXMLNFeProcNFe)))
            {
                msgResultado = "NFeCriaProcNFe: local informado no parâmetro sArquivoXMLPedido não é válido (" + pathXMLNFeProcNFe + ").";
                return true;
            }

            return false;
        }

        /// <summary>
        /// MoveToFollowing finds the first enderEmit in document order within the NF-e namespace,
        /// and UF must be its direct child. A file that fails to load throws from doc.Load instead
        /// of returning -1.
        /// </summary>
        private string PegaUfXMLEnvio(string pathXMLNFeAssinado, out int cStat)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(pathXMLNFeAssinado);

            XPathNavigator nav = doc.CreateNavigator();
            nav.MoveToRoot();

            if (nav.MoveToFollowing("enderEmit", "http://www.portalfiscal.inf.br/nfe"))
            {
                if (nav.MoveToChild("UF", "http://www.portalfiscal.inf.br/nfe"))
                {
                    cStat = 0;
                    // InnerXml of the UF element is its text, for example "SP" for <UF>SP</UF>; an
                    // empty element returns "" and is rejected by the caller's second check.
                    return nav.InnerXml;
                }
                else
                {
                    cStat = -1;
                    return "NFeCriaProcNFe: Não foi possível localizar a UF do emitente no arquivo!";
                }
            }
            else
            {
                cStat = -1;
                return "NFeCriaProcNFe: Não foi possível localizar a UF do emitente no arquivo!";
            }
        }
    }
}
