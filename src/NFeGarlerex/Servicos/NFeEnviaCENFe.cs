/*
 * Sends a delivery-proof event for an NF-e whose parameters come in and go out as one XML string.
 * The string is parsed into a tParams value and checked, a certificate name is looked up when none
 * is given, and the values go to NFe_Util_2G.Util.EnviaCENFE together with a SHA-1 hash of the key
 * plus the Base64 proof file. Every exit, whether it succeeds or fails, writes the struct back
 * into the same ref string, so callers read cStat, MsgResultado and the protocol fields from it.
 * Only a status of 135 followed by a successful save at PathArqXMLRetorno gives a non-empty
 * return.
 */
using NFeGarlerex.Servicos;
using System;
using System.Xml;

namespace NFeGarlerex.Servicos
{
    internal class NFeEnviaCENFe
    {
        /// <summary>
        /// Holds every parameter of one call. TransformarStringXmlToStruct fills it from XML
        /// element names and ConverteToXML writes it back under the same names, so a new field
        /// needs a case there and an element here. Its fields are passed by ref into the util calls
        /// that update them.
        /// </summary>
        private struct tParams
        {
            public string SiglaWS; //1
            public int TipoAmbiente; //2
            public string NomeCertificado; //3
            public string Versao; //4
            public string MsgDados; //5
            public string MsgRetWS; //6
            /// <summary>
            /// Status set by the util calls: the code tests it against 7340 after encoding and
            /// against 135 after sending.
            /// </summary>
            public int cStat; //7
            public string MsgResultado; //8
            public string ChaveNFe; //9
            public string DhEvento; //10
            public int NroCENFe; //11
            public string VerAplic; //12
            public string DhEntrega; //13
            public string NDoc; //14
            public string xNome; //15
            /// <summary>
            /// Latitude and longitude stay 0 when the element is missing or does not parse.
            /// </summary>
            public double LatGPS; //16
            public double LongGPS; //17
            /// <summary>
            /// Filled from and written to the element ArqTentativaEntregaHash, not an element with
            /// this field's name; it is the path of the file that is Base64-encoded and hashed.
            /// </summary>
            public string PathComprovante; //18
            public string NroProtocolo; //19
            public string DhProtocolo; //20
            public string Proxy; //21
            public string Usuario; //22
            public string Senha; //23
            public string Licenca; //24
            public string PathArqXMLRetorno; //25
        }

        /// <summary>
        /// XmlvParams is both input and output: it is parsed first and replaced on every return
        /// path with the struct's current values. The return value is empty on any failure, and
        /// callers tell failures apart by cStat and MsgResultado in the rewritten XML. Input that
        /// is not well-formed XML makes LoadXml throw before anything is sent.
        /// </summary>
        internal string NFeEnviarCENFE(
            //Entrada
            ref string XmlvParams)
        {

            tParams vParams = TransformarStringXmlToStruct(XmlvParams);

            // A validation failure leaves cStat as it came in the XML and puts the reason in
            // MsgResultado.
            if (!ValidarNFeEnviarCENFE(ref vParams.MsgResultado, vParams.Versao, vParams.TipoAmbiente, vParams.SiglaWS, vParams.ChaveNFe, vParams.NroCENFe,
                                    vParams.PathArqXMLRetorno))
            {
                //Retorna os valores ###########################################
                XmlvParams = ConverteToXML(vParams);
                //##############################################################
                return "";
            }

            NFe_Util_2G.Util util = new NFe_Util_2G.Util();

            // Because of short-circuit evaluation, the lookup runs only when no name was given. A
            // result above 5402 ends the call; otherwise the name it found is used for the send.
            if( String.IsNullOrEmpty(vParams.NomeCertificado) && util.PegaNomeCertificado(ref vParams.NomeCertificado, ref vParams.MsgResultado) > 5402)
            {
                //Retorna os valores ###########################################
                XmlvParams = ConverteToXML(vParams);
                //##############################################################
                return "";
            }

            // Reads the proof file and encodes it. This call sets cStat, and any value other than
            // 7340 ends the call with its message.
            string base64 = util.encodeBase64(vParams.PathComprovante, ref vParams.cStat, ref vParams.MsgResultado);

            if (vParams.cStat != 7340)
            {
                //Retorna os valores ###########################################
                XmlvParams = ConverteToXML(vParams);
                //##############################################################
                return "";
            }

            // The hash covers the 44-character key followed directly by the Base64 text with no
            // separator, so the same key and file always give the same hash.
            string hashComprovante = util.calcSha1(vParams.ChaveNFe + base64);

            string vProc;

            // Local time with its UTC offset, ending in a form such as -03:00. The T is copied
            // literally because it is not a custom format specifier.
            string dhHashComprovante = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");

            // Through ref, this overwrites MsgDados, MsgRetWS, cStat, MsgResultado, NroProtocolo
            // and DhProtocolo, and vProc receives the XML it returns.
            vProc = util.EnviaCENFE(vParams.SiglaWS, vParams.TipoAmbiente, vParams.NomeCertificado, vParams.Versao, ref vParams.MsgDados, ref vParams.MsgRetWS
                , ref vParams.cStat, ref vParams.MsgResultado, vParams.ChaveNFe, vParams.DhEvento, vParams.NroCENFe, vParams.VerAplic,
                vParams.DhEntrega, vParams.NDoc, vParams.xNome, vParams.LatGPS, vParams.LongGPS, hashComprovante, dhHashComprovante, ref vParams.NroProtocolo, ref vParams.DhProtocolo,
                vParams.Proxy, vParams.Usuario, vParams.Senha, vParams.Licenca);

            // Any other status returns empty even when vProc has content, and nothing is written
            // to disk.
            if (vParams.cStat != 135) 
            {
                //Retorna os valores ###########################################
                XmlvParams = ConverteToXML(vParams);
                //##############################################################

                return "";
            }

            // The save runs only after a 135 status, so a file at PathArqXMLRetorno is written
            // only for accepted sends.
            if (!NFeGarlerex.Ferramentas.ManipulaArquivo.gravarArquivo(out string msgGravacao, vProc, vParams.PathArqXMLRetorno))
            {
                // Keeps the service message and appends the write error: "A" and "B" become "A|B",
                // and a null MsgResultado gives "|B".
                vParams.MsgResultado = string.Join("|", vParams.MsgResultado, msgGravacao);
                //Retorna os valores ###########################################
                XmlvParams = ConverteToXML(vParams);
                //##############################################################
                return "";
            }

            //Retorna os valores ###########################################
            XmlvParams = ConverteToXML(vParams);
            //##############################################################

            return vProc;
        }

