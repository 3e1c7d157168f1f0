/*
 * Sends the delivery-failure event of an NF-e through Util.EnviaIENFe, with every input and output
 * carried in one XML string. EnviarIENFe parses that string into a tParams struct with
 * TransformarStringXmlToStruct. It then checks the licence and ValidarEnviarIENFE, fills in a
 * certificate name when none is given, hashes the NF-e key together with the Base64 image file,
 * and settles the event time before the send. Every exit, failing or not, rebuilds the caller's
 * string with ConverteToXML, so results and messages travel back in the same XML. The returned
 * protocol XML is written to disk only when cStat comes back as 135.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;
using NFe_Util_2G;
using NFeGarlerex.Ferramentas;


namespace Garlerex.Servicos.NFe
{
    /// <summary>
    /// Classe que invoca o WebService NFERecepcaoEvento
    /// </summary>
    class EnviaIENFe
    {
        /// <summary>
        /// Funçao que envia o evento de insucesso na entrega da nota fiscal eletronica (NF-e) para a SEFAZ.
        /// Os parâmetros de entrada e de saída são trocados através de uma string XML, cujas tags são convertidas para a estrutura tParams.
        /// O hash da tentativa de entrega é calculado em SHA-1 sobre a chave da NF-e concatenada ao conteúdo, em base 64, do arquivo
        /// da imagem capturada na tentativa da entrega.
        /// Quando a data hora do evento não é informada, é utilizada a data hora atual.
        /// Quando o evento é registrado (cStat 135), o XML retornado é gravado no local informado em PathArqXMLRetorno.
        /// </summary>
        /// <param name="XmlvParams">(parâmetro entrada e saída) string XML com os parâmetros: SiglaWS, TipoAmbiente (1-Produção; 2-Homologação),
        /// NomeCertificado, Versao, CNPJCPFAutor, ChaveNFe (44 dígitos), DhEvento, SeqIENFe, VerAplic, DhTentativaEntrega, NroTentativa,
        /// TpMotivo, JustMotivo, LatGPS, LongGPS, PathArqXMLRetorno, ArqTentativaEntregaHash, Proxy, Usuario, Senha e Licenca.
        /// No retorno recebe o XML com os resultados: MsgDados, MsgRetWS, cStat, MsgResultado, NroProtocolo, DhProtocolo,
        /// RetXMLProtocoloAutorizado, MsgRetGravacao e cStatGravaArq.</param>
        /// <returns>retorna false quando a licença ou os parâmetros não são válidos ou o evento não pôde ser montado; true quando o evento foi enviado</returns>
        internal bool EnviarIENFe(ref string XmlvParams)
        {
            
            // LoadXml throws on malformed XML and this method does not catch it, so a bad
            // parameter string ends the call with an exception instead of a false return.
            tParams vParams = TransformarStringXmlToStruct(XmlvParams);            
            // Cleared after parsing so a MsgRetGravacao sent in by the caller is never echoed
            // back; 0 stays as the write status unless the file write at the end fails.
            vParams.retStatusGravacao = 0;
            vParams.retMsgRetGravacao = "";
            // Normalised once here so the licence check and the web service call both receive the
            // same CNPJ/CPF text.
            vParams.CNPJAutor = TrataDados.TratarCNPJCPF(vParams.CNPJAutor);

            // Unlike the other events, the licence is checked here before the parameters.
            if (!ValidaLicenca.ValidarLicenca(vParams.Licenca, vParams.TipoAmbiente, ValidaLicenca.Produto.NFeLibrary,
                               out vParams.MsgResultado, out vParams.cStat, true, vParams.CNPJAutor))
            {
                vParams.MsgResultado = "NFeEnviaIE: " + vParams.MsgResultado;
                XmlvParams = ConverteToXML(vParams);
                return false;
            }

            // The validator already puts the "NFeEnviaIE:" prefix on its message, so unlike the
            // licence branch nothing is added before returning.
            if (!ValidarEnviarIENFE("NFeEnviaIE:", ref vParams.MsgResultado, vParams.Versao, vParams.TipoAmbiente, vParams.SiglaWS ,vParams.ChaveNFe,
                                       vParams.NSeqIENFe, vParams.PathArqXMLRetorno, vParams.ArqTentativaEntregaHash))
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }

            Util util = new Util();                       

            // Only an empty name triggers the lookup; a name given by the caller is passed on
            // unchanged.
            if (string.IsNullOrEmpty(vParams.NomeCertificado))
            {
                // PegaNomeCertificado fills NomeCertificado and MsgResultado by reference; a
                // return code above 5402 ends the call with false, while 5402 or lower lets it go
                // on with the name found.
                if (util.PegaNomeCertificado(ref vParams.NomeCertificado, ref vParams.MsgResultado) > 5402)
                {
                    XmlvParams = ConverteToXML(vParams);
                    return false;
                }
            }
            

            // The image file named by ArqTentativaEntregaHash is read into Base64, and
            // encodeBase64 reports through cStat; any code other than 7340 ends the call with its
            // message in MsgResultado. ValidarEnviarIENFE has already checked that the file
            // exists.
            string fileBase64 = util.encodeBase64(vParams.ArqTentativaEntregaHash, ref vParams.cStat, ref vParams.MsgResultado);
            if (vParams.cStat != 7340)
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }
            
            // The hash input is the 44-character key followed directly by the Base64 text, with no
            // separator; calcSha1 turns it into the value sent as the attempt hash.
            string hashTentativaEntrega = vParams.ChaveNFe + fileBase64;
            hashTentativaEntrega = util.calcSha1(hashTentativaEntrega);
            // time carries the event moment with seconds and UTC offset (ending in something like
            // -03:00) and is sent alongside DhEvento, not in place of it.
            string time = "";
            if (string.IsNullOrEmpty(vParams.DhEvento))
            {
                // With no DhEvento the current local time is used: time gets seconds and offset,
                // and DhEvento is filled only to the minute so the echoed XML shows which time was
                // used.
                time = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                vParams.DhEvento = DateTime.Now.ToString("yyyy-MM-ddTHH:mm");
            }
            else
            { 
                // DateTime.TryParse uses the current culture; text it cannot read stops the call.
                if (!DateTime.TryParse(vParams.DhEvento, out DateTime dhEvento))
                {
                    vParams.MsgResultado = "NFeEnviaIE: a data hora do evento (DhEvento) informada não é válida.";
                    XmlvParams = ConverteToXML(vParams);
                    return false;
                }
                // The parsed value is reformatted, so input without an offset gets the machine's
                // local offset through zzz, while DhEvento keeps the caller's original text.
                time =  dhEvento.ToString("yyyy-MM-ddTHH:mm:sszzz");
            }

            // The Util call fills MsgDados, MsgRetWS, cStat, MsgResultado, NroProtocolo and
            // DhProtocolo by reference and returns the XML that is later written to disk.
            vParams.retXMLProtocoloAutorizado = util.EnviaIENFe(vParams.SiglaWS, vParams.TipoAmbiente, vParams.NomeCertificado, vParams.Versao,
                       ref vParams.MsgDados, ref vParams.MsgRetWS, ref vParams.cStat,
                       ref vParams.MsgResultado, vParams.CNPJAutor, vParams.ChaveNFe, vParams.DhEvento, vParams.NSeqIENFe,
                       vParams.VerAplic, vParams.DhTentativaEntrega, vParams.NroTentativa, vParams.TpMotivo,vParams.Justificativa,
                       vParams.LatGPS, vParams.LongGPS, hashTentativaEntrega, time,  ref vParams.NroProtocolo, ref vParams.DhProtocolo, vParams.Proxy, vParams.Usuario, 
                       vParams.Senha, vParams.Licenca);

            // From here on the method returns true in every case, so true only means the event was
            // sent; the caller reads cStat in the returned XML to see whether it was registered
            // (135).
            if (vParams.cStat != 135)
            {
                XmlvParams = ConverteToXML(vParams);
                return true;
            }

            // A write failure does not change the return value; it shows as cStatGravaArq -1 with
            // the reason in MsgRetGravacao.
            if (!ManipulaArquivo.gravarArquivo( out vParams.retMsgRetGravacao, vParams.retXMLProtocoloAutorizado , vParams.PathArqXMLRetorno ))
               vParams.retStatusGravacao = -1;
            
            XmlvParams = ConverteToXML(vParams);
            return true;
                      
        }

        
        /// <summary>
        /// Returns true when all checks pass and false at the first failure, with msgResultado
        /// holding nomeFuncao plus the reason; the order is version, web service code, key,
        /// environment, sequence, output path, directory, image file.
        /// </summary>
        private bool ValidarEnviarIENFE(string nomeFuncao, ref string msgResultado, string versao, int tipoAmbiente,
                                                    string siglaWS, string chaveNFe, int nroIENFe, string pathArqXMLRetorno, string ArqTentativaEntregaHash)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = nomeFuncao + " obrigatório informar a versão.";
                return false;
            }
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = nomeFuncao + " obrigatório informar a sigla do Webservice (siglaWS).";
                return false;
            }
            // Only the length is tested, so any 44 characters pass; surrounding whitespace was
            // already trimmed by the parser.
            if (string.IsNullOrEmpty(chaveNFe) || chaveNFe.Length !=44)
            {
                msgResultado = nomeFuncao + " obrigatório informar a chave da NF-e com 44 dígitos.";
                return false;
            }
            if (tipoAmbiente <1 || tipoAmbiente>2)
            {
                msgResultado = nomeFuncao + " o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }
            // Only zero is rejected; zero is also what the parser leaves when SeqIENFe is missing
            // or is not an integer.
            if (nroIENFe == 0)
            {
                msgResultado = nomeFuncao + " obrigatório informar o número sequencial do evento nrIENFe.";
                return false;
            }       
            // The extension test ignores case, so both "ret.XML" and "ret.xml" pass.
            if (string.IsNullOrEmpty(pathArqXMLRetorno) || pathArqXMLRetorno.ToUpper().EndsWith(".XML") == false)
            {
                msgResultado = nomeFuncao + " local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return false;
            }
            // A bare file name such as "ret.xml" gives an empty string from GetDirectoryName, and
            // Directory.Exists on an empty string is false, so the path must include a folder.
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathArqXMLRetorno)))
            {
                msgResultado = nomeFuncao + " o diretório '" + System.IO.Path.GetDirectoryName(pathArqXMLRetorno) + "' informado não foi localizado.";
                return false;
            }

            // File.Exists returns false for null or empty input, so a missing
            // ArqTentativaEntregaHash node is stopped here.
            if (System.IO.File.Exists(ArqTentativaEntregaHash)== false)
            {
                msgResultado = nomeFuncao + " local onde o arquivo da imagem capturada na tentativa da entrega não foi informado ou não é válido.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the root element's children by name into a fresh tParams. Unknown names are
        /// ignored, and a repeated name keeps its last value. A number that does not parse leaves
        /// the field at its earlier value, 0 by default, and string fields never seen stay null.
        /// </summary>
        private tParams TransformarStringXmlToStruct(string paramsXml)
        {
            string NodeName, NodeText;
            
            int n;
            double p;
            tParams vRetParams = new tParams();

            // PreserveWhitespace keeps indentation as whitespace nodes among the children; their
            // names start with '#', so the switch skips them. With XmlResolver null, loading does
            // not fetch external resources.
            XmlDocument xmlParams = new XmlDocument {PreserveWhitespace = true, XmlResolver = null};
            xmlParams.LoadXml(paramsXml);
            // The root element is read whether or not an XML declaration comes before it.
            XmlNode root = xmlParams.DocumentElement;
            for (int i = 0; i < root.ChildNodes.Count; i++)
            {
                NodeName = root.ChildNodes[i].Name;
                // InnerText joins all text below the node, so a child with nested elements yields
                // their concatenated text, trimmed at both ends.
                NodeText = root.ChildNodes[i].InnerText.Trim();

                switch (NodeName)
                {
                    case "SiglaWS":
                        vRetParams.SiglaWS = NodeText.Trim();
                        break;
                    case "TipoAmbiente":
                        // int.TryParse uses the current culture; on failure TipoAmbiente stays 0,
                        // which ValidarEnviarIENFE later rejects.
                        if (!int.TryParse(NodeText, out n)) break;
                        vRetParams.TipoAmbiente = n;
                        break;
                    case "NomeCertificado":
                        vRetParams.NomeCertificado = NodeText.Trim();
                        break;
                    case "Versao":
                        vRetParams.Versao = NodeText.Trim();
                        break;
                    case "MsgDados":
                        vRetParams.MsgDados = NodeText.Trim();
                        break;
                    case "MsgRetWS":
                        vRetParams.MsgRetWS = NodeText.Trim();
                        break;
                    case "cStat":
                        if (!int.TryParse(NodeText, out n)) break;
                        vRetParams.cStat = n;
                        break;
                    case "MsgResultado":
                        vRetParams.MsgResultado = NodeText.Trim();
                        break;
                    case "CNPJCPFAutor":
                        vRetParams.CNPJAutor = NodeText.Trim();
                        break;
                    case "ChaveNFe":
                        vRetParams.ChaveNFe = NodeText.Trim();
                        break;
                    case "DhEvento":
                        vRetParams.DhEvento = NodeText.Trim();
                        break;
                    case "SeqIENFe":
                        if (!int.TryParse(NodeText, out n)) break;
                        vRetParams.NSeqIENFe = n;
                        break;
                    case "VerAplic":
                        vRetParams.VerAplic = NodeText.Trim();
                        break;
                    case "DhTentativaEntrega":
                        vRetParams.DhTentativaEntrega = NodeText.Trim();
                        break;
                    case "NroTentativa":
                        if (!int.TryParse(NodeText, out n)) break;
                        vRetParams.NroTentativa = n;
                        break;
                    case "TpMotivo":
                        if (!int.TryParse(NodeText, out n)) break;
                        vRetParams.TpMotivo = n;
                        break;
                    case "JustMotivo":
                        vRetParams.Justificativa = NodeText.Trim();
                        break;
                    case "LatGPS":
                        // The GPS values are read with a dot or a comma as the decimal separator,
                        // whatever the machine's culture.
                        if (!double.TryParse(NodeText.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out p)) break;
                        // For example "-23,55" becomes "-23.55" and parses to -23.55, while
                        // "1.234,5" becomes "1.234.5", fails, and leaves LatGPS at 0.
                        vRetParams.LatGPS = p;
                        break;
                    case "LongGPS":
                        if (!double.TryParse(NodeText.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out p)) break;
                        vRetParams.LongGPS = p;
                        break;
                    case "NroProtocolo":
                        vRetParams.NroProtocolo = NodeText.Trim();
                        break;
                    case "DhProtocolo":
                        vRetParams.DhProtocolo = NodeText.Trim();
                        break;
                    case "Proxy":
                        vRetParams.Proxy = NodeText.Trim();
                        break;
                    case "Usuario":
                        vRetParams.Usuario = NodeText.Trim();
                        break;
                    case "Senha":
                        vRetParams.Senha = NodeText;
                        break;
                    case "Licenca":
                        vRetParams.Licenca = NodeText.Trim();
                        break;
                    case "PathArqXMLRetorno":
                        vRetParams.PathArqXMLRetorno = NodeText.Trim();
                        break;
                    case "ArqTentativaEntregaHash":
                        vRetParams.ArqTentativaEntregaHash = NodeText.Trim();
                        break;
                    case "MsgRetGravacao":
                        vRetParams.retMsgRetGravacao = NodeText.Trim();
                        break;
                    case "StatusGravacao":
                        vRetParams.retMsgRetGravacao = NodeText.Trim();
                        break;
                }              
            }

            // The struct is returned by value, so the caller gets its own copy to fill further.
            return vRetParams;
        }

        /// <summary>
        /// Builds the result XML under a root named Param with one element per struct field in a
        /// fixed order, inputs included. Null strings become empty elements, and numbers use
        /// XmlConvert's invariant format, so -23.55 is written as "-23.55". ToString gives indented
        /// XML without an XML declaration.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            XDocument objDoc = new XDocument(new XElement("Param", 
                new XElement("SiglaWS",vParams.SiglaWS),
                new XElement("TipoAmbiente",vParams.TipoAmbiente),
                new XElement("NomeCertificado",vParams.NomeCertificado),
                new XElement("Versao",vParams.Versao),
                new XElement("MsgDados",vParams.MsgDados),
                new XElement("MsgRetWS",vParams.MsgRetWS),
                new XElement("cStat",vParams.cStat),
                new XElement("MsgResultado",vParams.MsgResultado),
                new XElement("CNPJCPFAutor",vParams.CNPJAutor),
                new XElement("ChaveNFe",vParams.ChaveNFe),
                new XElement("DhEvento",vParams.DhEvento),
                new XElement("NSeqIENFe",vParams.NSeqIENFe),
                new XElement("VerAplic",vParams.VerAplic),
                new XElement("DhTentativaEntrega",vParams.DhTentativaEntrega),
                new XElement("NroTentativa",vParams.NroTentativa),
                new XElement("TpMotivo",vParams.TpMotivo),
                new XElement("JustMotivo",vParams.Justificativa),
                new XElement("LatGPS",vParams.LatGPS),
                new XElement("LongGPS",vParams.LongGPS),
                new XElement("NroProtocolo",vParams.NroProtocolo),
                new XElement("DhProtocolo",vParams.DhProtocolo),
                new XElement("Proxy",vParams.Proxy),
                new XElement("Usuario",vParams.Usuario),
                new XElement("Senha",vParams.Senha),
                new XElement("Licenca",vParams.Licenca),
                new XElement("PathArqXMLRetorno",vParams.PathArqXMLRetorno),
                new XElement("ArqTentativaEntregaHash",vParams.ArqTentativaEntregaHash),
                new XElement("RetXMLProtocoloAutorizado",vParams.retXMLProtocoloAutorizado),
                new XElement("MsgRetGravacao",vParams.retMsgRetGravacao),
                new XElement("cStatGravaArq",vParams.retStatusGravacao)));

            return objDoc.ToString();

        }


        /// <summary>
        /// Mutable value type holding every input and output. EnviarIENFe keeps one local instance
        /// and passes its fields by ref and out straight to the calls, while ConverteToXML receives
        /// a copy.
        /// </summary>
        private struct tParams
        {
            public string SiglaWS;
            public int    TipoAmbiente;
            public string NomeCertificado;
            public string Versao;
            public string MsgDados;
            public string MsgRetWS;
            public int    cStat;
            public string MsgResultado;
            public string CNPJAutor;
            public string ChaveNFe;
            public string DhEvento;
            public int NSeqIENFe;
            public string VerAplic;
            public string DhTentativaEntrega;
            public int    NroTentativa;
            public int    TpMotivo;
            public string Justificativa;
            public double LatGPS;
            public double LongGPS;
            public string NroProtocolo;
            public string DhProtocolo;
            public string Proxy;
            public string Usuario;
            public string Senha;
            public string Licenca;
            public string PathArqXMLRetorno;
            public string ArqTentativaEntregaHash;
            /// <summary>
            /// Stays null until the Util send returns, so early exits write an empty
            /// RetXMLProtocoloAutorizado element.
            /// </summary>
            public string retXMLProtocoloAutorizado;
            public string retMsgRetGravacao;            
            /// <summary>
            /// 0 by default; set to -1 only when writing the returned XML fails.
            /// </summary>
            public int    retStatusGravacao;
        }


    }
}
