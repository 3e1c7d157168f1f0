/*
 * Cancels an authorised NF-e by event. The public method trims its inputs and runs a validator
 * that returns true on bad input. It resolves a certificate name when none is given, then sends
 * the cancellation through Util. On status 135 or 155 it saves msgDados and the returned XML into
 * the optional folders as <key>-ped-can.xml and <key>-can.xml. Once validation has passed, every
 * path returns true, so the result is read from cStat and msgResultado.
 */
using System;
using System.IO;
using NFe_Util_2G;
using NFeGarlerex.Ferramentas;

namespace NFeGarlerex.Servicos
{
    class CancelaNFeEv
    {
        internal bool CancelarNFeEv(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados , out string msgRetWS, out int cStat, out string msgResultado, string chaveNFe, string nProtocolo, string justificativa, string dhEvento, out string nProtocoloCanc, out string dProtocoloCanc, string proxy, string usuario, string senha, string licenca, out string XMLRet, string pathXMLAutorizado, string pathXMLPedido, string DataHoraAutorizacao)
        {
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            // msgDados is a ref argument: the caller's value is trimmed, handed to Util by
            // reference, and is what the request file is written from.
            msgDados = msgDados.Trim();
            chaveNFe = chaveNFe.Trim();
            nProtocolo = nProtocolo.Trim();
            justificativa = justificativa.Trim();
            dhEvento = dhEvento.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            licenca = licenca.Trim();

            pathXMLAutorizado = pathXMLAutorizado.Trim();
            pathXMLPedido = pathXMLPedido.Trim();

            msgRetWS = "";
            cStat = 0;
            msgResultado = "";
            nProtocoloCanc = "";
            dProtocoloCanc = "";
            XMLRet = "";

            // This validator has the reverse sense: true means a check failed and msgResultado
            // already holds the reason.
            if (ValidaCancelarNFeEv(ref  msgResultado, siglaWS, versao, chaveNFe, justificativa, pathXMLAutorizado, pathXMLPedido, DataHoraAutorizacao, nProtocolo, tipoAmbiente))
            {
                return false;
            }

            Util util = new Util();
            if (String.IsNullOrEmpty(nomeCertificado))
            {
                // cStat keeps the certificate lookup's code, so when the lookup aborts the caller
                // sees that code instead of 0.
                cStat = util.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402)
                {
                    return false;
                }
            }


            XMLRet = util.CancelaNFEvento(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, chaveNFe, nProtocolo, justificativa, dhEvento,ref nProtocoloCanc, ref dProtocoloCanc, proxy, usuario, senha, licenca);

            // Both 135 and 155 count as a completed cancellation and trigger the optional file
            // saves.
            if (cStat == 135 || cStat == 155)
            {
                //Verificar se é necessario gravar xml no local, para salvar o XML do cancelamento.            
                if (pathXMLPedido != "")
                {
                    string msgRetorno = "";
                    
                    // A backslash is appended when missing, so "C:\nfe" plus the key gives
                    // "C:\nfe\<key>-ped-can.xml".
                    if (pathXMLPedido.EndsWith("\\") == false) pathXMLPedido += "\\" ;
                    if (!ManipulaArquivos.GravarArquivo(out msgRetorno, msgDados, pathXMLPedido + chaveNFe + "-ped-can.xml"))
                    {
                        // A failed save is appended after a "|" and does not change the return
                        // value or cStat.
                        msgResultado = msgResultado + "|" + msgRetorno;
                    }
                }

                if (pathXMLAutorizado != "")
                {
                    string msgRetorno = "";

                    if (pathXMLAutorizado.EndsWith("\\") == false) pathXMLAutorizado += "\\";
                    if (!ManipulaArquivos.GravarArquivo(out msgRetorno, XMLRet, pathXMLAutorizado + chaveNFe + "-can.xml"))
                    {
                        msgResultado = msgResultado + "|" + msgRetorno;
                    }
                }

                return true;
            }
            else
            {
                // On other statuses the message is trimmed and given a final period, so "Rejeicao"
                // becomes "Rejeicao.", before any hint is appended.
                msgResultado = msgResultado.Trim();
                if (!msgResultado.EndsWith("."))
                {
                    msgResultado = msgResultado + ".";
                }
                
                // For status 579, a hint to wait five minutes is added after a "|" separator.
                if (cStat == 579)
                {
                    msgResultado = msgResultado + "|" + "Aguarde pelo menos 5 minutos entre a autorização e o cancelamento!";
                }

                // Rejections also return true; only cStat and msgResultado tell the caller the
                // cancellation did not happen.
                return true;
            }


        }

        /// <summary>
        /// Returns true on the first failing check and sets msgResultado; returns false when
        /// everything is acceptable.
        /// </summary>
        private bool ValidaCancelarNFeEv(ref string msgResultado, string siglaWS, string versao, string chaveNFe, string justificativa, string pathXMLAutorizado, string pathXMLPedido, string DataHoraAutorizacao, string nProtocolo, int tipoAmbiente)
        {
            //Verifica se a data da autorização é maior que 24 horas.
            if (!String.IsNullOrEmpty(DataHoraAutorizacao))
            {
                DateTime dataHoraAutorizacao = new DateTime();
                // An empty or unparsable date skips the age check entirely; it is not reported.
                if(DateTime.TryParse(DataHoraAutorizacao,out dataHoraAutorizacao))
                {
                    // TimeSpan.Days counts whole days. An authorisation 23h59 ago gives 0 and
                    // passes, 24h01 ago gives 1 and is refused, and a future date gives a negative
                    // value and passes.
                    if((DateTime.Now - dataHoraAutorizacao).Days > 0)
                    {
                        msgResultado = "NFeCancelar: a nota foi autorizada a mais de 24 horas e não pode ser cancelada.";
                        return true;
                    }
                }
            }

            // Valida dados do cancelamento
            if (!string.IsNullOrEmpty(pathXMLAutorizado))
            {
                // Only the parent of the given path is checked. "C:\nfe\can\" checks "C:\nfe\can",
                // while "C:\nfe\can" checks "C:\nfe".
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathXMLAutorizado)))
                {
                    msgResultado = "NFeCancelar: o diretorio informado no parâmetro 'sDirNFeCancel' não é válido.";
                    return true;
                }
            }


            if (!string.IsNullOrEmpty(pathXMLPedido))
            {
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathXMLPedido)))
                {
                    msgResultado = "NFeCancelar: o diretorio informado no parâmetro 'sDiretorioPedido' não é válido.";
                    return true;
                }
            }

            if (String.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeCancelar: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (String.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeCancelar: parâmetro 'versão' é obrigatório.";
                return true;
            }

            // The key was already trimmed by the caller, so surrounding spaces do not count toward
            // the 44 characters.
            if (chaveNFe.Length != 44)
            {
                msgResultado = "NFeCancelar: a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }

            // The 15-character minimum applies after trimming, so padding with spaces does not
            // satisfy it.
            if (justificativa.Length < 15)
            {
                msgResultado = "NFeCancelar: a justificativa do cancelamento deve ter pelo menos 15 caracteres.";
                return true;
            }

            // Valida dados do cancelamento
            if (nProtocolo.Length != 15 && nProtocolo.Length != 17)
            {
                // Only the length of the protocol is checked; both 15 and 17 characters are
                // accepted.
                msgResultado = "NFeCancelar: o número do protocolo deve ter 15 OU 17 caracteres.";
                return true;
            }



            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = "NFeCancelar: o código de tipo de ambiente não é válida.";
                return true;
            }

            return false;
        }
    }
}