        /// <summary>
        /// Checks run in a fixed order. The first failure sets msgResultado and returns false, so
        /// only one reason is reported per call.
        /// </summary>
        private bool ValidarNFeEnviarCENFE(ref string msgResultado, string versao, int tipoAmbiente, string siglaWS, string chaveNFe,
            int nroCENFe, string pathArqXMLRetorno)
        {

            if (String.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeEnviaCEe: obrigatório informar a versão.";
                return false;
            }

            if (String.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeEnviaCEe: obrigatório informar a sigla do Webservice (siglaWS).";
                return false;
            }

            // Length is checked after the parser's trimming, so surrounding spaces don't count;
            // the characters are not checked to be digits.
            if (String.IsNullOrEmpty(chaveNFe) || chaveNFe.Length != 44)
            {
                msgResultado = "NFeEnviaCEe: obrigatório informar a chave da NF-e com 44 dígitos.";
                return false;
            }

            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = "NFeEnviaCEe: o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }

            // Only zero is rejected. A missing or unparsable NroCENFe element also leaves the
            // field at 0 and lands here.
            if (nroCENFe == 0)
            {
                msgResultado = "NFeEnviaCEe: obrigatório informar o número sequencial do evento nroCENFe.";
                return false;
            }
            if (String.IsNullOrEmpty(pathArqXMLRetorno))
            {
                msgResultado = "NFeEnviaCEe: local onde o arquivo XML será salvo não foi informado.";
                return false;
            }

            // A bare file name such as retorno.xml has an empty directory part, which
            // Directory.Exists reports as missing, so a folder must be given.
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathArqXMLRetorno)))
            {
                msgResultado = "NFeEnviaCEe: o diretório '" + System.IO.Path.GetDirectoryName(pathArqXMLRetorno) + "' informado não foi localizado.";
                return false;
            }

            return true;

        }

        /// <summary>
        /// The root element is read whether or not an XML declaration, whitespace or a comment
        /// comes before it.
        /// </summary>
        private tParams TransformarStringXmlToStruct(string paramsXml)
        {
            tParams vParams = new tParams();
            string nome, valor;
            int intvalor;
            double doublevalor;

            XmlDocument xDoc = new XmlDocument();
            // Because whitespace is preserved, indentation between elements becomes child nodes
            // named #whitespace; they match no case and are skipped.
            xDoc.PreserveWhitespace = true;
            xDoc.LoadXml(paramsXml);
            XmlNode rootNode = xDoc.DocumentElement;

            // Only direct children of the root are read. Unknown names are ignored, and a repeated
            // element overwrites the earlier value.
            for (int i = 0; i < rootNode.ChildNodes.Count; i++)
            {
                nome = rootNode.ChildNodes[i].Name;
                // InnerText joins all text below the element, and trimming it here already applies
                // to every case.
                valor = rootNode.ChildNodes[i].InnerText.Trim();

                switch (nome)
                {
                    case "SiglaWS":
                        vParams.SiglaWS = valor.Trim();
                        break;
                    case "TipoAmbiente":
                        // An integer that does not parse, such as "1a", leaves the field at its
                        // previous value, normally 0.
                        if (int.TryParse(valor, out intvalor)) vParams.TipoAmbiente = intvalor;
                        break;
                    case "NomeCertificado":
                        vParams.NomeCertificado = valor.Trim();
                        break;
                    case "Versao":
                        vParams.Versao = valor.Trim();
                        break;
                    case "MsgDados":
                        vParams.MsgDados = valor.Trim();
                        break;
                    case "MsgRetWS":
                        vParams.MsgRetWS = valor.Trim();
                        break;
                    case "cStat":
                        if (int.TryParse(valor, out intvalor)) vParams.cStat = intvalor;
                        break;
                    case "MsgResultado":
                        vParams.MsgResultado = valor.Trim();
                        break;
                    case "ChaveNFe":
                        vParams.ChaveNFe = valor.Trim();
                        break;
                    case "DhEvento":
                        vParams.DhEvento = valor.Trim();
                        break;
                    case "NroCENFe":
                        if (int.TryParse(valor, out intvalor)) vParams.NroCENFe = intvalor;
                        break;
                    case "VerAplic":
                        vParams.VerAplic = valor.Trim();
                        break;
                    case "DhEntrega":
                        vParams.DhEntrega = valor.Trim();
                        break;
                    case "NDoc":
                        vParams.NDoc = valor.Trim();
                        break;
                    case "xNome":
                        vParams.xNome = valor.Trim();
                        break;
                    // A dot or a comma is accepted as the decimal separator, whatever the machine
                    // settings.
                    case "LatGPS":
                        // Example: "-23,55" becomes "-23.55" and parses to -23.55. "1.234,5"
                        // becomes "1.234.5", fails to parse and leaves the field at 0.
                        if (double.TryParse(valor.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out doublevalor)) vParams.LatGPS = doublevalor;
                        break;
                    case "LongGPS":
                        if (double.TryParse(valor.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out doublevalor)) vParams.LongGPS = doublevalor;
                        break;
                    case "ArqTentativaEntregaHash":
                        vParams.PathComprovante = valor.Trim();
                        break;
                    case "NroProtocolo":
                        vParams.NroProtocolo = valor.Trim();
                        break;
                    case "DhProtocolo":
                        vParams.DhProtocolo = valor.Trim();
                        break;
                    case "Proxy":
                        vParams.Proxy = valor.Trim();
                        break;
                    case "Usuario":
                        vParams.Usuario = valor.Trim();
                        break;
                    case "Senha":
                        vParams.Senha = valor;
                        break;
                    case "Licenca":
                        vParams.Licenca = valor.Trim();
                        break;
                    case "PathArqXMLRetorno":
                        vParams.PathArqXMLRetorno = valor.Trim();
                        break;
                }
            }

            return vParams;
        }

        /// <summary>
        /// Builds a Param root with one element per field in a fixed order and no XML declaration.
        /// Null strings become empty elements, so a round trip turns null into an empty string.
        /// Numbers go through XmlConvert, so LatGPS uses a dot whatever the machine culture.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            return new System.Xml.Linq.XDocument(
                    new System.Xml.Linq.XElement("Param",
                        new System.Xml.Linq.XElement("SiglaWS", vParams.SiglaWS),
                        new System.Xml.Linq.XElement("TipoAmbiente", vParams.TipoAmbiente),
                        new System.Xml.Linq.XElement("NomeCertificado", vParams.NomeCertificado),
                        new System.Xml.Linq.XElement("Versao", vParams.Versao),
                        new System.Xml.Linq.XElement("MsgDados", vParams.MsgDados),
                        new System.Xml.Linq.XElement("MsgRetWS", vParams.MsgRetWS),
                        new System.Xml.Linq.XElement("cStat", vParams.cStat),
                        new System.Xml.Linq.XElement("MsgResultado", vParams.MsgResultado),
                        new System.Xml.Linq.XElement("ChaveNFe", vParams.ChaveNFe),
                        new System.Xml.Linq.XElement("DhEvento", vParams.DhEvento),
                        new System.Xml.Linq.XElement("NroCENFe", vParams.NroCENFe),
                        new System.Xml.Linq.XElement("VerAplic", vParams.VerAplic),
                        new System.Xml.Linq.XElement("DhEntrega", vParams.DhEntrega),
                        new System.Xml.Linq.XElement("NDoc", vParams.NDoc),
                        new System.Xml.Linq.XElement("xNome", vParams.xNome),
                        new System.Xml.Linq.XElement("LatGPS", vParams.LatGPS),
                        new System.Xml.Linq.XElement("LongGPS", vParams.LongGPS),
                        new System.Xml.Linq.XElement("ArqTentativaEntregaHash", vParams.PathComprovante),
                        new System.Xml.Linq.XElement("NroProtocolo", vParams.NroProtocolo),
                        new System.Xml.Linq.XElement("DhProtocolo", vParams.DhProtocolo),
                        new System.Xml.Linq.XElement("Proxy", vParams.Proxy),
                        new System.Xml.Linq.XElement("Usuario", vParams.Usuario),
                        new System.Xml.Linq.XElement("Senha", vParams.Senha),
                        new System.Xml.Linq.XElement("Licenca", vParams.Licenca),
                        new System.Xml.Linq.XElement("PathArqXMLRetorno", vParams.PathArqXMLRetorno)
                    )
                ).ToString();

        }


    }
}
